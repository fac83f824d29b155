/*
 * Request body for saving personal data: a ticket string with email, names, phone number, language
 * and both messaging flags. The ids, validation flags, OAuth data and balance read in
 * ProfilePersonalDto are not sent.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ProfilePersonalSaveRequestDto
    {
        [JsonProperty("ticket")]
        public string Ticket { get; set; }
        
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }

        [JsonProperty("marketingMessagingEnabled")]
        public bool IsMarketingMessagingEnabled { get; set; }

        [JsonProperty("talsaliaInformationMessagingEnabled")]
        public bool IsTalsaliaInformationMessagingEnabled { get; set; }
    }
}
