/*
 * Reads the personal section of a profile: user ids, email and phone with their validation flags,
 * OAuth provider and user id, language, balance and two messaging consent flags.
 * ProfilePersonalSaveRequestDto sends back a subset of these fields together with a ticket string.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ProfilePersonalDto
    {
        [JsonProperty("registeredUserId")]
        public string UserId { get; set; }

        /// <summary>
        /// ShortId appears here but not in ProfileDto.
        /// </summary>
        [JsonProperty("shortId")]
        public string ShortId { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("emailValidated")]
        public bool IsEmailValidated { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty("phoneNumberValidated")]
        public bool IsPhoneValidated { get; set; }

        [JsonProperty("oauthProvider")]
        public string OAuthProvider { get; set; }

        [JsonProperty("oauthUserId")]
        public string OAuthUserId { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }

        [JsonProperty("currentBalance")]
        public float CurrentBalance { get; set; }

        [JsonProperty("marketingMessagingEnabled")]
        public bool IsMarketingMessagingEnabled { get; set; }

        [JsonProperty("talsaliaInformationMessagingEnabled")]
        public bool IsTalsaliaInformationMessagingEnabled { get; set; }
    }
}
