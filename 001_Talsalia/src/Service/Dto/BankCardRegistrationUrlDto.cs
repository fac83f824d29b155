/*
 * URLs returned for a card registration, with success, fail and abort targets, plus an IdParameter
 * string.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class BankCardRegistrationUrlDto
    {
        [JsonProperty("successUrl")]
        public string SuccessUrl { get; set; }

        [JsonProperty("failUrl")]
        public string FailUrl { get; set; }

        [JsonProperty("abortUrl")]
        public string AbortUrl { get; set; }

        [JsonProperty("idParameter")]
        public string IdParameter { get; set; }
    }
}
