/*
 * Wraps one StreetParkingZoneInfoDto under the "zoneInfo" key of a BaseResponseDto answer.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class StreetParkingZoneInfoResultDto : BaseResponseDto
    {
        [JsonProperty("zoneInfo")]
        public StreetParkingZoneInfoDto ZoneInfo { get; set; }
    }
}
