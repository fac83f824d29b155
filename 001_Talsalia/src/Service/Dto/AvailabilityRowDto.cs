/*
 * One availability line from JSON, holding the day and the hours as plain strings.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class AvailabilityRowDto
    {
        [JsonProperty("day")]
        public string Day { get; set; }

        [JsonProperty("hours")]
        public string Hours { get; set; }
    }
}
