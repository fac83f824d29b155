/*
 * Serves as the Xamarin.Forms application root: it picks the UI language, shows a splash page, and
 * on start, resume and connectivity changes decides which root page the user lands on. Each of
 * those entry points follows the same chain. It checks server reachability, then the app version,
 * then login (validate the stored ticket, else auto-login), then routes to the main, signup or
 * server-unavailable page. It then checks registration status and redeems any pending guest
 * reservation or company invitation. State is shared through the static Settings store, the
 * SimpleIoc container and the IsInBackground flag. OnSleep drops the connectivity handler and
 * message subscriptions, and OnResume restores them.
 */
using Plugin.ExternalMaps;
using System;
using System.Net.Http;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using Talsalia.Messages;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Talsalia.View;
using Talsalia.ViewModel;
using Plugin.ExternalMaps.Abstractions;
using Talsalia.Helpers;
using Xamarin.Forms;
using Plugin.Connectivity;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Threading.Tasks;
using Version.Plugin;
using INavigationService = Talsalia.Service.Interface.INavigationService;
using Xamarin.Forms.Xaml;

// Every XAML file is compiled at build, so a type, property or static it names wrongly fails
// the build rather than the page.
[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace Talsalia
{
    public partial class App : Application
    {
        /// <summary>
        /// Set to true by the constructor and OnSleep, and to false by OnStart and OnResume;
        /// GoToServerUnavailablePage does nothing while it is true.
        /// </summary>
        public static bool IsInBackground { get; set; }

        public App()
        {
            // Stays true until OnStart runs, so a server-unavailable redirect requested before
            // startup finishes is ignored.
            IsInBackground = true;

            InitializeComponent();

            // Hands ThreadHelper the id of the thread that is constructing the application, before
            // any page exists.
            Talsalia.Helpers.ThreadHelper.Initialize(System.Environment.CurrentManagedThreadId);

            // Runs before the splash page is created, so the culture is already applied when the
            // first page is built.
            InitLanguage();
            MainPage = new TalsaliaNavigationPage(new SplashPage());

            // These subscriptions are removed in OnSleep and added again in OnResume.
            SubscribeToMessages();
        }

        /// <summary>
        /// Chooses the UI culture. If no language is stored, it takes the device culture's
        /// two-letter ISO code in lower case and saves it. It then applies whatever
        /// Settings.GetCultureInfo builds from the stored value. It is also called after logout, so
        /// a cleared language setting falls back to the device language again.
        /// </summary>
        private void InitLanguage()
        {
            var localizationService = SimpleIoc.Default.GetInstance<ILocalize>();
            System.Globalization.CultureInfo ci;

            if (string.IsNullOrWhiteSpace(Settings.UserLanguage))
            {
                var deviceCi = localizationService.GetDeviceDefaultCultureInfo();
                // For example, a device culture of fr-CA yields "fr", which is what gets stored.
                var twoLetterLanguage = deviceCi.TwoLetterISOLanguageName.ToLowerInvariant();
                Settings.UserLanguage = twoLetterLanguage;
            }

            ci = Settings.GetCultureInfo();
            localizationService.SetCultureInfoLocale(ci);
        }

        /// <summary>
        /// Unsubscribes first so that repeated calls, such as the constructor followed by OnResume,
        /// never leave two handlers for the same subscriber and message.
        /// </summary>
        private void SubscribeToMessages()
        {
            UnsubscribeMessages();

            MessagingCenter.Subscribe<CompleteRegistrationMessage>(this, "CompleteRegistration", async (m) =>
            {
                // The check is skipped only when both flags are set. For example,
                // SkipPhoneNumberCheck true with SkipBankCardRegistration false still runs it,
                // with only the card check active. Note that CheckRegistrationStatus takes the
                // phone flag first.
                if (!m.SkipBankCardRegistration || !m.SkipPhoneNumberCheck)
                {
                    await CheckRegistrationStatus(m.SkipPhoneNumberCheck, m.SkipBankCardRegistration);
                }
            });

            // Logout removes notification registration for the current user, then wipes personal
            // settings and re-derives the language. It resets two cached view models and replaces
            // the whole navigation root with the signup/login page. Any exception is only reported
            // to Crashes, and the user stays where they were.
            MessagingCenter.Subscribe<LogoutMessage>(this, "Logout", (m) =>
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(Settings.UserId))
                    {
                        var notificationHubService = SimpleIoc.Default.GetInstance<INotificationHubService>();
                        // The unregistration task is started but not awaited, so logout continues
                        // at once. UserId is read here, before CleanPersonalInfo runs below.
                        var unregistrationTask = notificationHubService.UnRegisterAsync(Settings.UserId);
                    }

                    Settings.CleanPersonalInfo();

                    InitLanguage();

                    ViewModelLocator.ResetViewModel<SettingsMainViewModel>();
                    ViewModelLocator.ResetViewModel<SearchOnMapViewModel>();

                    MainPage = new TalsaliaNavigationPage(new SignupOrLoginPage());
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            });

            MessagingCenter.Subscribe<ServerIsUnderMaintenanceMessage>(this, "ServerMaintenance", (m) =>
            {
            });
        }

        /// <summary>
        /// Must mirror SubscribeToMessages with the same message types and keys; a key changed in
        /// only one place would leave the old handler attached after OnSleep.
        /// </summary>
        private void UnsubscribeMessages()
        {
            MessagingCenter.Unsubscribe<CompleteRegistrationMessage>(this, "CompleteRegistration");
            MessagingCenter.Unsubscribe<LogoutMessage>(this, "Logout");
            MessagingCenter.Unsubscribe<ServerIsUnderMaintenanceMessage>(this, "ServerMaintenance");
        }

        /// <summary>
        /// Returns false only when the latest terms or privacy policy are not accepted. It returns
        /// true when not logged in, when a phone or card page is pushed, and when an exception is
        /// caught and reported. The checks have a fixed priority: terms first, then phone, then
        /// bank card. At most one modal page is pushed per call. Start and resume use a false
        /// result to hold back guest reservation and invitation processing.
        /// </summary>
        private async Task<bool> CheckRegistrationStatus(bool skipPhoneNumberCheck, bool skipBankCardCheck)
        {
            var statusOK = true;

            try
            {
                var navigationService = SimpleIoc.Default.GetInstance<INavigationService>();
                var profileService = SimpleIoc.Default.GetInstance<IProfileService>();

                // The same login sequence used throughout: validate the stored ticket first, and
                // fall back to auto-login only if that fails.
                var isLoggedIn = await IsLoggedInAsync();
                if (!isLoggedIn)
                {
                    isLoggedIn = await AutoLoginAsync();
                }

                if (isLoggedIn)
                {
                    var status = await profileService.GetRegistrationStatus(Settings.SessionTicket);
                    if (status.IsTOSNotAccepted || status.IsPrivacyPolicyNotAccepted)
                    {
                        // Compares against the current page key so that a repeated check does not
                        // push a second copy of the same page.
                        if (navigationService.CurrentPageKey != "AcceptLatestTOSAndPrivacyPolicyPage")
                        {
                            ViewModelLocator.ResetViewModel<AcceptLatestTOSAndPrivacyPolicyViewModel>();
                            var viewModel = SimpleIoc.Default.GetInstance<AcceptLatestTOSAndPrivacyPolicyViewModel>();
                            await navigationService.PushModalAndWrapAsync("AcceptLatestTOSAndPrivacyPolicyPage");
                        }
                        else
                        {
                            // Already on the AcceptLatestTOSAndPrivacyPolicy page. Nothing to do.
                        }

                        // This false result is what stops OnStart and OnResume from redeeming
                        // pending reservations or invitations until the terms are accepted.
                        statusOK = false;
                    }
                    else
                    {
                        if (status.IsPhoneValidated && status.HasValidOrPendingBankCard)
                        {
                            // Leaves sneak peek mode only once both the phone and a valid or
                            // pending bank card are in place.
                            Settings.IsSneakPeakMode = false;
                        }
                        else
                        {
                            // The phone check takes precedence, so the card branch below is
                            // reached only when the phone is validated or its check is skipped.
                            // For example, an unvalidated phone with no card and
                            // skipPhoneNumberCheck false pushes only VerifyMobilePage. The missing
                            // card is passed on through SkipBankcardRegistration = false.
                            if (!status.IsPhoneValidated && !skipPhoneNumberCheck)
                            {
                                if (navigationService.CurrentPageKey != "VerifyMobilePage")
                                {
                                    ViewModelLocator.ResetViewModel<VerifyMobileViewModel>();
                                    var viewModel = SimpleIoc.Default.GetInstance<VerifyMobileViewModel>();
                                    // The view model is reset and filled before the push, so the
                                    // page opens with the status's phone number and card state.
                                    viewModel.PhoneNumber = status.PhoneNumber;
                                    viewModel.SkipBankcardRegistration = status.HasValidOrPendingBankCard;
                                    await navigationService.PushModalAndWrapAsync("VerifyMobilePage");
                                }
                                else
                                {
                                    // Already on the VerifyMobile page. Nothing to do.
                                }
                            }
                            else
                            {
                                // Start and resume pass skipBankCardCheck as true, so this page is
                                // pushed only through a CompleteRegistration message with
                                // SkipBankCardRegistration false.
                                if (!status.HasValidOrPendingBankCard && !skipBankCardCheck)
                                {
                                    if (navigationService.CurrentPageKey != "AddCreditCardPage")
                                    {
                                        ViewModelLocator.ResetViewModel<AddCreditCardViewModel>();
                                        await navigationService.PushModalAndWrapAsync("AddCreditCardPage");
                                    }
                                    else
                                    {
                                        // Already on the AddCreditCard page. Nothing to do.
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return statusOK;
        }

        /// <summary>
        /// Redeems a guest reservation id stored in Settings and does nothing when none is stored.
        /// When logged in, the finally block clears the id whether the server accepts it, rejects
        /// it or the call throws, so each id is tried once. When not logged in, the id is kept and
        /// the user is asked to register, so a later start or resume tries again.
        /// </summary>
        public static async Task ProcessGuestReservation()
        {
            var reservationId = Settings.GuestReservationId;

            if (!string.IsNullOrEmpty(reservationId))
            {
                var parkingService = SimpleIoc.Default.GetInstance<IParkingService>();
                var dialogService = SimpleIoc.Default.GetInstance<IDialogService>();

                var isLoggedIn = await IsLoggedInAsync();
                if (!isLoggedIn)
                {
                    isLoggedIn = await AutoLoginAsync();
                }

                if (isLoggedIn)
                {
                    try
                    {
                        var result = await parkingService.AcceptGuestReservation(Settings.SessionTicket, reservationId);
                        if (result.IsSuccessful)
                        {
                            await dialogService.ShowMessage(Resource.TalsaliaResources.AcceptGuestReservationSuccessMessage, Resource.TalsaliaResources.InformationText);
                        }
                        else
                        {
                            // The server's error code is turned into a localized message, and the
                            // dialog callback does nothing.
                            await dialogService.ShowError(ServerErrorMessages.GetLocalizedMessage(result.ErrorCode), Resource.TalsaliaResources.AcceptGuestReservationFailedMessage, "OK", () => { });
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                        // Any exception falls back to the localized text for the "error_unknown"
                        // code.
                        await dialogService.ShowError(ServerErrorMessages.GetLocalizedMessage("error_unknown"), Resource.TalsaliaResources.AcceptGuestReservationFailedMessage, "OK", () => { });
                    }
                    finally
                    {
                        Settings.GuestReservationId = null;
                    }
                }
                else
                {
                    await dialogService.ShowError(Resource.TalsaliaResources.PleaseRegisterFirstMessage, Resource.TalsaliaResources.AcceptGuestReservationFailedMessage, "OK", () => { });
                }
            }
            else
            {
                // Nothing to do.
            }
        }

        /// <summary>
        /// Same flow as ProcessGuestReservation, but it redeems a stored company membership
        /// acceptance code. The code is cleared in finally only after a logged-in attempt.
        /// </summary>
        public static async Task ProcessCompanyInvitation()
        {
            var acceptanceCode = Settings.CompanyMembershipAcceptanceCode;

            if (!string.IsNullOrEmpty(acceptanceCode))
            {
                var companyService = SimpleIoc.Default.GetInstance<ICompanyService>();
                var dialogService = SimpleIoc.Default.GetInstance<IDialogService>();

                var isLoggedIn = await IsLoggedInAsync();
                if (!isLoggedIn)
                {
                    isLoggedIn = await AutoLoginAsync();
                }

                if (isLoggedIn)
                {
                    try
                    {
                        var result = await companyService.AcceptInvitationAsync(Settings.SessionTicket, acceptanceCode);
                        if (result.IsSuccessful)
                        {
                            // If the result has no Company, the null-conditional passes null and
                            // string.Format renders it as an empty name.
                            await dialogService.ShowMessage(string.Format(Resource.TalsaliaResources.AcceptCompanyInvitationSuccessMessage, result?.Company?.Name), Resource.TalsaliaResources.InformationText);
                        }
                        else
                        {
                            await dialogService.ShowError(ServerErrorMessages.GetLocalizedMessage(result.ErrorCode), Resource.TalsaliaResources.AcceptCompanyInvitationFailedMessage, "OK", () => { });
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                        await dialogService.ShowError(ServerErrorMessages.GetLocalizedMessage("error_unknown"), Resource.TalsaliaResources.AcceptCompanyInvitationFailedMessage, "OK", () => { });
                    }
                    finally
                    {
                        Settings.CompanyMembershipAcceptanceCode = null;
                    }
                }
                else
                {
                    await dialogService.ShowError(Resource.TalsaliaResources.PleaseRegisterFirstMessage, Resource.TalsaliaResources.AcceptCompanyInvitationFailedMessage, "OK", () => { });
                }
            }
            else
            {
                // Nothing to do.
            }
        }

        /// <summary>
        /// On startup: reachability, then the version check with optional updates offered, then the
        /// start page, then registration status with the phone check enforced and the card check
        /// skipped. Only a true status lets the pending reservation and invitation run. Being async
        /// void, an exception rethrown here is raised on the synchronization context, not returned
        /// to any caller. The connectivity handler is attached afterwards on every path that does
        /// not throw.
        /// </summary>
        protected override async void OnStart()
        {
            IsInBackground = false;

            // AppCenter is started before any Crashes.TrackError call below, so errors caught in
            // this method are reported.
            AppCenter.Start(Settings.AppCenterSecret, typeof(Analytics), typeof(Crashes));
            Analytics.TrackEvent("App.Start");

            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    if (await IsTalsaliaReachable())
                    {
                        var updateStarted = await VersionCheck();
                        if (!updateStarted)
                        {
                            await SetupStartPage();
                            // Arguments are (skipPhoneNumberCheck: false, skipBankCardCheck:
                            // true), so an unvalidated phone triggers VerifyMobilePage here, but a
                            // missing card does not trigger AddCreditCardPage.
                            var latestTermsAccepted = await CheckRegistrationStatus(false, true);
                            if (latestTermsAccepted)
                            {
                                await ProcessGuestReservation();
                                await ProcessCompanyInvitation();
                            }
                        }
                    }
                    else
                    {
                        // Server unreachable. Maybe on maintenance mode. Go to the server unavailable page.
                        GoToServerUnavailablePage(TalsaliaNetworkErrors.SERVER_UNAVAILABLE);
                    }
                }
                catch (HttpRequestException ex)
                {
                    Crashes.TrackError(ex);
                    GoToServerUnavailablePage(TalsaliaNetworkErrors.NO_INTERNET_CONNECTION);
                }
                catch (TaskCanceledException ex)
                {
                    Crashes.TrackError(ex);
                    GoToServerUnavailablePage(TalsaliaNetworkErrors.NO_INTERNET_CONNECTION);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    // Network failures on Android can surface as Java exception types. These are
                    // matched by the full type name string, so no platform-specific type reference
                    // is needed. For example, a type named Java.Net.UnknownHostException starts
                    // with "Java.Net" and leads to the no-internet page. Anything else is
                    // rethrown.
                    if (ex.GetType().FullName.StartsWith("Java.Net", StringComparison.InvariantCultureIgnoreCase)
                        || ex.GetType().FullName.StartsWith("Java.IO", StringComparison.InvariantCultureIgnoreCase))
                        GoToServerUnavailablePage(TalsaliaNetworkErrors.NO_INTERNET_CONNECTION);
                    else
                    {
                        throw;
                    }
                }
            }
            else
            {
                GoToServerUnavailablePage(TalsaliaNetworkErrors.NO_INTERNET_CONNECTION);
            }

            // Attached after the startup checks. OnSleep detaches it and OnResume attaches it
            // again.
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
        }

        /// <summary>
        /// Reverses what start and resume set up. It marks the app as in the background so that
        /// page swaps are suppressed, detaches the connectivity handler, and drops the message
        /// subscriptions.
        /// </summary>
        protected override void OnSleep()
        {
            IsInBackground = true;

            Analytics.TrackEvent("App.Sleep");

            CrossConnectivity.Current.ConnectivityChanged -= Current_ConnectivityChanged;

            UnsubscribeMessages();
        }

        /// <summary>
        /// Mirrors OnStart with some differences. If offline, it waits 500 ms once and re-reads
        /// connectivity before treating the device as offline. Only mandatory updates are checked.
        /// A full start page setup happens only if the splash page is still showing; otherwise the
        /// map is asked to refresh. It also re-attaches the connectivity handler and message
        /// subscriptions removed by OnSleep.
        /// </summary>
        protected override async void OnResume()
        {
            IsInBackground = false;

            Analytics.TrackEvent("App.Resume");
            if (!CrossConnectivity.Current.IsConnected)
            {
                await Task.Delay(500);
            }

            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    if (await IsTalsaliaReachable())
                    {
                        // Passing false skips the optional-update prompt, so resuming shows only
                        // the mandatory-update dialog.
                        var updateStarted = await VersionCheck(false);
                        if (!updateStarted)
                        {
                            // Unwraps a NavigationPage to its visible page. For example, on
                            // Android after GoToMainPage the root is a master-detail page, so it
                            // is used as is, is not a SplashPage, and the map refresh path is
                            // taken.
                            var page = MainPage is NavigationPage ? ((NavigationPage)MainPage).CurrentPage : MainPage;
                            if (page is SplashPage)
                            {
                                await SetupStartPage();
                            }
                            else
                            {
                                var navigationService = SimpleIoc.Default.GetInstance<INavigationService>();
                                if (navigationService.CurrentPageKey != "AcceptLatestTOSAndPrivacyPolicyPage")
                                {
                                    // Skipped while the terms page is showing. Unlike the refresh
                                    // sent from GoToMainPage, this one also sets
                                    // RefreshActivities.
                                    MessagingCenter.Send<InitMapMessage>(new InitMapMessage { LocalizeUser = true, RefreshPinsOrZones = true, ResetZoom = true, RefreshActivities = true }, "InitMap");
                                }
                            }
                            var latestTermsAccepted = await CheckRegistrationStatus(false, true);
                            if (latestTermsAccepted)
                            {
                                await ProcessGuestReservation();
                                await ProcessCompanyInvitation();
                            }
                        }
                    }
                    else
                    {
                        // Server unreachable. Maybe on maintenance mode. Go to the server unavailable page.
                        GoToServerUnavailablePage(TalsaliaNetworkErrors.SERVER_UNAVAILABLE);
                    }
                }
                catch (HttpRequestException ex)
                {
                    Crashes.TrackError(ex);
                    GoToServerUnavailablePage(TalsaliaNetworkErrors.NO_INTERNET_CONNECTION);
                }
                catch (TaskCanceledException ex)
                {
                    Crashes.TrackError(ex);
                    GoToServerUnavailablePage(TalsaliaNetworkErrors.NO_INTERNET_CONNECTION);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);

                    if (ex.GetType().FullName.StartsWith("Java.Net", StringComparison.InvariantCultureIgnoreCase)
                        || ex.GetType().FullName.StartsWith("Java.IO", StringComparison.InvariantCultureIgnoreCase))
                        GoToServerUnavailablePage(TalsaliaNetworkErrors.NO_INTERNET_CONNECTION);
                    else
                    {
                        throw;
                    }
                }
            }
            else
            {
                GoToServerUnavailablePage(TalsaliaNetworkErrors.NO_INTERNET_CONNECTION);
            }

            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;

            SubscribeToMessages();
        }

        /// <summary>
        /// When the connection returns and the server is reachable, the root page is rebuilt
        /// through SetupStartPage, even if the user was elsewhere. No version or registration check
        /// is done here. When the connection drops, the no-internet page is shown, unless the app
        /// is in the background.
        /// </summary>
        async void Current_ConnectivityChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e)
        {
            if (e.IsConnected)
            {
                try
                {
                    if (await IsTalsaliaReachable())
                    {
                        await SetupStartPage();
                    }
                    else
                    {
                        // Server unreachable. Maybe on maintenance mode. Go to the server unavailable page.
                        GoToServerUnavailablePage(TalsaliaNetworkErrors.SERVER_UNAVAILABLE);
                    }
                }
                catch (HttpRequestException ex)
                {
                    Crashes.TrackError(ex);
                    GoToServerUnavailablePage(TalsaliaNetworkErrors.NO_INTERNET_CONNECTION);
                }
                catch (TaskCanceledException ex)
                {
                    Crashes.TrackError(ex);
                    GoToServerUnavailablePage(TalsaliaNetworkErrors.NO_INTERNET_CONNECTION);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);

                    if (ex.GetType().FullName.StartsWith("Java.Net", StringComparison.InvariantCultureIgnoreCase)
                        || ex.GetType().FullName.StartsWith("Java.IO", StringComparison.InvariantCultureIgnoreCase))
                        GoToServerUnavailablePage(TalsaliaNetworkErrors.NO_INTERNET_CONNECTION);
                    else
                    {
                        throw;
                    }
                }
            }
            else
            {
                GoToServerUnavailablePage(TalsaliaNetworkErrors.NO_INTERNET_CONNECTION);
            }
        }

        /// <summary>
        /// A blank ticket returns false without a network call; otherwise the credential service
        /// validates the ticket with the server. Exceptions are not caught here, so callers such as
        /// OnStart see network errors directly.
        /// </summary>
        public static async Task<bool> IsLoggedInAsync()
        {
            var isLoggedIn = false;

            if (!string.IsNullOrWhiteSpace(Settings.SessionTicket))
            {
                var credentialService = SimpleIoc.Default.GetInstance<ICredentialService>();
                // Auth ticket exists. Now validate it.
                isLoggedIn = await credentialService.IsValidTicketAsync(Settings.SessionTicket);
            }
            else
            {
                // Nothing to do. isLoggedIn is set to false by default.
            }

            return isLoggedIn;
        }

        /// <summary>
        /// On iOS, an account signed in through the "apple" provider is checked first. Revoked or
        /// NotFound wipes personal info and returns false without trying auto-login, while
        /// Authorized, Unknown and any other state continue. Success then requires a non-null
        /// result with a non-blank ticket. The ticket, user id and language are stored, and the
        /// language's culture is applied.
        /// </summary>
        public static async Task<bool> AutoLoginAsync()
        {
            var isLoggedIn = false;

            // Before we do anything else, make sure that the apple sign-in credential
            // is still valid (i.e. user hasn't revoked it in the AppleID service).
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (Settings.UserOAuthProvider == "apple"
                    && !string.IsNullOrWhiteSpace(Settings.UserOAuthId))
                {
                    var appleSignInService = SimpleIoc.Default.GetInstance<IAppleSignInService>();
                    var state = await appleSignInService.GetCredentialStateAsync(Settings.UserOAuthId);

                    switch (state)
                    {
                        case AppleSignInCredentialState.Revoked:
                        case AppleSignInCredentialState.NotFound:
                            Settings.CleanPersonalInfo();
                            return false;
                        case AppleSignInCredentialState.Authorized:
                        case AppleSignInCredentialState.Unknown:
                        default:
                            break;
                    }
                }
            }

            var credentialService = SimpleIoc.Default.GetInstance<ICredentialService>();
            var authResult = await credentialService.AutoLoginAsync();
            if (authResult != null && !string.IsNullOrWhiteSpace(authResult.Ticket))
            {
                // Success. Save the credentials and user data.
                Settings.SessionTicket = authResult.Ticket;
                // A non-blank Ticket requires User to be set, since it is dereferenced without a
                // check.
                Settings.UserId = authResult.User.UserId;
                Settings.UserLanguage = authResult.User.Language;
                isLoggedIn = true;

                // Change the application's locale for localization
                var ci = new System.Globalization.CultureInfo(authResult.User.Language);
                var localizationService = SimpleIoc.Default.GetInstance<ILocalize>();
                localizationService.SetCultureInfoLocale(ci);
            }
            else
            {
                // Auto-login failed. Nothing to do. isLoggedIn is already false.
            }

            return isLoggedIn;
        }

        /// <summary>
        /// A successful login re-registers notifications and opens the main page on its first tab.
        /// On failure, the ticket, user id and pending reservation and invitation are cleared, and
        /// the root becomes the signup/login page. Because of this clearing, the
        /// ProcessGuestReservation and ProcessCompanyInvitation calls that follow in OnStart and
        /// OnResume find nothing to do after a failed login.
        /// </summary>
        public static async Task SetupStartPage()
        {
            var isLoggedIn = await IsLoggedInAsync();
            if (!isLoggedIn)
            {
                isLoggedIn = await AutoLoginAsync();
            }
            if (isLoggedIn)
            {
                if (!string.IsNullOrWhiteSpace(Settings.UserId))
                {
                    // Only re-register device if the device had an id to start with.
                    // Otherwise, it simply means that it has failed to register device earlier.
                    // In this case re-registration will be handled by the registration service,
                    // we don't have to foce it.
                    var notificationHubService = SimpleIoc.Default.GetInstance<INotificationHubService>();
                    // The registration task is started but not awaited, so the main page is shown
                    // without waiting for it.
                    var registrationTask = notificationHubService.RegisterAsync(Settings.UserId);
                }
                else
                {
                    // No device token available. Nothing to do.
                }

                GoToMainPage();
            }
            else
            {
                Settings.SessionTicket = null;
                Settings.UserId = null;
                Settings.GuestReservationId = null;
                Settings.CompanyMembershipAcceptanceCode = null;

                ViewModelLocator.ResetViewModel<SignupViewModel>();

                // The page swap is queued onto the UI thread because callers reach this point
                // after awaits.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage = new TalsaliaNavigationPage(new SignupOrLoginPage());
                });
            }
        }

        /// <summary>
        /// Builds the platform's main page. On Android, pageIndex 1 opens bookings, 2 opens
        /// settings, and 0 or any other value opens the map; for example, 5 falls to the default
        /// case and opens SearchOnMapPage. On iOS, pageIndex selects a child page directly. Both
        /// swaps are queued onto the UI thread.
        /// </summary>
        public static void GoToMainPage(int pageIndex = 0)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var page = new TalsaliaMasterDetailPage();
                    Application.Current.MainPage = page;
                    Type startPage = null;
                    switch (pageIndex)
                    {
                        case 1:
                            startPage = typeof(MyBookingsPage);
                            break;
                        case 2:
                            startPage = typeof(SettingsMainPage);
                            break;
                        case 0:
                        default:
                            startPage = typeof(SearchOnMapPage);
                            break;
                    }
                    page.GoToPage(startPage, null);
                });
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var page = new MainPage();
                    Application.Current.MainPage = new TalsaliaNavigationPage(page);
                    // There is no fallback here as on Android: pageIndex must be a valid index
                    // into Children.
                    page.SelectedItem = page.Children[pageIndex];

                    // Only the map tab gets the InitMap message; it does not set
                    // RefreshActivities.
                    if (pageIndex == 0)
                    {
                        // Inform the map pages that it needs to refresh the map contents again.
                        // Otherwise, a few sneak peak pins might be left on the map from last login session.
                        MessagingCenter.Send<InitMapMessage>(new InitMapMessage { LocalizeUser = true, RefreshPinsOrZones = true, ResetZoom = true }, "InitMap");
                    }
                });
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Shows the server-unavailable page, but only while in the foreground. The error code
        /// passed in is replaced with NO_INTERNET_CONNECTION if the device reports no connection at
        /// call time; for example, SERVER_UNAVAILABLE while offline shows the no-internet state.
        /// The code is set on the container's view model before the page is queued.
        /// </summary>
        public static void GoToServerUnavailablePage(TalsaliaNetworkErrors error)
        {
            if (IsInBackground)
            {
                // We are in the background. Setting a new main page will cause this app to
                // resume operation. We must not do that.
                return;
            }

            var vm = SimpleIoc.Default.GetInstance<ServerUnavailableViewModel>();

            if (CrossConnectivity.Current.IsConnected)
            {
                vm.ErrorCode = error;
            }
            else
            {
                vm.ErrorCode = TalsaliaNetworkErrors.NO_INTERNET_CONNECTION;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                var page = new ServerUnavailablePage();
                Application.Current.MainPage = new TalsaliaNavigationPage(page);
            });

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Returns immediately; the confirmation dialog runs in the queued action. The app closes
        /// only when the user confirms and a close service was resolved.
        /// </summary>
        public static void ConfirmExit()
        {
            var dialogService = SimpleIoc.Default.GetInstance<IDialogService>();
            var closeService = SimpleIoc.Default.GetInstance<ICloseApplication>();

            Device.BeginInvokeOnMainThread(async () =>
            {
                var confirmed = await dialogService.ShowMessage(Resource.TalsaliaResources.ConfirmExitApplicationText, Resource.TalsaliaResources.ConfirmationText, "OK", Resource.TalsaliaResources.CancelButtonText.ToUpperInvariant(), (c) => { });
                if (confirmed)
                {
                    if (closeService != null)
                    {
                        closeService.CloseApplication();
                    }
                }
            });
        }

        /// <summary>
        /// Returns true only when an update path started: either the mandatory-update dialog, or an
        /// optional prompt the user confirmed while checkOptionalUpdates is set. A null version
        /// info, a blank running version or any exception returns false, so startup carries on. For
        /// example, running 1.2.0 with minimum 1.3 is mandatory. Running 1.3.1 with minimum 1.3 and
        /// store 1.4 is optional: offered on start, skipped on resume.
        /// </summary>
        private async Task<bool> VersionCheck(bool checkOptionalUpdates = true)
        {
            try
            {
                var versionCheckService = SimpleIoc.Default.GetInstance<IVersionCheck>();
                var dialogService = SimpleIoc.Default.GetInstance<IDialogService>();

                var versionInfo = await versionCheckService.CheckVersionAsync();

                var currentVersion = CrossVersion.Current.Version;
                if (versionInfo != null && !string.IsNullOrWhiteSpace(currentVersion))
                {
                    // System.Version needs two to four numeric parts. A string it cannot parse
                    // throws, and the catch below turns that into false.
                    var runningVersion = new System.Version(currentVersion);
                    var minVersion = new System.Version(versionInfo.MinVersion);
                    var storeVersion = new System.Version(versionInfo.CurrentVersion);

                    if (runningVersion < minVersion)
                    {
                        await dialogService.ShowError(Resource.TalsaliaResources.MustUpdateConfirmationText, Resource.TalsaliaResources.SoftwareUpgrade, "OK", () =>
                        {
                            Device.OpenUri(new Uri(versionInfo.StoreUrl));
                        });

                        // Returning true makes the caller skip start page setup, so the current
                        // page stays under the dialog whose callback opens the store URL.
                        return true;
                    }
                    else if ((runningVersion < storeVersion) && checkOptionalUpdates)
                    {
                        var confirmed = await dialogService.ShowMessage(Resource.TalsaliaResources.OptionalUpdateConfirmationText, Resource.TalsaliaResources.SoftwareUpgrade, "OK", Resource.TalsaliaResources.CancelButtonText.ToUpperInvariant(), (c) => { });
                        if (confirmed)
                        {
                            Device.OpenUri(new Uri(versionInfo.StoreUrl));
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return false;
        }
    }
}
