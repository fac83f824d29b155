/*
 * Sets the resource culture and picks the app's root page, then swaps that page in response to
 * MvvmLight messages for maintenance, login, logout, permission changes and parking navigation.
 * Page choice depends on the stored settings and on the local user's citizen permission: a
 * logged-in user without an accepted permission lands on UserProfilePage, otherwise on MainPage at
 * the last stored view. SetMainPage is shared by the constructor and the login handler, and page
 * changes are posted to the main thread. Most handlers are one-shot, because they unregister their
 * own message type for this App after firing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talsalia.View;
using Talsalia.Interface;
using Talsalia.ViewModel;
using System.Threading.Tasks;
using System;
using Talsalia.Database;
using Talsalia.Helper;
using Plugin.Connectivity;
using Talsalia.Rest;
using Talsalia.Messages;
using Talsalia.Resource;
using Plugin.Settings;
using Talsalia.ExternalService;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Plugin.Settings.Abstractions;
using GalaSoft.MvvmLight.Messaging;

namespace Talsalia
{
    public partial class App : Application
    {
        #region Constructor
        /// <summary>
        /// The culture is set before SetMainPage builds any page, so the first page already reads
        /// strings in the chosen language.
        /// </summary>
        public App()
        {
            InitializeComponent();

            // Falls back to en-US when the settings object, its inner settings or the stored
            // language code is missing.
            if (AppSettings == null || AppSettings.Settings == null || AppSettings.Settings.LanguageCode == null)
            {
                TalsaliaResources.Culture = new System.Globalization.CultureInfo("en-US");
            }
            else
            {
                TalsaliaResources.Culture = new System.Globalization.CultureInfo(AppSettings.Settings.LanguageCode);
            }

            SetMainPage();

            // This handler is never unregistered here, so each maintenance message replaces
            // whatever page is showing.
            Messenger.Default.Register<ServerIsUnderMaintenanceMessage>(this, message =>
            {
                MainPage = new UnderMaintenancePage();
            });

            Device.BeginInvokeOnMainThread(() =>
            {
            // By operator precedence this reads (no permission or permission with no
            // AcceptTimestamp) and profile page showing and non-blank user id.
            if ((ApiClient.GetLocalUser().CitizenPermission == null || ApiClient.GetLocalUser().CitizenPermission != null &&
                ApiClient.GetLocalUser().CitizenPermission.AcceptTimestamp == null) &&
                MainPage is UserProfilePage && !string.IsNullOrWhiteSpace(ApiClient.GetLocalUser().Id))
            {
                // Fires only when a revocation timestamp exists and is over a day old; e.g. one
                // from 30 hours ago passes, one from 2 hours ago does not. Resetting it to now
                // keeps the prompt from reappearing for another day.
                if (AppSettings.Settings.CitizenPermissionRevokedTimestamp != null &&
                    AppSettings.Settings.CitizenPermissionRevokedTimestamp < DateTime.UtcNow.AddDays(-1))
                {
                    // One-shot: on a permission change the handler removes itself and re-runs
                    // SetMainPage to choose the normal page.
                    Messenger.Default.Register<CitizenPermissionChangedMessage>(this, message =>
                    {
                        Messenger.Default.Unregister<CitizenPermissionChangedMessage>(this);
                        SetMainPage();
                    });
                    AppSettings.Settings.CitizenPermissionRevokedTimestamp = DateTime.UtcNow;
                    MainPage = new AcceptLatestTOSAndPrivacyPolicyPage();
                }
            }
            });
        }

        #endregion

        #region Lifecycle Methods
        protected override async void OnStart()
        {
            // The navigation handlers are only registered for a user with a non-blank id while the
            // profile page is the root.
            if (MainPage is UserProfilePage && !string.IsNullOrWhiteSpace(ApiClient.GetLocalUser().Id))
            {
                // Each handler opens its page on the main thread and unregisters its own message
                // type, so it fires at most once.
                Messenger.Default.Register<HasEditedPaymentMethodMessage>(this, message =>
                {
                    Device.BeginInvokeOnMainThread(() => OpenParkingTimePage());
                    Messenger.Default.Unregister<HasEditedPaymentMethodMessage>(this);
                });
                Messenger.Default.Register<OpenParkingTimePageMessage>(this, message =>
                {
                    Messenger.Default.Unregister<OpenParkingTimePageMessage>(this);
                    Device.BeginInvokeOnMainThread(() => OpenParkingTimePage());
                });
                Messenger.Default.Register<OpenLicencePlateSelectionPageMessage>(this, message =>
                {
                    Messenger.Default.Unregister<OpenLicencePlateSelectionPageMessage>(this);
                    Device.BeginInvokeOnMainThread(() => OpenLicencePlateSelectionPage());
                });
            }
            await Task.Delay(1500);

            // If the previous session crashed and no username and password are stored, the pending
            // crash report is discarded instead of sent.
            if (Crashes.HasCrashedInLastSessionAsync().Result &&
                string.IsNullOrEmpty(AppSettings.UserName) && string.IsNullOrEmpty(AppSettings.Password))
            {
                Crashes.NotifyUserConfirmation(UserConfirmation.DontSend);
            }
        }

        /// <summary>
        /// Unregistering the payment handler here means either route to this page leaves both
        /// parking handlers removed.
        /// </summary>
        private void OpenParkingTimePage()
        {
            MainPage = new SelectParkingTImePage();
            Messenger.Default.Unregister<HasEditedPaymentMethodMessage>(this);
        }

        private void OpenLicencePlateSelectionPage()
        {
            MainPage = new MainPage(ControlToBeDisplayed.LicensePlate);
            Messenger.Default.Unregister<OpenLicencePlateSelectionPageMessage>(this);
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        #endregion

        #region Methods

        public void NavigateToLoginPage()
        {
            // Read before the root page is replaced: it is true when MainPage is showing and the
            // settings report not logged in, and it triggers the unverified-email alert.
            var isLoggedIn = MainPage is MainPage && !AppSettings.IsLoggedIn;
            Device.BeginInvokeOnMainThread(() =>
            {
                // A logout message received on the router re-runs this method, then removes the
                // handler.
                Messenger.Default.Register<UserLoggedOutMessage>(this, message =>
                {
                    NavigateToLoginPage();
                    Messenger.Default.Unregister<UserLoggedOutMessage>(this);
                });
                MainPage = new ViewRouter();
            });

            if (isLoggedIn)
            {
                Device.InvokeOnMainThreadAsync(async () =>
                {
                    // Casts MainPage to ViewRouter, so it depends on the page swap posted just
                    // above.
                    await (MainPage as ViewRouter).DisplayAlert(TalsaliaResources.HelpTitle, TalsaliaResources.UserEmailNotVerifiedErrorMessage, TalsaliaResources.OkText);
                });
            }
        }

        private void SetMainPage()
        {
            // Logged-out users get the router plus a one-shot login handler that re-runs this
            // method to pick the real page.
            if (AppSettings == null || AppSettings.Settings == null || !AppSettings.IsLoggedIn)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Messenger.Default.Register<UserLoggedInMessage>(this, message =>
                    {
                        SetMainPage();
                        Messenger.Default.Unregister<UserLoggedInMessage>(this);
                    });
                    MainPage = new ViewRouter();
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A missing or unaccepted citizen permission sends the user to the profile
                    // page first.
                    if (ApiClient.GetLocalUser().CitizenPermission == null ||
                        ApiClient.GetLocalUser().CitizenPermission != null &&
                        ApiClient.GetLocalUser().CitizenPermission.AcceptTimestamp == null)
                    {
                        MainPage = new UserProfilePage();
                        Messenger.Default.Unregister<UserLoggedInMessage>(this);
                    }
                    else
                    {
                        // LastView is an int matched against the enum values; e.g.
                        // (int)ControlToBeDisplayed.Map opens the map view, and any unmatched
                        // value falls back to the license plate view.
                        MainPage = (this as App).AppSettings.LastView switch
                        {
                            (int)ControlToBeDisplayed.LicensePlate => new MainPage(ControlToBeDisplayed.LicensePlate),
                            (int)ControlToBeDisplayed.Map => new MainPage(ControlToBeDisplayed.Map),
                            (int)ControlToBeDisplayed.ParkingZone => new MainPage(ControlToBeDisplayed.ParkingZone),
                            (int)ControlToBeDisplayed.ParkingPayTime => new MainPage(ControlToBeDisplayed.ParkingPayTime),
                            _ => new MainPage(ControlToBeDisplayed.LicensePlate),
                        };
                        Messenger.Default.Unregister<UserLoggedInMessage>(this);
                    }
                });
            }
        }
        #endregion
    }
}
