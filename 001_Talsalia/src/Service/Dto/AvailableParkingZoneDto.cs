/*
 * Street parking zone from JSON: its name, zone code and the polygons that outline it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class AvailableParkingZoneDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("zoneCode")]
        public string ZoneCode { get; set; }

        [JsonProperty("polygons")]
        public List<StreetParkingZonePolygonDto> Polygons { get; set; }

        public AvailableParkingZoneDto()
        {
            // Starts empty, so a zone sent without polygons still has a non-null list to iterate.
            Polygons = new List<StreetParkingZonePolygonDto>();
        }
    }
}
