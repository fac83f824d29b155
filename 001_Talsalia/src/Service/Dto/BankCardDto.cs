/*
 * Stored bank card from JSON: its id, the masked card number, and the expiry year and month, both
 * held as short.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class BankCardDto
    {
        [JsonProperty("bankCardInfoId")]
        public long BankCardInfoId { get; set; }

        [JsonProperty("cardNumberMask")]
        public string CardNumberMask { get; set; }

        [JsonProperty("expirationDateYear")]
        public short ExpirationDateYear { get; set; }

        [JsonProperty("expirationDateMonth")]
        public short ExpirationDateMonth { get; set; }
    }
}
