/*
 * Adds the list of zones found; a missing "zones" key leaves it null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Talsalia.Service.Dto
{
    public class StreetParkingSearchResultDto : BaseResponseDto
    {
        [JsonProperty("zones")]
        public List<AvailableParkingZoneDto> Zones { get; set; }
    }
}
