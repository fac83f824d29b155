/*
 * One priced extension option: the minutes added, the resulting estimated price and the extra
 * cost, as listed by ExtensionFeeMultiResultDto.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ExtensionFeeItemDto
    {
        [JsonProperty(PropertyName = "extendWithMins")]
        public int ExtendWithMins { get; set; }

        [JsonProperty(PropertyName = "newEstimatedPrice")]
        public float NewEstimatedPrice { get; set; }

        [JsonProperty(PropertyName = "extraCost")]
        public float ExtraCost { get; set; }
    }
}
