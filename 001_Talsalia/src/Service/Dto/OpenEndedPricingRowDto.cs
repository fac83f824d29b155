/*
 * One price estimate row: a whole number of hours and the estimated price for that duration.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class OpenEndedPricingRowDto
    {
        [JsonProperty(PropertyName = "numberOfHours")]
        public int NumberOfHours { get; set; }

        [JsonProperty(PropertyName = "estimatedPrice")]
        public float EstimatedPrice { get; set; }
    }
}
