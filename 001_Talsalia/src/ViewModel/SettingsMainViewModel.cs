/*
 * Drives the main settings menu. Each time the page is activated, it loads the personal profile,
 * which also decides the login state and the text of the login/logout button. Menu taps arrive as
 * category strings. Most categories load their data first and navigate only if the load succeeded.
 * To navigate, the code resets the target view model in the locator, gets a fresh instance, passes
 * it the data and pushes the page. IsBusy guards navigation, and sign-out is sent as a
 * LogoutMessage through MessagingCenter for other parts of the app to handle.
 */
using System;
using System.Windows.Input;

using GalaSoft.MvvmLight;

using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;

using Xamarin.Forms;
using Talsalia.Resource;
using Talsalia.Service.Interface;
using INavigationService = Talsalia.Service.Interface.INavigationService;
using GalaSoft.MvvmLight.Command;
using Microsoft.AppCenter.Crashes;
using Talsalia.Service.Dto;
using System.Threading.Tasks;
using Talsalia.Model;
using System.Collections.Generic;
using Talsalia.Helpers;
using Microsoft.AppCenter.Analytics;
using Talsalia.Messages;

namespace Talsalia.ViewModel
{
    public class SettingsMainViewModel : ViewModelBase, INavigable
    {
        /// <summary>
        /// Category keys passed as the GoToDetailsCommand parameter; they are compared by string
        /// value in GoToDetailsAction.
        /// </summary>
        public static string PERSONAL_ACCOUNT = "PERSONAL_ACCOUNT";
        public static string PAYMENTS = "PAYMENTS";
        public static string CAR = "CAR";
        public static string ABOUT = "ABOUT";
        public static string LEGAL = "LEGAL";
        public static string COUPONS = "COUPONS";

        private readonly INavigationService _navigationService;        
        private readonly IProfileService _profileService;
        private readonly IDialogService _dialogService;

        private bool _isBusy;        
        private bool _isLoggedIn;
        private string _logoutLoginButtonText;
        private ProfilePersonalModel _profileData;

        public ICommand GoToDetailsCommand { get; private set; }
        public ICommand SignOutCommand { get; private set; }
        public ICommand MessageUsOnFacebookCommand { get; private set; }

