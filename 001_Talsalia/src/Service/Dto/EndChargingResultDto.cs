/*
 * Maps the reply to ending a charging process: its id, the optional total gross price and charging
 * minutes, and the stopOnlyWhenCableRemoved flag.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class EndChargingResultDto : BaseResponseDto
    {
        [JsonProperty(PropertyName = "chargingProcessId")]
        public long ChargingProcessId { get; set; }

        [JsonProperty(PropertyName = "totalGrossPrice")]
        public float? TotalGrossPrice { get; set; }

        [JsonProperty(PropertyName = "chargingTimeMins")]
        public int? ChargingTimeMins { get; set; }

        [JsonProperty(PropertyName = "stopOnlyWhenCableRemoved")]
        public bool StopOnlyWhenCableRemoved { get; set; }
    }
}
