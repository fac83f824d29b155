/*
 * Central table of event-name strings for user actions, app lifecycle steps and failures, grouped
 * by screen. Most values follow a Screen.Action pattern, and pickers mostly come as Select and
 * Cancel pairs. The members mix const fields, which callers copy in at compile time, with public
 * static string fields that are read at run time and can be reassigned. Either kind can be passed
 * wherever a string is expected. The class holds no other state or behaviour.
 */
namespace Talsalia.Helpers
{
    public class AppCenterMessages
    {
        /// <summary>
        /// These are static fields, not constants, so they can't appear in switch case labels or
        /// attribute arguments, which need compile-time constants.
        /// </summary>
        public static string SignUpComplete = "Signup.Complete";
        public static string SignUpCarDetails = "Signup.CarDetails";
        public static string ResetPasswordReset = "ResetPassword.Reset";
        /// <summary>
        /// Booking detail screen actions; the open-ended variants further down use an OpenEnded
        /// prefix.
        /// </summary>
        public static string BookingDetailsRate = "BookingDetails.Rate";
        public static string BookingDetailsHelp = "BookingDetails.Help";
        /// <summary>
        /// Picker events come in Select and Cancel pairs, one pair for each gate or charger picker.
        /// </summary>
        public const string OpenGatePickGateSelect = "OpenGatePickGate.Select";
        public const string OpenGatePickGateCancel = "OpenGatePickGate.Cancel";
        public const string EndParkingPickGateSelect = "EndParkingPickGate.Select";
        public const string EndParkingPickGateCancel = "EndParkingPickGate.Cancel";
        /// <summary>
        /// Gate picker for pass holders, kept apart from the plain open-gate picker by its Pass
        /// prefix.
        /// </summary>
        public const string PassOpenGatePickGateSelect = "PassOpenGatePickGate.Select";
        public const string PassOpenGatePickGateCancel = "PassOpenGatePickGate.Cancel";
        /// <summary>
        /// The start-parking picker pair is static, unlike the const gate pickers above.
        /// </summary>
        public static string StartParkingPickGateSelect = "StartParkingPickGate.Select";
        public static string StartParkingPickGateCancel = "StartParkingPickGate.Cancel";
        public const string PickChargerSelect = "PickCharger.Select";
        public const string PickChargerCancel = "PickCharger.Cancel";
        public static string HelpOptionsCallUs = "HelpOptions.CallUs";
        public static string HelpOptionsSelectOption = "HelpOptions.SelectOption";
        /// <summary>
        /// Uses the SettingsMain prefix; SettingsMainLogout further down shares it.
        /// </summary>
        public static string SettingsMainDetail = "SettingsMain.Detail";
        /// <summary>
        /// Coupon screen actions; SettingsCouponCopy below belongs to the same screen but is a
        /// constant.
        /// </summary>
        public static string SettingsCouponShare = "SettingsCoupon.Share";
        public static string SettingsCouponAdd = "SettingsCoupon.Add";
        public static string SettingsCouponHelp = "SettingsCoupon.Help";
        public static string SettingsCouponSelect = "SettingsCoupon.Select";
        public static string SettingsCarAdd = "SettingsCar.Add";
        public static string SettingsCarEdit = "SettingsCar.Edit";
        public static string SettingsCarSave = "SettingsCar.Save";
        public static string SettingsCarDelete = "SettingsCar.Delete";
        /// <summary>
        /// The only value here with three dot-separated segments, nesting InstantParking under the
        /// car settings screen.
        /// </summary>
        public static string SettingsCarInstantParkingHelp = "SettingsCar.InstantParking.Help";
        /// <summary>
        /// Payment settings, including paying off debt; the map screen has its own PayOutDebt
        /// event.
        /// </summary>
        public static string SettingsPaymentCardAdd = "SettingsPayment.CardAdd";
        public static string SettingsPaymentCardDelete = "SettingsPayment.CardDelete";
        public static string SettingsPaymentSave = "SettingsPayment.Save";
        public static string SettingsPaymentPayOutDebt = "SettingsPayment.PayOutDebt";
        /// <summary>
        /// One selection event for each booking kind in the bookings list: reservation, open-ended
        /// reservation, pass, charging and street parking.
        /// </summary>
        public static string MyBookingsSelectReservation = "MyBookings.SelectReservation";
        public static string MyBookingsSelectOpenEndedReservation = "MyBookings.SelectOpenEndedReservation";
        public static string MyBookingsSelectPass = "MyBookings.SelectPass";
        public static string MyBookingsSelectCharging = "MyBookings.SelectCharging";
        public static string MyBookingsSelectStreetParking = "MyBookings.SelectStreetParking";
        /// <summary>
        /// Application lifecycle events, not tied to any screen.
        /// </summary>
        public const string AppStart = "App.Start";
        public const string AppSleep = "App.Sleep";
        public const string AppResume = "App.Resume";
        public const string OnboardingClose = "Onboarding.Close";
        /// <summary>
        /// The entry screen has three tracked choices: login, register and sneak peek.
        /// </summary>
        public const string SignUpOrLoginLogin = "SignUpOrLogin.Login";
        public const string SignUpOrLoginRegister = "SignUpOrLogin.Register";
        public const string SignUpOrLoginSneakPeek = "SignUpOrLogin.SneakPeek";
        /// <summary>
        /// Sign-up and login each track Facebook and Apple sign-in apart from their form buttons.
        /// </summary>
        public const string SignupFacebook = "Signup.Facebook";
        public const string SignupApple = "Signup.Apple";
        public const string SignupNext = "Signup.Next";
        public const string LoginFacebook = "Login.Facebook";
        public const string LoginApple = "Login.Apple";
        public const string LoginSignIn = "Login.SignIn";
        public const string LoginForgotPassword = "Login.ForgotPassword";
        /// <summary>
        /// Phone verification tracks Skip and Next; card entry tracks only Skip.
        /// </summary>
        public const string VerifyMobileSkip = "VerifyMobile.Skip";
        public const string VerifyMobileNext = "VerifyMobile.Next";
        public const string AddCreditCardSkip = "AddCreditCard.Skip";
        /// <summary>
        /// Map screen events: taps, shortcuts to a running process, mode switches and account
        /// prompts.
        /// </summary>
        public const string SearchOnMapPinTapped = "SearchOnMap.PinTapped";
        public const string SearchOnMapLocationTapped = "SearchOnMap.LocationTapped";
        public const string SearchOnMapChargeFilterTapped = "SearchOnMap.ChargeFilterTapped";
        public const string SearchOnMapLocationSearch = "SearchOnMap.LocationSearch";
        public const string SearchOnMapCurrentReservation = "SearchOnMap.CurrentReservation";
        public const string SearchOnMapCurrentChargingProcess = "SearchOnMap.CurrentChargingProcess";
        public const string SearchOnMapCurrentStreetParking = "SearchOnMap.CurrentStreetParking";
        public const string SearchOnMapCompleteRegistration = "SearchOnMap.CompleteRegistration";
        public const string SearchOnMapPassOpen = "SearchOnMap.PassOpen";
        public const string SearchOnMapPayOutDebt = "SearchOnMap.PayOutDebt";
        public const string SearchOnMapSwitchToStreetParking = "SearchOnMap.SwitchToStreetParking";
        public const string SearchOnMapSwitchToParkingLotParking = "SearchOnMap.SwitchToParkingLotParking";
        public const string SearchOnMapValidateBankCard = "SearchOnMap.ValidateBankCard";
        public const string SearchOnMapStartCompanyReservation = "SearchOnMap.StartCompanyReservation";
        /// <summary>
        /// Three distinct location failure cases: a failed fix, disabled location services and a
        /// refused permission.
        /// </summary>
        public const string SearchOnMapGeolocationFailed = "SearchOnMap.GeolocationFailed";
        public const string SearchOnMapGeolocationDisabled = "SearchOnMap.GeolocationDisabled";
        public const string SearchOnMapGeolocationPermissionDenied = "SearchOnMap.GeolocationPermissionDenied";
        /// <summary>
        /// Stop and refresh actions on the ongoing parking and charging screens.
        /// </summary>
        public const string OngoingParkingStopParking = "OngoingParking.StopParking";
        public const string OngoingChargingStopCharging = "OngoingCharging.StopCharging";
        public const string OngoingChargingRefresh = "OngoingCharging.Refresh";
        /// <summary>
        /// Side-menu navigation targets.
        /// </summary>
        public const string MenuSearchOnMap = "Menu.SearchOnMap";
        public const string MenuMyBookings = "Menu.MyBookings";
        public const string MenuSettingsMain = "Menu.SettingsMain";
        public const string SettingsMainLogout = "SettingsMain.Logout";
        public const string SettingsCouponCopy = "SettingsCoupon.Copy";
        /// <summary>
        /// About and legal settings actions; each link or contact kind is tracked on its own.
        /// </summary>
        public const string SettingsAboutWhatIsThis = "SettingsAbout.WhatIsThis";
        public const string SettingsAboutHelp = "SettingsAbout.Help";
        public const string SettingsAboutUrl = "SettingsAbout.Url";
        public const string SettingsAboutEmail = "SettingsAbout.Email";
        public const string SettingsAboutReview = "SettingsAbout.Review";
        public const string SettingsLegalUrl = "SettingsLegal.Url";
        /// <summary>
        /// The two choices on the server-unavailable screen.
        /// </summary>
        public const string ServerUnavailableRetry = "ServerUnavailable.Retry";
        public const string ServerUnavailableCallUs = "ServerUnavailable.CallUs";
        /// <summary>
        /// The member name says SettingsTalsaliaId, but the value sits under the SettingsPersonal
        /// prefix alongside SettingsPersonalSave.
        /// </summary>
        public const string SettingsTalsaliaIdCopy = "SettingsPersonal.TalsaliaIdCopy";
        public const string SettingsPersonalSave = "SettingsPersonal.Save";
        /// <summary>
        /// Actions on an open-ended parking lot profile: start by kind (charging, parking, pass,
        /// bike), navigate, open a promo and buy a pass.
        /// </summary>
        public const string OpenEndedParkingLotProfileStartCharging = "OpenEndedParkingLotProfile.StartCharging";
        public const string OpenEndedParkingLotProfileStartParking = "OpenEndedParkingLotProfile.StartParking";
        public const string OpenEndedParkingLotProfileStartPassParking = "OpenEndedParkingLotProfile.StartPassParking";
        public const string OpenEndedParkingLotProfileStartBikeParking = "OpenEndedParkingLotProfile.StartBikeParking";
        public const string OpenEndedParkingLotProfileNavigate = "OpenEndedParkingLotProfile.Navigate";
        public const string OpenEndedParkingLotProfileOpenPromo = "OpenEndedParkingLotProfile.OpenPromo";
        public const string OpenEndedParkingLotProfileBuyPass = "OpenEndedParkingLotProfile.BuyPass";
        /// <summary>
        /// Static, unlike the neighbouring open-ended constants.
        /// </summary>
        public static string OpenEndedBookingDetailsRate = "OpenEndedBookingDetails.Rate";
        public static string OpenEndedBookingDetailsHelp = "OpenEndedBookingDetails.Help";
        /// <summary>
        /// Ongoing open-ended parking and pass parking offer the same actions, each with separate
        /// Help and HelpOptions events.
        /// </summary>
        public const string OpenEndedOngoingParkingStopParking = "OpenEndedOngoingParking.StopParking";
        public const string OpenEndedOngoingParkingOpenGate = "OpenEndedOngoingParking.OpenGate";
        public const string OpenEndedOngoingParkingNavigate = "OpenEndedOngoingParking.Navigate";
        public const string OpenEndedOngoingParkingHelp = "OpenEndedOngoingParking.Help";
        public const string OpenEndedOngoingParkingHelpOptions = "OpenEndedOngoingParking.HelpOptions";
        public const string PassOngoingParkingStopParking = "PassOngoingParking.StopParking";
        public const string PassOngoingParkingOpenGate = "PassOngoingParking.OpenGate";
        public const string PassOngoingParkingHelp = "PassOngoingParking.Help";
        public const string PassOngoingParkingHelpOptions = "PassOngoingParking.HelpOptions";
        public const string PassOngoingParkingNavigate = "PassOngoingParking.Navigate";
        /// <summary>
        /// Pass purchase: choosing a pass type and completing the purchase.
        /// </summary>
        public const string PassPurchasePurchase = "PassPurchase.Purchase";
        public const string PassPurchasePassTypeSelect = "PassPurchase.PassTypeSelect";
        /// <summary>
        /// Street parking events from the zone profile and ongoing parking screens.
        /// </summary>
        public const string StreetParkingZoneProfileStartParking = "StreetParkingZoneProfile.StartParking";
        public const string StreetParkingZoneProfileHelpOptions = "StreetParkingZoneProfile.HelpOptions";
        public const string StreetParkingOngoingParkingHelpOptions = "StreetParkingOngoingParking.HelpOptions";
        public const string StreetParkingOngoingParkingStopParking = "StreetParkingOngoingParking.StopParking";
        /// <summary>
        /// These two values carry the StreetParkingOngoingParking prefix, though the member names
        /// drop it.
        /// </summary>
        public const string StreetParkingSaveAutomaticRenewal = "StreetParkingOngoingParking.SaveAutomaticRenewal";
        public const string StreetParkingDisableOngoingNotification = "StreetParkingOngoingParking.DisableOngoingNotificaiton";
        /// <summary>
        /// Single-event flows: terms acceptance, company booking and contact, and push registration
        /// failure.
        /// </summary>
        public const string AcceptLatestTOSAndPrivacyPolicy = "AcceptLatestTOSAndPrivacyPolicy.Accept";
        public const string CompanyReservationBook = "CompanyReservation.Book";
        public const string CompanyMailToCustomerService = "Company.MailToCustomerService";
        public const string CompanyCallCustomerService = "Company.CallCustomerService";
        public const string RemoteNotificationRegistrationFailed = "RemoteNotificationRegistration.Failed";
        /// <summary>
        /// Bike parking by slot ID, plus the actions on the ongoing bike parking screen.
        /// </summary>
        public const string BikeParkingEnterSlotIdStartParking = "BikeParkingEnterSlotId.StartParking";
        public const string BikeParkingEnterSlotIdStopParking = "BikeParkingEnterSlotId.StopParking";
        public const string OngoingBikeParkingStopParking = "OngoingBikeParking.StopParking";
        public const string OngoingBikeParkingHelp = "OngoingBikeParking.Help";
        public const string OngoingBikeParkingHelpOptions = "OngoingBikeParking.HelpOptions";
    }
}