        public SettingsMainViewModel(
            INavigationService navigationService,
            IProfileService profileService,
            IDialogService dialogService)
        {
            _navigationService = navigationService;
            _profileService = profileService;
            _dialogService = dialogService;

            // The can-execute check ignores the category and depends only on IsBusy, so every menu
            // entry is disabled together.
            GoToDetailsCommand = new RelayCommand<string>(
                GoToDetailsAction,
                (category) =>
                {
                    return !IsBusy;
                }
            );

            SignOutCommand = new RelayCommand(
               SignOutAction,
               () =>
               {
                   return !IsBusy;
               }
            );

            // No can-execute check: opening Messenger stays available even while the view model is
            // busy.
            MessageUsOnFacebookCommand = new RelayCommand(
              MessageUsOnFacebookAction
           );
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    GoToDetailsCommand.RaiseCanExecuteChangedOnCommand();
                    SignOutCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public ProfilePersonalModel ProfileData
        {
            get { return _profileData; }
            set
            {
                if (Set(() => ProfileData, ref _profileData, value))
                {
                    // The unpaid-debts text is derived from ProfileData, so it is re-announced
                    // whenever a different profile is assigned.
                    RaisePropertyChanged(nameof(UnpaidDebtsText));
                }
            }
        }

        public bool IsLoggedIn
        {
            get { return _isLoggedIn; }
            set { Set(() => IsLoggedIn, ref _isLoggedIn, value); }
        }

        public string LogoutLoginButtonText
        {
            get { return _logoutLoginButtonText; }
            set { Set(() => LogoutLoginButtonText, ref _logoutLoginButtonText, value); }
        }

        public string UnpaidDebtsText
        {
            get
            {
                string displayText = null;

                // Returns null when there is no profile or no debt. Otherwise, for example,
                // UnpaidDebts 12500 is formatted with N0 as a whole number with culture-specific
                // group separators, such as "12,500 Ft" under an English culture.
                if (ProfileData != null && ProfileData.HasUnpaidDebts)
                {
                    displayText = $"{TalsaliaResources.ProfileDebtAmountText} {ProfileData.UnpaidDebts:N0} Ft";
                }

                return displayText;
            }
        }

        private async void GoToDetailsAction(string category)
        {
            var eventData = new Dictionary<string, string>
            {
                { "Category", category }
            };
            // The event is tracked before the busy check, so ignored taps are still counted.
            Analytics.TrackEvent(AppCenterMessages.SettingsMainDetail, eventData);

            if (IsBusy)
                return;

            try
            {                
                IsBusy = true;

                // A category that matches none of the constants falls through every branch and
                // only toggles IsBusy.
                if (category == PERSONAL_ACCOUNT)
                {
                    ViewModelLocator.ResetViewModel<SettingsPersonalViewModel>();
                    SettingsPersonalViewModel vm = SimpleIoc.Default.GetInstance<SettingsPersonalViewModel>();                    
                    vm.ProfileData = ProfileData;

                    // For Hungarian the last name gets the lower position value and the first name
                    // the higher one; for other languages the order is reversed.
                    if (Settings.UserLanguage == "hu")
                    {
                        vm.FirstNamePosition = 2;
                        vm.LastNamePosition = 0;
                    }
                    else
                    {
                        vm.FirstNamePosition = 0;
                        vm.LastNamePosition = 2;
                    }

                    await _navigationService.PushAsync("SettingsPersonalPage");
                }
                else if (category == PAYMENTS)
                {
                    // A null result (no session, null response or an exception) leaves the user on
                    // the menu without a message.
                    ProfilePaymentModel paymentData = await LoadProfilePaymentDataAsync();

                    if (paymentData != null)
                    {
                        ViewModelLocator.ResetViewModel<SettingsPaymentsViewModel>();
                        var vm = SimpleIoc.Default.GetInstance<SettingsPaymentsViewModel>();
                        vm.PaymentData = paymentData;

                        await _navigationService.PushAsync("SettingsPaymentPage");
                    }
                }
                else if (category == CAR)
                {
                    ProfileCarsModel carData = await LoadProfileCarDataAsync();
                    
                    if (carData != null)
                    {
                        ViewModelLocator.ResetViewModel<SettingsCarViewModel>();
                        var vm = SimpleIoc.Default.GetInstance<SettingsCarViewModel>();
                        vm.CarData = carData;

                        await _navigationService.PushAsync("SettingsCarPage");
                    }                    
                }
                else if (category == ABOUT)
                {
                    await _navigationService.PushAsync("SettingsAboutPage");
                }
                else if (category == LEGAL)
                {
                    await _navigationService.PushAsync("SettingsLegalPage");
                }
                else if (category == COUPONS)
                {
                    // The coupon view model reads CouponData without a null check, so navigation
                    // happens only after coupons were loaded.
                    ProfileCouponsModel couponData = await LoadProfileCouponsDataAsync();

                    if (couponData != null)
                    {
                        ViewModelLocator.ResetViewModel<SettingsCouponViewModel>();
                        var vm = SimpleIoc.Default.GetInstance<SettingsCouponViewModel>();
                        vm.CouponData = couponData;

                        await _navigationService.PushAsync("SettingsCouponsPage");
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void MessageUsOnFacebookAction()
        {
            var eventData = new Dictionary<string, string>
            {
                { "Url", Settings.MessengerUrl }
            };

            Analytics.TrackEvent("SettingsAbout.Url", eventData);

            try
            {
                // A malformed MessengerUrl makes the Uri constructor throw, and the exception is
                // caught and logged below.
                Device.OpenUri(new Uri(Settings.MessengerUrl));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }


        /// <summary>
        /// Sign-out never sets IsBusy itself; it only respects a busy state set by other actions.
        /// </summary>
        private async void SignOutAction()
        {
            Analytics.TrackEvent("SettingsMain.Logout");

            if (IsBusy)
                return;

            // Without a session ticket there is nothing to confirm, so the logout message is sent
            // at once; with a session the user must confirm first.
            if (string.IsNullOrEmpty(Settings.SessionTicket))
            {
                MessagingCenter.Send(new LogoutMessage(), "Logout");
            }
            else
            {
                // The two upper-cased button texts are the confirm and cancel buttons, and the
                // result is true only when the confirm button was chosen.
                bool confirmed = await _dialogService.ShowMessage(TalsaliaResources.SignOutConfirmationText, TalsaliaResources.ConfirmationText,
                    TalsaliaResources.LogoutMenuItemText.ToUpperInvariant(), TalsaliaResources.CancelButtonText.ToUpperInvariant(), null);

                if (confirmed)
                {
                    MessagingCenter.Send(new LogoutMessage(), "Logout");
                }
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();        
        }

        /// <summary>
        /// Runs each time the page becomes active, so profile data and login state are reloaded on
        /// every visit.
        /// </summary>
        public async void Activate()
        {
            LogoutLoginButtonText = TalsaliaResources.LogoutMenuItemText;
            ProfileData = await LoadProfilePersonalDataAsync();            

            // IsLoggedIn is as left by the load above. If a session ticket exists but the profile
            // is null or the call threw, IsLoggedIn keeps its previous value.
            if (IsLoggedIn)
            {
                LogoutLoginButtonText = TalsaliaResources.LogoutMenuItemText;
            }
            else
            {
                LogoutLoginButtonText = TalsaliaResources.LoginMenuItemText;
            }

            // On Android the page-selected message is sent here so that listeners can mark this
            // page as the current one.
            if (Device.RuntimePlatform == Device.Android)
            {
                MessagingCenter.Send(new PageSelectedMessage { SelectedPageName = "SettingsMainPage" }, "PageSelected");
            }
        }

        public void Deactivate()
        {

        }

        /// <summary>
        /// This is the only loader that sets IsBusy itself, because Activate does not hold the
        /// flag. The other loaders run inside GoToDetailsAction, which already holds it, and
        /// clearing it there would release the guard too early.
        /// </summary>
        private async Task<ProfilePersonalModel> LoadProfilePersonalDataAsync()
        {
            ProfilePersonalModel model = null;

            try
            {
                IsBusy = true;

                if (!string.IsNullOrWhiteSpace(Settings.SessionTicket))
                {
                    ProfilePersonalDto profile = await _profileService.GetProfilePersonalAsync(Settings.SessionTicket);
                    
                    if (profile != null)
                    {
                        model = new ProfilePersonalModel(profile);
                        IsLoggedIn = true;
                    }
                }
                else
                {
                    // A missing or whitespace session ticket means logged out; no request is made
                    // and null is returned.
                    IsLoggedIn = false;
                }
            }
            catch (Exception ex)
            {                
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }

            return model;
        }

        /// <summary>
        /// Returns null when there is no session, when the service returns null, or when the call
        /// throws; the exception is only logged.
        /// </summary>
        private async Task<ProfilePaymentModel> LoadProfilePaymentDataAsync()
        {
            ProfilePaymentModel model = null;

            try
            {
                if (!string.IsNullOrWhiteSpace(Settings.SessionTicket))
                {
                    ProfilePaymentDto payment = await _profileService.GetProfilePaymentAsync(Settings.SessionTicket);
                    
                    if (payment != null)
                    {
                        model = new ProfilePaymentModel(payment);
                    }
                }
                else
                {
                    // A missing session here also marks the user as logged out, so the menu's
                    // login state is corrected on a later tap, not only on activation.
                    IsLoggedIn = false;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return model;
        }

        /// <summary>
        /// Follows the same null-on-failure contract as the payment loader, so the caller can
        /// decide whether to navigate with a single null check.
        /// </summary>
        private async Task<ProfileCarsModel> LoadProfileCarDataAsync()
        {
            ProfileCarsModel model = null;

            try
            {
                if (!string.IsNullOrWhiteSpace(Settings.SessionTicket))
                {
                    ProfileCarsDto cars = await _profileService.GetProfileCarsAsync(Settings.SessionTicket);
                    
                    if (cars != null)
                    {
                        model = new ProfileCarsModel(cars);
                    }
                }
                else
                {
                    IsLoggedIn = false;
                }
            }
            catch (Exception ex)
            {               
                Crashes.TrackError(ex);
            }

            return model;
        }

        /// <summary>
        /// The model built here becomes SettingsCouponViewModel.CouponData. That view model later
        /// refreshes its MyCoupons list in place instead of calling this loader again.
        /// </summary>
        private async Task<ProfileCouponsModel> LoadProfileCouponsDataAsync()
        {
            ProfileCouponsModel model = null;

            try
            {
                if (!string.IsNullOrWhiteSpace(Settings.SessionTicket))
                {
                    ProfileCouponsDto coupons = await _profileService.GetProfileCouponsAsync(Settings.SessionTicket);

                    if (coupons != null)
                    {
                        model = new ProfileCouponsModel(coupons);
                    }
                }
                else
                {
                    IsLoggedIn = false;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return model;
        }
    }
}
