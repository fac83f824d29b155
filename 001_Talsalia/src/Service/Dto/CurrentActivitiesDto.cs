/*
 * Groups the current activities, with one optional object each for charging, reservation and
 * street parking; a key the reply leaves out stays null.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class CurrentActivitiesDto
    {
        [JsonProperty(PropertyName = "currentCharging")]
        public CurrentChargingDto CurrentCharging { get; set; }

        [JsonProperty(PropertyName = "currentReservation")]
        public CurrentReservationDto CurrentReservation { get; set; }

        [JsonProperty(PropertyName = "currentStreetParking")]
        public CurrentStreetParkingDto CurrentStreetParking { get; set; }
    }
}
