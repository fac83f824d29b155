/*
 * Maps one past search entry with two address lines, coordinates and a count.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class HistorySearchItemDto
    {
        /// <summary>
        /// The JSON key is address, not address1, while the second line uses address2.
        /// </summary>
        [JsonProperty(PropertyName = "address")]
        public string Address1 { get; set; }

        [JsonProperty(PropertyName = "address2")]
        public string Address2 { get; set; }

        [JsonProperty(PropertyName = "lat")]
        public double Latitude { get; set; }

        [JsonProperty(PropertyName = "lng")]
        public double Longitude { get; set; }

        [JsonProperty(PropertyName = "count")]
        public int Count { get; set; }
    }
}
