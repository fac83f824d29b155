/*
 * Price reply adding the currentPrice float to BaseResponseDto's fields.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ReservationPriceResultdto : BaseResponseDto
    {
        [JsonProperty("currentPrice")]
        public float CurrentPrice { get; set; }
    }
}
