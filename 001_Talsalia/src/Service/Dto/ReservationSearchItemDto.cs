/*
 * One parking lot of a search answer, with its name, address, image link and map position;
 * Json.NET fills each property from the camelCase key named in its attribute, and an absent key
 * leaves the default.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ReservationSearchItemDto
    {
        [JsonProperty("parkingLotId")]
        public long ParkingLotId { get; set; }

        [JsonProperty("parkingLotName")]
        public string ParkingLotName { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("defaultImageUrl")]
        public string DefaultImageUrl { get; set; }

        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }
    }
}
