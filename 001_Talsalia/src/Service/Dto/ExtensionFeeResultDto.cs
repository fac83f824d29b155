/*
 * Maps the price of a single extension; both amounts are nullable and stay null when the reply
 * omits them.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ExtensionFeeResultDto : BaseResponseDto
    {

        [JsonProperty(PropertyName = "newEstimatedPrice")]
        public float? NewEstimatedPrice { get; set; }

        [JsonProperty(PropertyName = "extraCost")]
        public float? ExtraCost { get; set; }

    }
}
