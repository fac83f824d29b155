/*
 * Reads a user's registration and account checks: bank card presence, phone validation and number,
 * negative balance, expired default card, terms and privacy acceptance, and company parking.
 */
using Newtonsoft.Json;

namespace Talsalia.Service.Dto
{
    public class RegistrationStatusDto
    {
        /// <summary>
        /// This flag comes from the server, while ProfileDto computes its same-named property from
        /// its own lists.
        /// </summary>
        [JsonProperty("validOrPendingBankCard")]
        public bool HasValidOrPendingBankCard { get; set; }

        [JsonProperty("phoneNumberValidated")]
        public bool IsPhoneValidated { get; set; }

        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty("balanceNegative")]
        public bool IsBalanceNegative { get; set; }

        [JsonProperty("expiredBankCard")]
        public bool IsDefaultBankCardExpired { get; set; }

        [JsonProperty("tosNotAccepted")]
        public bool IsTOSNotAccepted { get; set; }

        [JsonProperty("privacyNotAccepted")]
        public bool IsPrivacyPolicyNotAccepted { get; set; }

        [JsonProperty("companyParking")]
        public bool IsCompanyParkingEnabled { get; set; }
    }
}
