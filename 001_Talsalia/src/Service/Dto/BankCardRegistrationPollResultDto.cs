/*
 * Result of polling a card registration: the registration id, a BankCardRegistrationResult value
 * and an error message string.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class BankCardRegistrationPollResultDto
    {
        [JsonProperty("registrationId")]
        public string RegistrationId { get; set; }

        [JsonProperty("result")]
        public BankCardRegistrationResult Result { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
    }
}
