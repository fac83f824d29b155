/*
 * Adds the current price, which is null when not sent, and the running and stoppable flags, which
 * are false when their keys are missing.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class StreetParkingPriceResultDto : BaseResponseDto
    {
        [JsonProperty("currentPrice")]
        public float? CurrentPrice { get; set; }

        [JsonProperty("isRunning")]
        public bool IsRunning { get; set; }

        [JsonProperty("isStoppable")]
        public bool IsStoppable { get; set; }
    }
}
