/*
 * Answer with the new charging process id, null when the key is absent, and a position
 * identification text.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class StartChargingResultDto : BaseResponseDto
    {
        [JsonProperty("chargingProcessId")]
        public long? ChargingProcessId { get; set; }

        [JsonProperty("positionIdentification")]
        public string PositionIdentification { get; set; }
    }
}
