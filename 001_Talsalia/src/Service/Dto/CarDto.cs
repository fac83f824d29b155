/*
 * Car record from JSON: its id, the license plate and its country, a CarType enum and a free-text
 * remark.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class CarDto
    {
        [JsonProperty("carId")]
        public long CarId { get; set; }

        [JsonProperty("licensePlate")]
        public string LicensePlate { get; set; }

        [JsonProperty("licensePlateCountry")]
        public string LicensePlateCountry { get; set; }

        [JsonProperty("carType")]
        public CarType CarType { get; set; }

        [JsonProperty("remark")]
        public string Remark { get; set; }
    }
}
