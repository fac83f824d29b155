/*
 * Carries the edited car's numeric id, plate text, plate country code and CarType through settable
 * properties.
 */
using Talsalia.Service.Dto;

namespace Talsalia.Messages
{
    public class CarEditMessage
    {
        public long CarId { get; set; }
        public string LicensePlate { get; set; }
        public string LicensePlateCountryCode { get; set; }
        public CarType CarType { get; set; }

        public CarEditMessage()
        {
        }
    }
}
