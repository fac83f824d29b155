/*
 * Adds to BaseResponseDto a single finished flag, mapped to IsFinished.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ParkingCompleteResultDto : BaseResponseDto
    {
        [JsonProperty(PropertyName = "finished")]
        public bool IsFinished { get; set; }
    }
}
