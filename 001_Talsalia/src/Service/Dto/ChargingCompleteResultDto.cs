/*
 * Base response plus the charging process id and a completed flag read from JSON.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ChargingCompleteResultDto : BaseResponseDto
    {
        [JsonProperty("chargingProcessId")]
        public long ChargingProcessId { get; set; }

        [JsonProperty("completed")]
        public bool IsCompleted { get; set; }
    }
}
