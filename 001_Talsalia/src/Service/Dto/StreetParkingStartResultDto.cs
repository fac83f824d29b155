/*
 * Adds the new street parking id, which is null when the answer lacks it.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class StreetParkingStartResultDto : BaseResponseDto
    {
        [JsonProperty("streetParkingId")]
        public long? StreetParkingId { get; set; }
    }
}
