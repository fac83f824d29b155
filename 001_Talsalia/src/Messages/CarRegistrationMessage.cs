/*
 * Same fields as CarEditMessage except CarId: plate text, plate country code and CarType.
 */
using Talsalia.Service.Dto;

namespace Talsalia.Messages
{
    public class CarRegistrationMessage
    {
        public string LicensePlate { get; set; }
        public string LicensePlateCountryCode { get; set; }
        public CarType CarType { get; set; }

        public CarRegistrationMessage()
        {
        }
    }
}
