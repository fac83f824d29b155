/*
 * Holds the "location" point nested under "geometry" in Google geocoding answers.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class Geometry
    {
        [JsonProperty(PropertyName = "location")]
        public Location Location { get; set; }
    }
}
