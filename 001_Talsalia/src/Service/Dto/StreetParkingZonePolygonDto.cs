/*
 * A zone outline as the list of corners under "bounds", kept in JSON order.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Talsalia.Service.Dto
{
    public class StreetParkingZonePolygonDto
    {
        [JsonProperty("bounds")]
        public List<StreetParkingZoneCoordDto> Bounds { get; set; }
    }
}
