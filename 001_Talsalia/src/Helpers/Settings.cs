/*
 * Keeps the app's persistent values in the key-value store exposed by Plugin.Settings, alongside
 * fixed configuration constants. Every stored property reads through AppSettings with its own key
 * and a default, and writes with AddOrUpdateValue. Values therefore survive restarts, and unset
 * ones come back as the default, which is null for the string settings. The server, maps and Graph
 * base addresses are stored the same way, with the constants as defaults. The page and help
 * addresses are rebuilt on each read by appending a path to ServerUrl, so changing ServerUrl moves
 * all of them at once.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System.Globalization;

namespace Talsalia.Helpers
{ 
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        #region Properties

        private const string _serverUrl = "https://app.example/";
        private const string _facebookAppId = "000000000000000";
        private const string _appCenterSecret = "android=YOUR_ANDROID_APPCENTER_SECRET;ios=YOUR_IOS_APPCENTER_SECRET";

        private const string _customerServicePhone = "+15550100000";
        private const string _customerServiceEmail = "help@app.example";
        private const string _facebookUrl = "http://www.facebook.com/exampleapp";
        private const string _messengerUrl = "http://m.me/exampleapp";

        private const string _googleMapsWebApiKey = "YOUR_GOOGLE_MAPS_API_KEY";
        private const string _googleMapsApiUrl = "https://maps.googleapis.com/";
        private const string _facebookGraphUrl = "https://graph.facebook.com/";

        private const string _androidPackageId = "com.example.androidclient";
        private const string _iosAppleId = "YOUR_IOS_APPLE_ID";

        /// <summary>
        /// Exposed through DefaultHttpTimeoutSeconds as a plain count of seconds; nothing in this
        /// class applies it.
        /// </summary>
        private const int _defaultHttpTimeoutSeconds = 60;

        /// <summary>
        /// Resolved again on every access rather than cached, so each property goes straight to the
        /// current plugin instance.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        #endregion

        #region Setting Constants

        private const string UserIdKey = "userid_key_live";
        /// <summary>
        /// default(string) is null, so every string setting whose key was never written reads as
        /// null.
        /// </summary>
        private static readonly string UserIdDefault = default(string);

        private const string UserLoginKey = "login_key_live";
        private static readonly string UserLoginDefault = default(string);

        private const string UserPasswordKey = "password_key_live";
        private static readonly string UserPasswordDefault = default(string);

        private const string UserOAuthIdKey = "oauthid_key_live";
        private static readonly string UserOAuthIdDefault = default(string);

        private const string UserOAuthProviderKey = "oauthprovider_key_live";
        private static readonly string UserOAuthProviderDefault = default(string);

        private const string UserOAuthTokenKey = "oauthtoken_key_live";
        private static readonly string UserOAuthTokenDefault = default(string);

        private const string SessionTicketKey = "SessionTicket_live";
        private static readonly string SessionTicketDefault = default(string);

        private const string UserLanguageKey = "UserLanguage_live";
        private static readonly string UserLanguageDefault = default(string);

        /// <summary>
        /// These are static field initializers, run once when the nested class is first used.
        /// ApiEndpoint and RedirectionEndpoint capture FacebookGraphUrl and FacebookAppId at that
        /// moment and do not follow later changes to the stored Graph address.
        /// </summary>
        public static class OAuthSettings
        {
            public static System.Uri AuthorizationEndpoint = new System.Uri("https://www.facebook.com/v2.9/dialog/oauth");
            public static System.Uri ApiEndpoint = new System.Uri(FacebookGraphUrl + "me");
            /// <summary>
            /// Formats the app id constant into "fb{0}://authorize", giving a custom-scheme URI
            /// whose scheme is "fb" followed by the id.
            /// </summary>
            public static System.Uri RedirectionEndpoint = new System.Uri(string.Format("fb{0}://authorize", Settings.FacebookAppId));
        }

        /// <summary>
        /// A separate literal, not computed from FacebookAppId, so changing the app id constant
        /// does not change this value.
        /// </summary>
        public const string OauthFacebookScheme = "fb000000000000000";

        private const string IsSneakPeakModeKey = "SneakPeak_live";
        private static readonly bool IsSneakPeakModeDefault = false;

        private const string GuestReservationIdKey = "GuestReservationId_live";
        private static readonly string GuestReservationIdDefault = default(string);

        private const string CompanyMembershipAcceptanceCodeKey = "CompanyMembershipAcceptanceCode_live";
        private static readonly string CompanyMembershipAcceptanceCodeDefault = default(string);

        private const string ShowOnBoardingKey = "ShowOnBoarding_live";
        /// <summary>
        /// The only boolean setting here that defaults to true, so onboarding reads as enabled
        /// until something writes false.
        /// </summary>
        private static readonly bool ShowOnBoardingDefault = true;

        private const string IsStreetParkingKey = "IsStreetParking_live";
        private static readonly bool IsStreetParkingDefault = false;

        private const string LastPushNotificationIdKey = "LastPushNotificationId_live";
        /// <summary>
        /// Zero when nothing is stored, so the first GetNextPushNotificationId call returns 1.
        /// </summary>
        private static readonly int LastPushNotificationIdDefault = 0;

        /// <summary>
        /// The server and the outside web APIs are stored settings whose defaults are the
        /// constants above, so a run can point the app at another host.
        /// </summary>
        private const string ServerUrlKey = "ServerUrl_live";
        /// <summary>
        /// Same pattern as ServerUrlKey: a stored value wins, and the matching constant is used
        /// only while nothing is stored under the key.
        /// </summary>
        private const string GoogleMapsApiUrlKey = "GoogleMapsApiUrl_live";
        private const string FacebookGraphUrlKey = "FacebookGraphUrl_live";
        #endregion

        public static string UserId
        {
            get { return AppSettings.GetValueOrDefault(UserIdKey, UserIdDefault); }
            set { AppSettings.AddOrUpdateValue(UserIdKey, value); }
        }

        public static string UserLogin
        {
            get { return AppSettings.GetValueOrDefault(UserLoginKey, UserLoginDefault); }
            set { AppSettings.AddOrUpdateValue(UserLoginKey, value); }
        }

        public static string UserPassword
        {
            get { return AppSettings.GetValueOrDefault(UserPasswordKey, UserPasswordDefault); }
            set { AppSettings.AddOrUpdateValue(UserPasswordKey, value); }
        }

        public static string UserOAuthId
        {
            get { return AppSettings.GetValueOrDefault(UserOAuthIdKey, UserOAuthIdDefault); }
            set { AppSettings.AddOrUpdateValue(UserOAuthIdKey, value); }
        }

        public static string UserOAuthProvider
        {
            get { return AppSettings.GetValueOrDefault(UserOAuthProviderKey, UserOAuthProviderDefault); }
            set { AppSettings.AddOrUpdateValue(UserOAuthProviderKey, value); }
        }

        public static string UserOAuthToken
        {
            get { return AppSettings.GetValueOrDefault(UserOAuthTokenKey, UserOAuthTokenDefault); }
            set { AppSettings.AddOrUpdateValue(UserOAuthTokenKey, value); }
        }

        public static string SessionTicket
        {
            get { return AppSettings.GetValueOrDefault(SessionTicketKey, SessionTicketDefault); }
            set { AppSettings.AddOrUpdateValue(SessionTicketKey, value); }
        }

        public static string UserLanguage
        {
            get { return AppSettings.GetValueOrDefault(UserLanguageKey, UserLanguageDefault); }
            set { AppSettings.AddOrUpdateValue(UserLanguageKey, value); }
        }

        public static bool IsSneakPeakMode
        {
            get { return AppSettings.GetValueOrDefault(IsSneakPeakModeKey, IsSneakPeakModeDefault); }
            set { AppSettings.AddOrUpdateValue(IsSneakPeakModeKey, value); }
        }

        public static bool ShowOnBoarding
        {
            get { return AppSettings.GetValueOrDefault(ShowOnBoardingKey, ShowOnBoardingDefault); }
            set { AppSettings.AddOrUpdateValue(ShowOnBoardingKey, value); }
        }

        public static bool IsStreetParking
        {
            get { return AppSettings.GetValueOrDefault(IsStreetParkingKey, IsStreetParkingDefault); }
            set { AppSettings.AddOrUpdateValue(IsStreetParkingKey, value); }
        }

        public static int LastPushNotificationId
        {
            get { return AppSettings.GetValueOrDefault(LastPushNotificationIdKey, LastPushNotificationIdDefault); }
            set { AppSettings.AddOrUpdateValue(LastPushNotificationIdKey, value); }
        }

        /// <summary>
        /// Reads the last stored id, advances it, stores it back and returns it, so each call hands
        /// out the next number even across restarts. At int.MaxValue it wraps to 0 instead of
        /// overflowing into a negative number. Example: a stored 2147483647 gives 0, and the next
        /// call gives 1.
        /// </summary>
        public static int GetNextPushNotificationId()
        {
            int nextPushId = LastPushNotificationId;

            if(nextPushId == int.MaxValue){
                nextPushId = 0;
            }else{
                ++nextPushId;
            }

            LastPushNotificationId = nextPushId;

            return nextPushId;
        }

        public static string GuestReservationId
        {
            get { return AppSettings.GetValueOrDefault(GuestReservationIdKey, GuestReservationIdDefault); }
            set { AppSettings.AddOrUpdateValue(GuestReservationIdKey, value); }
        }

        public static string CompanyMembershipAcceptanceCode
        {
            get { return AppSettings.GetValueOrDefault(CompanyMembershipAcceptanceCodeKey, CompanyMembershipAcceptanceCodeDefault); }
            set { AppSettings.AddOrUpdateValue(CompanyMembershipAcceptanceCodeKey, value); }
        }

        /// <summary>
        /// Writes null to the user id, session ticket, login, password, OAuth and language keys. It
        /// leaves the boolean flags, the push id counter, the guest reservation id, the membership
        /// acceptance code and the stored base addresses as they are.
        /// </summary>
        public static void CleanPersonalInfo()
        {
            UserId = null;
            SessionTicket = null;
            UserLogin = null;
            UserPassword = null;
            UserOAuthId = null;
            UserOAuthProvider = null;
            UserOAuthToken = null;
            UserLanguage = null;
        }

        /// <summary>
        /// Every address derived below is ServerUrl plus a relative path with no slash added in
        /// between. A value written here must therefore end with "/", or the path runs straight
        /// into the last segment of the base.
        /// </summary>
        public static string ServerUrl
        {
            get { return AppSettings.GetValueOrDefault(ServerUrlKey, _serverUrl); }
            set { AppSettings.AddOrUpdateValue(ServerUrlKey, value); }
        }

        public static string GoogleMapsApiUrl
        {
            get { return AppSettings.GetValueOrDefault(GoogleMapsApiUrlKey, _googleMapsApiUrl); }
            set { AppSettings.AddOrUpdateValue(GoogleMapsApiUrlKey, value); }
        }

        public static string FacebookGraphUrl
        {
            get { return AppSettings.GetValueOrDefault(FacebookGraphUrlKey, _facebookGraphUrl); }
            set { AppSettings.AddOrUpdateValue(FacebookGraphUrlKey, value); }
        }

        public static string AppleSignInAuthUrl
        {
            get
            {
                // Built on each read, so it follows the stored ServerUrl rather than the constant.
                return ServerUrl + "apple/applesigninauth";
            }
        }

        /// <summary>
        /// Unlike the stored addresses above, this and the fixed values after it are constants with
        /// no stored override, so they change only with a rebuild.
        /// </summary>
        public static string FacebookAppId
        {
            get
            {
                return _facebookAppId;
            }
        }

        public static string AppCenterSecret
        {
            get
            {
                return _appCenterSecret;
            }
        }

        public static string CustomerServicePhoneNumber {
            get
            {
                return _customerServicePhone;
            }
        }

        public static string CustomerServiceEmail
        {
            get
            {
                return _customerServiceEmail;
            }
        }

        public static string GoogleMapsWebApiKey
        {
            get
            {
                return _googleMapsWebApiKey;
            }
        }

        public static string AndroidPackageId{
            get{
                return _androidPackageId;
            }
        }

        public static string IOsAppleId{
            get{
                return _iosAppleId;
            }
        }

        public static int DefaultHttpTimeoutSeconds
        {
            get
            {
                return _defaultHttpTimeoutSeconds;
            }
        }

        public static string FacebookUrl
        {
            get
            {
                return _facebookUrl;
            }
        }

        public static string MessengerUrl
        {
            get
            {
                return _messengerUrl;
            }
        }

        /// <summary>
        /// Like the properties after it, formatted from the current ServerUrl on each read, so
        /// nothing here needs refreshing after ServerUrl changes.
        /// </summary>
        public static string HealthCheckUrl
        {
            get
            {
                return string.Format("{0}healthcheck/mobile", ServerUrl);
            }
        }

        public static string TermsOfBusinessUrl
        {
            get
            {
                return string.Format("{0}mobile/terms", ServerUrl);
            }
        }

        public static string PrivacyPolicyUrl
        {
            get
            {
                return string.Format("{0}mobile/privacy", ServerUrl);
            }
        }

        public static string LatestTermsAndPrivacyPolicyUrl
        {
            get
            {
                return string.Format("{0}mobile/latestTosAndPrivacyPolicy", ServerUrl);
            }
        }

        public static string CopyrightsUrl
        {
            get
            {
                return string.Format("{0}mobile/copyright", ServerUrl);
            }
        }

        /// <summary>
        /// Starts from ServerUrl, but every branch of the switch overwrites it: Android gets the
        /// android help page, while iOS and any other platform get the iOS one. lang goes into the
        /// query unescaped, and a non-blank helpSection is appended as a fragment. Example: on
        /// Android with lang "hu" and section "cars", the result is ServerUrl +
        /// "help/android?lang=hu#cars"; with no section the "#" part is omitted.
        /// </summary>
        public static string GetPlatformSpecificHelpUrl(string lang, string helpSection = null)
        {
            string helpUrl = ServerUrl;

            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Xamarin.Forms.Device.iOS:
                    helpUrl = string.Format("{0}help/ios?lang={1}", ServerUrl, lang);
                    break;
                case Xamarin.Forms.Device.Android:
                    helpUrl = string.Format("{0}help/android?lang={1}", ServerUrl, lang);
                    break;
                default:
                    helpUrl = string.Format("{0}help/ios?lang={1}", ServerUrl, lang);
                    break;
            }

            if(!string.IsNullOrWhiteSpace(helpSection))
            {
                helpUrl = string.Format("{0}#{1}", helpUrl, helpSection);
            }

            return helpUrl;
        }

        /// <summary>
        /// Maps the stored language to a culture. "hu" in any letter case gives Hungarian, and
        /// every other value, including null when no language is stored, gives English. Example:
        /// "HU" lowers to "hu" and yields the hu culture, while "de" yields en.
        /// </summary>
        public static CultureInfo GetCultureInfo()
        {
            CultureInfo cultureInfo = null;

            if (UserLanguage != null)
            {
                // ToLowerInvariant makes the match case-insensitive without depending on the
                // device culture.
                switch (UserLanguage.ToLowerInvariant())
                {
                    case "hu":
                        cultureInfo = new CultureInfo("hu");
                        break;
                    case "en":
                        cultureInfo = new CultureInfo("en");
                        break;
                    default:
                        cultureInfo = new CultureInfo("en");
                        break;
                }
            }
            else
            {
                cultureInfo = new CultureInfo("en");
            }

            return cultureInfo;
        }
    }
}
