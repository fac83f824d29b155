/*
 * A discount given as a type text and a nullable multiplier that stays null when not sent.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class StreetParkingDiscountDto
    {
        [JsonProperty("discountType")]
        public string DiscountType { get; set; }

        [JsonProperty("discountMultiplier")]
        public float? DiscountMultiplier { get; set; }
    }
}
