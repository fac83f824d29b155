/*
 * Maps a registered user's profile. It holds user ids, email and phone with their validation
 * flags, first and last name, OAuth provider and user id, language, a flag for a valid or pending
 * bank card, and the current balance as a float.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class TalsaliaUserDto
    {
        /// <summary>
        /// The registeredUserId key maps to UserId and is read as a string.
        /// </summary>
        [JsonProperty(PropertyName = "registeredUserId")]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "emailValidated")]
        public bool IsEmailValidated { get; set; }

        [JsonProperty(PropertyName = "firstName")]
        public string FirstName { get; set; }

        [JsonProperty(PropertyName = "lastName")]
        public string LastName { get; set; }

        [JsonProperty(PropertyName = "phoneNumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty(PropertyName = "phoneNumberValidated")]
        public bool IsPhoneValidated { get; set; }

        [JsonProperty(PropertyName = "oauthProvider")]
        public string OAuthProvider { get; set; }

        [JsonProperty(PropertyName = "oauthUserId")]
        public string OAuthUserId { get; set; }

        [JsonProperty(PropertyName = "language")]
        public string Language { get; set; }

        /// <summary>
        /// The JSON key is validOrPendingBankCard; one flag covers both states.
        /// </summary>
        [JsonProperty(PropertyName = "validOrPendingBankCard")]
        public bool HasValidOrPendingBankCard { get; set; }

        [JsonProperty(PropertyName = "currentBalance")]
        public float CurrentBalance { get; set; }
    }
}
