/*
 * Full profile of a registered user as JSON: identity and contact data with validation flags,
 * OAuth link, language, remark, billing details, balance, selected bank card and car, the card and
 * car lists and pending card registrations. ProfileSaveRequestDto wraps this same type for saving,
 * so its shape serves both reading and writing.
 */
using Talsalia.Helpers;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class ProfileDto
    {
        [JsonProperty("registeredUserId")]
        public string UserId { get; set; }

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

        [JsonProperty("remark")]
        public string Remark { get; set; }

        [JsonProperty("billingCompanyName")]
        public string BillingCompanyName { get; set; }

        [JsonProperty("billingTaxNumber")]
        public string BillingTaxNumber { get; set; }

        [JsonProperty("currentBalance")]
        public float CurrentBalance { get; set; }
        
        [JsonProperty("invoiceRequired")]
        public bool InvoiceRequired { get; set; }

        [JsonProperty("currentBankCardId")]
        public long? CurrentBankCardId { get; set; }

        [JsonProperty("currentCarId")]
        public long? CurrentCarId { get; set; }

        [JsonProperty("billingCompanyAddress")]
        public AddressDto BillingCompanyAddress { get; set; }

        [JsonProperty("bankCards")]
        public List<BankCardDto> BankCards { get; set; }

        [JsonProperty("cars")]
        public List<CarDto> Cars { get; set; }

        [JsonProperty("pendingBankCardRegistrationIds")]
        public List<string> PendingBankCardRegistrationIds { get; set; }

        /// <summary>
        /// Computed on the client and kept out of JSON by JsonIgnore; true when at least one bank
        /// card or at least one pending registration id exists, with null lists counting as empty.
        /// Example: BankCards null and one pending id gives true; both lists empty gives false.
        /// </summary>
        [JsonIgnore]
        public bool HasValidOrPendingBankCard => (BankCards != null && BankCards.Count > 0) || (PendingBankCardRegistrationIds != null && PendingBankCardRegistrationIds.Count > 0);
    }
}
