/*
 * A coordinate pair mapped from the short JSON keys lat and lng.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class Location
    {
        [JsonProperty(PropertyName = "lat")]
        public double Latitude { get; set; }

        [JsonProperty(PropertyName = "lng")]
        public double Longitude { get; set; }
    }
}
