/*
 * Free parking position from JSON: id, identification, image, an optional floor and estimated
 * price, and its pricing type enum.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class AvailableParkingPositionDto
    {
        [JsonProperty("id")]
        public long ParkingPositionId { get; set; }

        [JsonProperty("identification")]
        public string Identification { get; set; }

        [JsonProperty("defaultImage")]
        public string DefaultImageUrl { get; set; }

        /// <summary>
        /// Null when the JSON gives no floor, so 0 remains a real floor number.
        /// </summary>
        [JsonProperty("floor")]
        public int? Floor { get; set; }

        [JsonProperty("estimatedPrice")]
        public float? EstimatedPrice { get; set; }

        [JsonProperty("pricingType")]
        public PricingType PricingType { get; set; }
    }
}
