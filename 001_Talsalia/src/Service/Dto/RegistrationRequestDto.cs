/*
 * Request body for registering a user: email and password or OAuth provider, user id and access
 * token, names, phone, an optional first car, language, platform, consent flags and an optional
 * coupon code.
 */
using Newtonsoft.Json;
using Talsalia.Helpers;

namespace Talsalia.Service.Dto
{
    public class RegistrationRequestDto
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// When WithVehicle is false, the plate, plate country and car type are still serialized,
        /// as nulls or the CarType default.
        /// </summary>
        [JsonProperty("withVehicle")]
        public bool WithVehicle { get; set; }

        [JsonProperty("plateNumber")]
        public string PlateNumber { get; set; }

        [JsonProperty("plateCountry")]
        public string LicensePlateCountry { get; set; }

        [JsonProperty("carType")]
        public CarType CarType { get; set; }

        [JsonProperty("instantParkingEnabled")]
        public bool IsInstantParkingEnabled { get; set; }

        /// <summary>
        /// Only couponCode is dropped from the JSON when null, so a request without a coupon omits
        /// that key while every other null string is sent as an explicit null.
        /// </summary>
        [JsonProperty("couponCode", NullValueHandling = NullValueHandling.Ignore)]
        public string CouponCode { get; set; }

        [JsonProperty("oauthProvider")]
        public string OAuthProvider { get; set; }

        [JsonProperty("oauthUserId")]
        public string OAuthUserId { get; set; }

        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("marketingMessagingEnabled")]
        public bool IsMarketingMessagingEnabled { get; set; }

        [JsonProperty("talsaliaInformationMessagingEnabled")]
        public bool IsTalsaliaInformationMessagingEnabled { get; set; }
    }
}
