/*
 * One service offered by a parking lot; ServiceId is the value AvailableParkingLotDto compares
 * against the TalsaliaServices ids.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class AvailableService
    {
        [JsonProperty("id")]
        public long ServiceId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("iconUrl")]
        public string IconUrl { get; set; }
    }
}
