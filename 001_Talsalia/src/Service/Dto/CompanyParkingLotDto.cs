/*
 * Maps a parking lot offered for company reservations: its id, sent as lotId, its name and an
 * optional booking time restriction object.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class CompanyParkingLotDto
    {
        [JsonProperty(PropertyName = "lotId")]
        public long ParkingLotId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "bookingTimeRestriction")]
        public BookingTimeRestrictionDto BookingTimeRestriction { get; set; }
    }
}
