/*
 * One polygon corner; the short keys "lat" and "lng" map to full-named properties.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class StreetParkingZoneCoordDto
    {
        [JsonProperty("lat")]
        public double Latitude { get; set; }

        [JsonProperty("lng")]
        public double Longitude { get; set; }
    }
}
