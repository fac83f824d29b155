/*
 * Base response plus an optional estimated price, which is null when not sent.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class CancellationFeeResultDto : BaseResponseDto
    {
        [JsonProperty("estimatedPrice")]
        public float? EstimatedPrice { get; set; }
    }
}
