/*
 * Pass offer from JSON with its price, service fee and pass type, plus an optional usage
 * restriction given with from and to hours.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class AvailablePassDto
    {
        [JsonProperty("availablePassId")]
        public long AvailablePassId { get; set; }

        [JsonProperty("passType")]
        public PassType PassType { get; set; }

        [JsonProperty("price")]
        public float Price { get; set; }

        [JsonProperty("serviceFee")]
        public float ServiceFee { get; set; }

        /// <summary>
        /// All three restriction fields are nullable, and each holds null when the JSON carries no
        /// value for it.
        /// </summary>
        [JsonProperty("passUsageRestriction")]
        public PassUsageRestriction? PassUsageRestriction { get; set; }

        [JsonProperty("usageRestrictionFromHour")]
        public int? UsageRestrictionFromHour { get; set; }

        [JsonProperty("usageRestrictionToHour")]
        public int? UsageRestrictionToHour { get; set; }
    }
}
