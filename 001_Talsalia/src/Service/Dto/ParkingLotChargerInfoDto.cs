/*
 * Describes chargers at a parking lot by plug type, power as a whole number, whether a cable is
 * attached, and the total and free charger counts, all taken as sent.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ParkingLotChargerInfoDto
    {
        [JsonProperty(PropertyName = "plugType")]
        public PlugType PlugType { get; set; }

        [JsonProperty(PropertyName = "power")]
        public int Power { get; set; }

        [JsonProperty(PropertyName = "cableAttached")]
        public bool IsCableAttached { get; set; }

        [JsonProperty(PropertyName = "numberOfChargers")]
        public int NumberOfChargers { get; set; }

        [JsonProperty(PropertyName = "numberOfFreeChargers")]
        public int NumberOfFreeChargers { get; set; }
    }
}
