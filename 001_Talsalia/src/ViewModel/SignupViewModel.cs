/*
 * Drives a three-step sign-up: the start page takes an e-mail and password or a Facebook or Apple
 * identity, the details page takes names, an optional vehicle, a phone number and an optional
 * coupon, and the permissions page takes the consent switches. Each bound field re-validates in
 * its setter, and the Validate methods both set the field's message and return validity, so the
 * page-advance actions call them to show every error at once. IsBusy gates every command. On
 * completion a registration DTO goes to the profile service. A response with a ticket stores the
 * new session in Settings and hands off to App; otherwise server error codes are mapped onto
 * fields and the user goes back to the details page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json.Linq;
using Talsalia.Helpers;
using Talsalia.Messages;
using Talsalia.Model;
using Talsalia.Resource;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Forms;
using INavigationService = Talsalia.Service.Interface.INavigationService;
using ServerErrorMessages = Talsalia.Helpers.ServerErrorMessages;

namespace Talsalia.ViewModel
{
    /// <summary>
    /// Backs the three sign-up pages. SignupStartPage takes an e-mail and password or a Facebook
    /// or Apple account, SignupDetailsPage the names, vehicle, phone and coupon, and
    /// SignupPermissionsPage the terms and messaging choices. Completing registers the user, signs
    /// in as a login does and lets App finish the registration (phone, bank card).
    /// </summary>
    public class SignupViewModel : ViewModelBase
    {
        /// <summary>
        /// Provider names kept in _oauthProvider and sent as OAuthProvider in the registration
        /// request. After a successful OAuth sign-up they are also saved to
        /// Settings.UserOAuthProvider.
        /// </summary>
        const string FACEBOOK_PROVIDER = "facebook";
        const string APPLE_PROVIDER = "apple";

        /// <summary>
        /// These are injected once in the constructor. The localization and notification services
        /// and the sub-page view models are fetched from SimpleIoc only when they are needed.
        /// </summary>
        readonly INavigationService _navigationService;
        readonly IProfileService _profileService;
        readonly IAppleSignInService _appleSignInService;
        readonly IDialogService _dialogService;

        /// <summary>
        /// Written only through the IsBusy property, so that every command's CanExecute is
        /// re-raised on each change.
        /// </summary>
        bool _isBusy;
        string _errorMessage;

        string _email;
        string _emailValidationMessage;
        bool _isEmailEditable = true;
        string _password;
        string _passwordValidationMessage;

        string _firstName;
        string _firstNameValidationMessage;
        string _lastName;
        string _lastNameValidationMessage;
        /// <summary>
        /// Column indexes, 0 or 1, read by the details page layout. They are set once, in the
        /// constructor, from the user's language.
        /// </summary>
        int _firstNamePosition;
        int _lastNamePosition;

        /// <summary>
        /// Off by default, so the plate is not validated and the vehicle fields are sent as null or
        /// false unless the user turns it on.
        /// </summary>
        bool _withVehicle;
        string _licensePlateCountry = "H";
        string _licensePlate;
        string _licensePlateValidationMessage;
        /// <summary>
        /// On by default, but it is sent as true only while WithVehicle is also on.
        /// </summary>
        bool _isInstantParkingEnabled = true;
        string _instantParkingValidationMessage;

        // The entry shows the country prefix so the number is typed after it.
        string _phoneNumber = "+36";
        string _phoneNumberValidationMessage;

        /// <summary>
        /// The coupon code is required, validated and sent only while this flag is on.
        /// </summary>
        bool _hasRegistrationCoupon;
        string _couponCode;
        string _couponCodeValidationMessage;

        bool _allSwitchesEnabled;
        /// <summary>
        /// Re-entrancy guard shared by AllSwitchesEnabled and UpdateAllSwitchesEnabled, so a change
        /// on one side does not cascade back into the other.
        /// </summary>
        bool _isSettingAllSwitches;
        bool _isTosAccepted;
        string _tosValidationMessage;
        bool _isPrivacyPolicyAccepted;
        string _privacyPolicyValidationMessage;
        bool _isTalsaliaInformationMessagingEnabled;
        bool _isMarketingMessagingEnabled;

        // Set by a Facebook or Apple sign-up; all null for an e-mail sign-up.
        string _oauthProvider;
        string _oauthUserId;
        string _accessToken;

        /// <summary>
        /// Every command's CanExecute is !IsBusy. The actions also return early while busy, so a
        /// second tap during running work does nothing even before the view disables the control.
        /// </summary>
        public ICommand SignupWithFacebookCommand { get; private set; }
        public ICommand SignupWithAppleCommand { get; private set; }
        public ICommand GoToDetailsCommand { get; private set; }
        public ICommand CarDetailsCommand { get; private set; }
        public ICommand DisplayHelpCommand { get; private set; }
        public ICommand GoToPermissionsCommand { get; private set; }
        public ICommand DisplayTocCommand { get; private set; }
        public ICommand DisplayPrivacyPolicyCommand { get; private set; }
        public ICommand CompleteSignupCommand { get; private set; }

        public SignupViewModel(
            INavigationService navigationService,
            IProfileService profileService,
            IAppleSignInService appleSignInService,
            IDialogService dialogService)
        {
            _navigationService = navigationService;
            _profileService = profileService;
            _appleSignInService = appleSignInService;
            _dialogService = dialogService;

            // Hungarian puts the family name first, so the two name fields swap columns.
            if (Settings.UserLanguage == "hu")
            {
                // With "hu" the last name takes column 0 and the first name column 1. Any other
                // language, including a null setting, keeps the default order.
                FirstNamePosition = 1;
                LastNamePosition = 0;
            }
            else
            {
                FirstNamePosition = 0;
                LastNamePosition = 1;
            }

            SignupWithFacebookCommand = new RelayCommand(SignupWithFacebookAction, () => !IsBusy);
            SignupWithAppleCommand = new RelayCommand(SignupWithAppleAction, () => !IsBusy);
            GoToDetailsCommand = new RelayCommand(GoToDetailsAction, () => !IsBusy);
            CarDetailsCommand = new RelayCommand(CarDetailsAction, () => !IsBusy);
            // The help section arrives as the command parameter; the CanExecute lambda ignores it.
            DisplayHelpCommand = new RelayCommand<string>(DisplayHelpAction, section => !IsBusy);
            GoToPermissionsCommand = new RelayCommand(GoToPermissionsAction, () => !IsBusy);
            DisplayTocCommand = new RelayCommand(DisplayTocAction, () => !IsBusy);
            DisplayPrivacyPolicyCommand = new RelayCommand(DisplayPrivacyPolicyAction, () => !IsBusy);
            CompleteSignupCommand = new RelayCommand(CompleteSignupAction, () => !IsBusy);
        }

        #region Properties

        /// <summary>
        /// Set returns true only on a real change, so writing the same value raises nothing. On a
        /// change, all nine commands are refreshed so that bound buttons disable or enable
        /// together.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    SignupWithFacebookCommand.RaiseCanExecuteChangedOnCommand();
                    SignupWithAppleCommand.RaiseCanExecuteChangedOnCommand();
                    GoToDetailsCommand.RaiseCanExecuteChangedOnCommand();
                    CarDetailsCommand.RaiseCanExecuteChangedOnCommand();
                    DisplayHelpCommand.RaiseCanExecuteChangedOnCommand();
                    GoToPermissionsCommand.RaiseCanExecuteChangedOnCommand();
                    DisplayTocCommand.RaiseCanExecuteChangedOnCommand();
                    DisplayPrivacyPolicyCommand.RaiseCanExecuteChangedOnCommand();
                    CompleteSignupCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        /// <summary>
        /// Text for the details page's error frame. It is cleared when a Facebook sign-up or the
        /// details Next starts, and it is filled from server errors or unexpected failures.
        /// </summary>
        public string ErrorMessage
        {
            get => _errorMessage;
            set => Set(() => ErrorMessage, ref _errorMessage, value);
        }

        /// <summary>
        /// Apple sign-up exists on iOS only, as Apple log-in does.
        /// </summary>
        public bool IsAppleSignInEnabled => Device.RuntimePlatform == Device.iOS;

        /// <summary>
        /// Each change checks the format at once. Whether the address is still free is asked of the
        /// server only when the start or details page is left.
        /// </summary>
        public string Email
        {
            get => _email;
            set
            {
                if (Set(() => Email, ref _email, value))
                {
                    ValidateEmail();
                }
            }
        }

        public string EmailValidationMessage
        {
            get => _emailValidationMessage;
            set => Set(() => EmailValidationMessage, ref _emailValidationMessage, value);
        }

        /// <summary>
        /// False when the address came from the Facebook account, which registers with it.
        /// </summary>
        public bool IsEmailEditable
        {
            get => _isEmailEditable;
            set => Set(() => IsEmailEditable, ref _isEmailEditable, value);
        }

        /// <summary>
        /// An OAuth sign-up sets this to null. The provider is stored first, so the
        /// ValidatePassword call made by the setter passes.
        /// </summary>
        public string Password
        {
            get => _password;
            set
            {
                if (Set(() => Password, ref _password, value))
                {
                    ValidatePassword();
                }
            }
        }

        public string PasswordValidationMessage
        {
            get => _passwordValidationMessage;
            set => Set(() => PasswordValidationMessage, ref _passwordValidationMessage, value);
        }

        /// <summary>
        /// Validated on each change, so clearing the field shows the required message at once.
        /// </summary>
        public string FirstName
        {
            get => _firstName;
            set
            {
                if (Set(() => FirstName, ref _firstName, value))
                {
                    ValidateFirstName();
                }
            }
        }

        public string FirstNameValidationMessage
        {
            get => _firstNameValidationMessage;
            set => Set(() => FirstNameValidationMessage, ref _firstNameValidationMessage, value);
        }

        public string LastName
        {
            get => _lastName;
            set
            {
                if (Set(() => LastName, ref _lastName, value))
                {
                    ValidateLastName();
                }
            }
        }

        public string LastNameValidationMessage
        {
            get => _lastNameValidationMessage;
            set => Set(() => LastNameValidationMessage, ref _lastNameValidationMessage, value);
        }

        public int FirstNamePosition
        {
            get => _firstNamePosition;
            set => Set(() => FirstNamePosition, ref _firstNamePosition, value);
        }

        public int LastNamePosition
        {
            get => _lastNamePosition;
            set => Set(() => LastNamePosition, ref _lastNamePosition, value);
        }

        /// <summary>
        /// Turning it on does not validate the plate at once. The plate is checked as it is typed
        /// or when the details page is left.
        /// </summary>
        public bool WithVehicle
        {
            get => _withVehicle;
            set
            {
                if (Set(() => WithVehicle, ref _withVehicle, value) && !value)
                {
                    // The hidden vehicle fields no longer count, so their messages go.
                    LicensePlateValidationMessage = string.Empty;
                    InstantParkingValidationMessage = string.Empty;
                }
            }
        }

        /// <summary>
        /// The plate's country code, "H" until the country picker returns another.
        /// </summary>
        public string LicensePlateCountry
        {
            get => _licensePlateCountry;
            set => Set(() => LicensePlateCountry, ref _licensePlateCountry, value);
        }

        /// <summary>
        /// Validation uses the current LicensePlateCountry. A plate typed before the country
        /// changes is rechecked only on its next edit or in ValidateDetails.
        /// </summary>
        public string LicensePlate
        {
            get => _licensePlate;
            set
            {
                if (Set(() => LicensePlate, ref _licensePlate, value))
                {
                    ValidateLicensePlate();
                }
            }
        }

        public string LicensePlateValidationMessage
        {
            get => _licensePlateValidationMessage;
            set => Set(() => LicensePlateValidationMessage, ref _licensePlateValidationMessage, value);
        }

        public bool IsInstantParkingEnabled
        {
            get => _isInstantParkingEnabled;
            set => Set(() => IsInstantParkingEnabled, ref _isInstantParkingEnabled, value);
        }

        public string InstantParkingValidationMessage
        {
            get => _instantParkingValidationMessage;
            set => Set(() => InstantParkingValidationMessage, ref _instantParkingValidationMessage, value);
        }

        /// <summary>
        /// The prefilled prefix is not blank, so a value holding only the prefix reaches
        /// ValidatorHelper.IsValidPhoneNumber instead of the required check.
        /// </summary>
        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                if (Set(() => PhoneNumber, ref _phoneNumber, value))
                {
                    ValidatePhoneNumber();
                }
            }
        }

        public string PhoneNumberValidationMessage
        {
            get => _phoneNumberValidationMessage;
            set => Set(() => PhoneNumberValidationMessage, ref _phoneNumberValidationMessage, value);
        }

        /// <summary>
        /// Turning it on does not validate the code. Turning it off clears the message, since
        /// ValidateCouponCode then passes whatever the code holds.
        /// </summary>
        public bool HasRegistrationCoupon
        {
            get => _hasRegistrationCoupon;
            set
            {
                if (Set(() => HasRegistrationCoupon, ref _hasRegistrationCoupon, value) && !value)
                {
                    CouponCodeValidationMessage = string.Empty;
                }
            }
        }

        public string CouponCode
        {
            get => _couponCode;
            set
            {
                if (Set(() => CouponCode, ref _couponCode, value))
                {
                    ValidateCouponCode();
                }
            }
        }

        public string CouponCodeValidationMessage
        {
            get => _couponCodeValidationMessage;
            set => Set(() => CouponCodeValidationMessage, ref _couponCodeValidationMessage, value);
        }

        /// <summary>
        /// Turning it on or off sets all four switches below. It shows on only while all four are
        /// on.
        /// </summary>
        public bool AllSwitchesEnabled
        {
            get => _allSwitchesEnabled;
            set
            {
                // Set writes the field first. When the change comes from UpdateAllSwitchesEnabled
                // the guard is already on, so the four switches are left alone. Otherwise the
                // guard stops each switch's own UpdateAllSwitchesEnabled call mid-loop. For
                // example, without it, switching all on from all off would set IsTosAccepted true
                // while the other three are still false, the aggregate would be recomputed as
                // false, and this switch would flip back off.
                if (Set(() => AllSwitchesEnabled, ref _allSwitchesEnabled, value) && !_isSettingAllSwitches)
                {
                    _isSettingAllSwitches = true;
                    IsTosAccepted = value;
                    IsPrivacyPolicyAccepted = value;
                    IsTalsaliaInformationMessagingEnabled = value;
                    IsMarketingMessagingEnabled = value;
                    _isSettingAllSwitches = false;
                }
            }
        }

        /// <summary>
        /// Accepting clears the message. Unaccepting sets no message; ValidateTos does that when
        /// the user tries to complete.
        /// </summary>
        public bool IsTosAccepted
        {
            get => _isTosAccepted;
            set
            {
                if (Set(() => IsTosAccepted, ref _isTosAccepted, value))
                {
                    if (value)
                    {
                        TosValidationMessage = string.Empty;
                    }
                    UpdateAllSwitchesEnabled();
                }
            }
        }

        public string TosValidationMessage
        {
            get => _tosValidationMessage;
            set => Set(() => TosValidationMessage, ref _tosValidationMessage, value);
        }

        public bool IsPrivacyPolicyAccepted
        {
            get => _isPrivacyPolicyAccepted;
            set
            {
                if (Set(() => IsPrivacyPolicyAccepted, ref _isPrivacyPolicyAccepted, value))
                {
                    if (value)
                    {
                        PrivacyPolicyValidationMessage = string.Empty;
                    }
                    UpdateAllSwitchesEnabled();
                }
            }
        }

        public string PrivacyPolicyValidationMessage
        {
            get => _privacyPolicyValidationMessage;
            set => Set(() => PrivacyPolicyValidationMessage, ref _privacyPolicyValidationMessage, value);
        }

        public bool IsTalsaliaInformationMessagingEnabled
        {
            get => _isTalsaliaInformationMessagingEnabled;
            set
            {
                if (Set(() => IsTalsaliaInformationMessagingEnabled, ref _isTalsaliaInformationMessagingEnabled, value))
                {
                    UpdateAllSwitchesEnabled();
                }
            }
        }

        public bool IsMarketingMessagingEnabled
        {
            get => _isMarketingMessagingEnabled;
            set
            {
                if (Set(() => IsMarketingMessagingEnabled, ref _isMarketingMessagingEnabled, value))
                {
                    UpdateAllSwitchesEnabled();
                }
            }
        }

        /// <summary>
        /// True once a Facebook or Apple account is stored. It decides whether a password is
        /// needed, which service method registers the user and which credentials are saved
        /// afterwards.
        /// </summary>
        bool IsOAuthSignup => !string.IsNullOrEmpty(_oauthProvider);

        #endregion

        #region Start page

        /// <summary>
        /// Start-page Next for an e-mail sign-up. It first drops any stored OAuth identity, then
        /// validates both fields, and asks the server about the address only when both pass.
        /// </summary>
        async void GoToDetailsAction()
        {
            Analytics.TrackEvent(AppCenterMessages.SignupNext);

            // The analytics event is tracked even when the tap is ignored because work is running.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // An e-mail sign-up drops what an earlier Facebook or Apple attempt left.
                ResetOAuthAccount();

                var isValid = ValidateEmail();
                // ValidatePassword is called before the && so it runs even when the e-mail has
                // already failed, and both messages appear together.
                isValid = ValidatePassword() && isValid;

                // A taken address sets the e-mail message through ValidateEmailIsFreeAsync and
                // keeps the user on the start page.
                if (isValid && await ValidateEmailIsFreeAsync())
                {
                    // Cleared before the push so the next page's commands are enabled on arrival.
                    // The finally block clears it again, which changes nothing because Set ignores
                    // an unchanged value.
                    IsBusy = false;
                    await _navigationService.PushAsync("SignupDetailsPage");
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the server check, is tracked and shown as a generic
                // dialog.
                Crashes.TrackError(ex);
                await _dialogService.ShowError(Resource.ServerErrorMessages.UnknownServerErrorMessage, TalsaliaResources.ErrorText, "OK", () => { });
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// This only opens the Facebook login UI and then returns. The outcome arrives later
        /// through OnAuthCompleted or OnAuthError, so IsBusy is released in finally as soon as the
        /// presenter is shown.
        /// </summary>
        void SignupWithFacebookAction()
        {
            Analytics.TrackEvent(AppCenterMessages.SignupFacebook);

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                ErrorMessage = string.Empty;

                DisplayFacebookLogin();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                ShowStartPageError(TalsaliaResources.FacebookErrorText);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Builds an OAuth2 authenticator for the profile and e-mail scopes. The final true selects
        /// the native UI. Cookies are cleared before login so a previous session is not reused.
        /// Both outcome handlers are attached before the presenter starts.
        /// </summary>
        void DisplayFacebookLogin()
        {
            var authenticator = new OAuth2Authenticator(
                  Settings.FacebookAppId,
                  "public_profile+email",
                  Settings.OAuthSettings.AuthorizationEndpoint,
                  Settings.OAuthSettings.RedirectionEndpoint,
                  null, true)
            {
                ClearCookiesBeforeLogin = true,
                AllowCancel = true,
                Title = TalsaliaResources.SignUpWithFacebookPageTitle
            };
            authenticator.Completed += OnAuthCompleted;
            authenticator.Error += OnAuthError;

            // Kept in the shared AuthenticationState before Login is called, so code outside this
            // class can reach the live authenticator.
            AuthenticationState.Authenticator = authenticator;

            var presenter = new OAuthLoginPresenter();
            presenter.Login(authenticator);
        }

        /// <summary>
        /// Detaches both handlers from the authenticator that failed, then shows the generic
        /// Facebook error dialog.
        /// </summary>
        void OnAuthError(object sender, AuthenticatorErrorEventArgs e)
        {
            var authenticator = sender as OAuth2Authenticator;
            if (authenticator != null)
            {
                authenticator.Completed -= OnAuthCompleted;
                authenticator.Error -= OnAuthError;
            }

            ShowStartPageError(TalsaliaResources.FacebookErrorText);
        }

        /// <summary>
        /// This is an async void event handler. It detaches both handlers first, so each
        /// authenticator reports at most once. A login that is not authenticated, such as a cancel,
        /// ends here with no dialog. Exceptions from CompleteFacebookAccount are caught inside it.
        /// </summary>
        async void OnAuthCompleted(object sender, AuthenticatorCompletedEventArgs e)
        {
            var authenticator = sender as OAuth2Authenticator;
            if (authenticator != null)
            {
                authenticator.Completed -= OnAuthCompleted;
                authenticator.Error -= OnAuthError;
            }

            if (e.IsAuthenticated)
            {
                await CompleteFacebookAccount(e.Account);
            }
        }

        /// <summary>
        /// Reads the names and e-mail of the Facebook account to prefill the details page; the
        /// account id and token register the user with it.
        /// </summary>
        async Task CompleteFacebookAccount(Account account)
        {
            try
            {
                IsBusy = true;

                // The fields query limits the profile request to these values. The id is read from
                // the same response.
                var queryParams = new Dictionary<string, string>
                {
                    { "fields", "email,first_name,last_name" }
                };

                var request = new OAuth2Request("GET", Settings.OAuthSettings.ApiEndpoint, queryParams, account);
                var response = await request.GetResponseAsync();
                // Missing keys give null through ?., so an account without a name or e-mail leaves
                // those fields empty instead of failing. A response that is not JSON throws and
                // lands in the catch.
                JObject userData = JObject.Parse(response.GetResponseText());

                // TryGetValue leaves accessToken null when the account has no such property.
                account.Properties.TryGetValue("access_token", out var accessToken);

                // The provider is stored before Password is nulled, so the password setter's
                // validation passes.
                _oauthProvider = FACEBOOK_PROVIDER;
                _oauthUserId = userData["id"]?.ToString();
                _accessToken = accessToken;

                Password = null;
                PasswordValidationMessage = string.Empty;
                FirstName = userData["first_name"]?.ToString();
                LastName = userData["last_name"]?.ToString();
                Email = userData["email"]?.ToString();
                // An account without an e-mail address lets the driver type one.
                IsEmailEditable = string.IsNullOrWhiteSpace(Email);

                // Cleared before the push so the details page opens with its commands enabled.
                IsBusy = false;
                await _navigationService.PushAsync("SignupDetailsPage");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                ShowStartPageError(TalsaliaResources.FacebookErrorText);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Unlike Facebook, the Apple service is awaited here, so IsBusy stays on for the whole
        /// sign-in. Names and e-mail are not prefilled; the user types them on the details page.
        /// </summary>
        async void SignupWithAppleAction()
        {
            Analytics.TrackEvent(AppCenterMessages.SignupApple);

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                var account = await _appleSignInService.SignInAsync();

                // A cancelled sign-in gives no account and leaves the start page as it was.
                if (account != null)
                {
                    _oauthProvider = APPLE_PROVIDER;
                    _oauthUserId = account.UserId;
                    // The authorization code is sent as the registration's AccessToken. It is also
                    // saved as the OAuth token unless the server returns one of its own.
                    _accessToken = account.AuthCode;

                    Password = null;
                    PasswordValidationMessage = string.Empty;
                    IsEmailEditable = true;

                    IsBusy = false;
                    await _navigationService.PushAsync("SignupDetailsPage");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                ShowStartPageError(TalsaliaResources.AppleErrorText);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The start page has no error field, so its errors are shown in a dialog.
        /// </summary>
        void ShowStartPageError(string message)
        {
            // This is called from the authenticator callbacks as well as from commands.
            // BeginInvokeOnMainThread puts the dialog on the UI thread in either case and returns
            // without waiting for it to close.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await _dialogService.ShowError(message, TalsaliaResources.ErrorText, "OK", () => { });
            });
        }

        /// <summary>
        /// Returns to e-mail sign-up: IsOAuthSignup becomes false, so ValidatePassword requires a
        /// password again, and the e-mail field reopens. Names and e-mail prefilled from Facebook
        /// stay in place.
        /// </summary>
        void ResetOAuthAccount()
        {
            _oauthProvider = null;
            _oauthUserId = null;
            _accessToken = null;
            IsEmailEditable = true;
        }

        #endregion

        #region Details page

        /// <summary>
        /// Opens the plate-country picker seeded with the current country. The chosen country comes
        /// back through MessagingCenter, not as a return value.
        /// </summary>
        async void CarDetailsAction()
        {
            Analytics.TrackEvent(AppCenterMessages.SignUpCarDetails);

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // Reset first so the picker starts from the country passed to Init and not from
                // the state of an earlier visit.
                ViewModelLocator.ResetViewModel<LicensePlateCountryPickerViewModel>();
                var vm = SimpleIoc.Default.GetInstance<LicensePlateCountryPickerViewModel>();
                vm.Init(LicensePlateCountry);
                await _navigationService.PushAsync("LicensePlateCountryPickerPage");

                // Unsubscribing first keeps a single handler over repeated visits.
                MessagingCenter.Unsubscribe<LicensePlateCountrySelectedMessage>(this, "LicensePlateCountrySelected");
                MessagingCenter.Subscribe<LicensePlateCountrySelectedMessage>(this, "LicensePlateCountrySelected", (m) =>
                {
                    // The handler only stores the code. The plate is checked against it on the
                    // next edit or when the details page is left. Cleanup removes the
                    // subscription.
                    LicensePlateCountry = m.CountryCode;
                });
            }
            catch (Exception ex)
            {
                // Failures are only tracked; the user stays on the details page and sees no
                // message.
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async void DisplayHelpAction(string helpSection)
        {
            // The section from the view and the user's language are combined into a
            // platform-specific help URL.
            await DisplayHelpPage(Settings.GetPlatformSpecificHelpUrl(Settings.UserLanguage, helpSection));
        }

        /// <summary>
        /// Rechecks every details field, including the e-mail that an Apple or Facebook user may
        /// just have typed. It asks the server again because the address may have changed since the
        /// start page. If any field fails, the server is not called.
        /// </summary>
        async void GoToPermissionsAction()
        {
            Analytics.TrackEvent(AppCenterMessages.SignupNext);

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                ErrorMessage = string.Empty;

                if (ValidateDetails() && await ValidateEmailIsFreeAsync())
                {
                    IsBusy = false;
                    await _navigationService.PushAsync("SignupPermissionsPage");
                }
            }
            catch (Exception ex)
            {
                // The details page has an error frame, so failures here go to ErrorMessage and not
                // to a dialog.
                ErrorMessage = Resource.ServerErrorMessages.UnknownServerErrorMessage;
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        #region Permissions page

        async void DisplayTocAction()
        {
            // Appends the language as a query parameter, for example "<terms url>?lang=en".
            await DisplayHelpPage(string.Format("{0}?lang={1}", Settings.TermsOfBusinessUrl, Settings.UserLanguage));
        }

        async void DisplayPrivacyPolicyAction()
        {
            await DisplayHelpPage(string.Format("{0}?lang={1}", Settings.PrivacyPolicyUrl, Settings.UserLanguage));
        }

        /// <summary>
        /// Final step. The consents are checked first, then all details again, and then the user is
        /// registered through the OAuth or the e-mail method, chosen by IsOAuthSignup. Success is
        /// recognised only by a non-blank Ticket; any other result, a null response included, maps
        /// its errors back to the details page.
        /// </summary>
        async void CompleteSignupAction()
        {
            Analytics.TrackEvent(AppCenterMessages.SignUpComplete);

            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // Both consent checks run, so both messages can be set together. Returning early
                // keeps the user on the permissions page, and finally clears IsBusy.
                var isValid = ValidateTos();
                isValid = ValidatePrivacyPolicy() && isValid;
                if (!isValid)
                    return;

                // The details page may have been left with invalid data through the back button
                // of the permissions page, so everything is checked again.
                if (!ValidateDetails())
                {
                    await ReturnToDetailsPage();
                    return;
                }

                // Built only after validation, so the request is made from values that have
                // already passed their checks.
                var request = CreateRegistrationRequest();
                RegistrationResponseDto result = IsOAuthSignup
                    ? await _profileService.RegisterOAuthUserAsync(request)
                    : await _profileService.RegisterUserAsync(request);

                if (result != null && !string.IsNullOrWhiteSpace(result.Ticket))
                {
                    await CompleteRegistration(result);
                }
                else
                {
                    // The messages are set before the pop, so the details page shows them as it
                    // reappears.
                    ShowRegistrationErrors(result?.Errors);
                    await ReturnToDetailsPage();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                ErrorMessage = Resource.ServerErrorMessages.UnknownServerErrorMessage;
                // Any exception, from the network or elsewhere, puts the generic message on the
                // details page.
                await ReturnToDetailsPage();
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Turns the view state into the DTO. Fields behind a switch are nulled while it is off:
        /// the plate and its country without a vehicle, the coupon without HasRegistrationCoupon,
        /// and the password for an OAuth sign-up. Validation has already ensured that a switched-on
        /// coupon code is not blank before it is upper-cased. The platform is sent in lower case,
        /// so "iOS" becomes "ios".
        /// </summary>
        RegistrationRequestDto CreateRegistrationRequest()
        {
            return new RegistrationRequestDto
            {
                Email = Email.TrimIfNotNull(),
                Password = IsOAuthSignup ? null : Password,
                FirstName = FirstName.TrimIfNotNull(),
                LastName = LastName.TrimIfNotNull(),
                PhoneNumber = PhoneNumber.TrimIfNotNull(),
                WithVehicle = WithVehicle,
                PlateNumber = WithVehicle ? LicensePlate.RemoveInvalidChars().ToUpperInvariant() : null,
                LicensePlateCountry = WithVehicle ? LicensePlateCountry : null,
                CarType = CarType.CAR,
                IsInstantParkingEnabled = WithVehicle && IsInstantParkingEnabled,
                CouponCode = HasRegistrationCoupon ? CouponCode.TrimIfNotNull().ToUpperInvariant() : null,
                OAuthProvider = _oauthProvider,
                OAuthUserId = _oauthUserId,
                AccessToken = _accessToken,
                Language = Settings.UserLanguage,
                Platform = Device.RuntimePlatform.ToLowerInvariant(),
                IsTalsaliaInformationMessagingEnabled = IsTalsaliaInformationMessagingEnabled,
                IsMarketingMessagingEnabled = IsMarketingMessagingEnabled
            };
        }

        /// <summary>
        /// Signs the new user in the way a login does, opens the main page and asks App to go on
        /// with the phone and bank card steps of the registration.
        /// </summary>
        async Task CompleteRegistration(RegistrationResponseDto result)
        {
            // The language the user registered with stays; a login takes it from the server.
            var language = Settings.UserLanguage;

            // Clears what a previous user left in Settings before the new ticket and id are
            // stored. The language read above is written back after this.
            Settings.CleanPersonalInfo();
            Settings.SessionTicket = result.Ticket;
            Settings.UserId = result.UserId;
            Settings.UserLanguage = language;

            // Saves the same credentials that a later login reuses. For OAuth these are the
            // provider id and token, with a token returned by the server preferred over the one
            // sent. Otherwise they are the e-mail and the password.
            if (IsOAuthSignup)
            {
                Settings.UserOAuthId = _oauthUserId;
                Settings.UserOAuthProvider = _oauthProvider;
                Settings.UserOAuthToken = result.AccessToken ?? _accessToken;
            }
            else
            {
                Settings.UserLogin = Email.TrimIfNotNull();
                Settings.UserPassword = Password;
            }

            // Applies the culture from the settings just written, then starts the notification
            // registration for the new user id.
            var localizationService = SimpleIoc.Default.GetInstance<ILocalize>();
            localizationService.SetCultureInfoLocale(Settings.GetCultureInfo());
            var notificationHubService = SimpleIoc.Default.GetInstance<INotificationHubService>();
            var registrationTask = notificationHubService.RegisterAsync(result.UserId);

            // Awaited, so the main page opens only after ShowMessage's task completes.
            await _dialogService.ShowMessage(GetWelcomeMessage(result), TalsaliaResources.InformationText);

            // Cleared here because the sign-up pages are replaced; the finally in
            // CompleteSignupAction clears it again with no effect.
            IsBusy = false;
            App.GoToMainPage(0);

            // Neither step is skipped: App asks for the phone number, then for a bank card.
            MessagingCenter.Send(new CompleteRegistrationMessage(), "CompleteRegistration");
        }

        /// <summary>
        /// The thanks, followed by a line on the coupons the registration gave, if any.
        /// </summary>
        static string GetWelcomeMessage(RegistrationResponseDto result)
        {
            // Merges the coupon list with the single coupon and the invitation coupon, skipping
            // either when its Code is already in the list. For example, Coupons [A], Coupon A and
            // InvitationCoupon B give two coupons and the multiple-coupons line, while no coupons
            // at all give the thanks alone.
            var coupons = new List<CouponDto>();
            if (result.Coupons != null)
                coupons.AddRange(result.Coupons);
            if (result.Coupon != null && !coupons.Any(c => c.Code == result.Coupon.Code))
                coupons.Add(result.Coupon);
            if (result.InvitationCoupon != null && !coupons.Any(c => c.Code == result.InvitationCoupon.Code))
                coupons.Add(result.InvitationCoupon);

            var message = TalsaliaResources.ThankYouForYourRegistrationText;
            if (coupons.Count == 1)
            {
                message += Environment.NewLine + Environment.NewLine + TalsaliaResources.YouReceivedACouponText;
            }
            else if (coupons.Count > 1)
            {
                message += Environment.NewLine + Environment.NewLine + TalsaliaResources.YouReceivedMultipleCouponsText;
            }

            return message;
        }

        /// <summary>
        /// Errors that belong to a field go next to it and the rest to the error frame, all on the
        /// details page.
        /// </summary>
        void ShowRegistrationErrors(List<string> errors)
        {
            // A failure with no error codes, a null response included, still shows a message
            // instead of leaving the page silent.
            if (errors == null || errors.Count == 0)
            {
                ErrorMessage = ServerErrorMessages.GetLocalizedMessage("error_unknown");
                return;
            }

            var remaining = new List<string>();
            foreach (var error in errors)
            {
                switch (error)
                {
                    // A duplicate address reopens the e-mail field, even one taken from Facebook,
                    // so the user can enter another address.
                    case ServerErrorMessages.ERROR_CODE_EMAIL_REQUIRED:
                    case ServerErrorMessages.ERROR_CODE_EMAIL_DUPLICATE:
                        EmailValidationMessage = ServerErrorMessages.GetLocalizedMessage(error);
                        IsEmailEditable = true;
                        break;
                    case ServerErrorMessages.ERROR_CODE_PHONE_REQUIRED:
                    case ServerErrorMessages.ERROR_INVALID_PHONE_NUMBER:
                        PhoneNumberValidationMessage = ServerErrorMessages.GetLocalizedMessage(error);
                        break;
                    case ServerErrorMessages.ERROR_CODE_PLATE_REQUIRED:
                    case ServerErrorMessages.ERROR_CODE_LICENSE_PLATE_NOT_UNIQUE:
                    case ServerErrorMessages.ERROR_CAR_DUPLICATE:
                        LicensePlateValidationMessage = ServerErrorMessages.GetLocalizedMessage(error);
                        break;
                    // An invalid coupon uses the app's own text; expired and not-yet-started
                    // coupons use the server-message mapping.
                    case ServerErrorMessages.ERROR_CODE_COUPON_CODE_INVALID:
                        CouponCodeValidationMessage = TalsaliaResources.ValidationMessageCouponCodeInvalid;
                        break;
                    case ServerErrorMessages.ERROR_CODE_COUPON_EXPIRED:
                    case ServerErrorMessages.ERROR_CODE_COUPON_NOT_STARTED:
                        CouponCodeValidationMessage = ServerErrorMessages.GetLocalizedMessage(error);
                        break;
                    default:
                        remaining.Add(error);
                        break;
                }
            }

            // The unmatched codes are localized together as one list. This call is also made, with
            // an empty list, when every code matched a field.
            ErrorMessage = ServerErrorMessages.GetLocalizedMessage(remaining);
        }

        /// <summary>
        /// Goes back from the permissions page, where nothing shows errors, to the details page,
        /// where the messages set are shown.
        /// </summary>
        async Task ReturnToDetailsPage()
        {
            // Pops only when the permissions page is on top. Otherwise nothing happens, and the
            // messages set stay for when the details page is shown.
            if (_navigationService.CurrentPageKey == "SignupPermissionsPage")
            {
                IsBusy = false;
                await _navigationService.PopAsync();
            }
        }

        #endregion

        #region Validation

        bool ValidateEmail()
        {
            var isValid = false;

            if (string.IsNullOrWhiteSpace(Email))
            {
                EmailValidationMessage = TalsaliaResources.ValidationMessageRequired;
            }
            else if (!ValidatorHelper.IsValidEmail(Email.Trim()))
            {
                EmailValidationMessage = TalsaliaResources.ValidationMessageEmailIsInvalid;
            }
            else
            {
                EmailValidationMessage = string.Empty;
                isValid = true;
            }

            return isValid;
        }

        /// <summary>
        /// Asks the server whether the address is registered already. An address in use can be
        /// replaced, even one taken from the Facebook account.
        /// </summary>
        async Task<bool> ValidateEmailIsFreeAsync()
        {
            // Callers run this only after ValidateEmail has passed, so Email is not blank and Trim
            // has a value. A service failure propagates to the caller's catch.
            var isInUse = await _profileService.IsEmailAddressInUse(Email.Trim());
            if (isInUse)
            {
                EmailValidationMessage = ServerErrorMessages.GetLocalizedMessage(ServerErrorMessages.ERROR_CODE_EMAIL_DUPLICATE);
                IsEmailEditable = true;
            }

            return !isInUse;
        }

        /// <summary>
        /// A null or empty password gets the required message. One made only of whitespace, such as
        /// "   ", gets the password-rule message instead. Any other value passes, since no length
        /// rule is applied here.
        /// </summary>
        bool ValidatePassword()
        {
            var isValid = false;

            // A Facebook or Apple account signs in without a password.
            if (IsOAuthSignup)
            {
                PasswordValidationMessage = string.Empty;
                isValid = true;
            }
            else if (string.IsNullOrEmpty(Password))
            {
                PasswordValidationMessage = TalsaliaResources.ValidationMessageRequired;
            }
            else if (string.IsNullOrWhiteSpace(Password))
            {
                PasswordValidationMessage = TalsaliaResources.ValidationMessagePassword;
            }
            else
            {
                PasswordValidationMessage = string.Empty;
                isValid = true;
            }

            return isValid;
        }

        bool ValidateFirstName()
        {
            // A whitespace-only name counts as missing. Validity is read back from the message
            // just set.
            FirstNameValidationMessage = string.IsNullOrWhiteSpace(FirstName) ? TalsaliaResources.ValidationMessageRequired : string.Empty;
            return string.IsNullOrEmpty(FirstNameValidationMessage);
        }

        bool ValidateLastName()
        {
            LastNameValidationMessage = string.IsNullOrWhiteSpace(LastName) ? TalsaliaResources.ValidationMessageRequired : string.Empty;
            return string.IsNullOrEmpty(LastNameValidationMessage);
        }

        /// <summary>
        /// The plate is checked by the same rule as a car added in the settings.
        /// </summary>
        bool ValidateLicensePlate()
        {
            // Without a vehicle the plate always passes and its message is cleared.
            if (!WithVehicle)
            {
                LicensePlateValidationMessage = string.Empty;
                return true;
            }

            // A temporary Car carries the plate, country and type so that Car.ValidateCar can be
            // reused. Its message is then copied to this page's field.
            var car = new Car
            {
                LicensePlate = LicensePlate,
                LicensePlateCountry = LicensePlateCountry,
                CarType = CarType.CAR
            };
            var isValid = car.ValidateCar();
            LicensePlateValidationMessage = car.LicensePlateValidationMessage;

            return isValid;
        }

        bool ValidatePhoneNumber()
        {
            var isValid = false;

            // Only blankness and ValidatorHelper's rule on the trimmed value are checked here. The
            // server can still reject the number; ShowRegistrationErrors then puts its message on
            // this field.
            if (string.IsNullOrWhiteSpace(PhoneNumber))
            {
                PhoneNumberValidationMessage = TalsaliaResources.ValidationMessageRequired;
            }
            else if (!ValidatorHelper.IsValidPhoneNumber(PhoneNumber.Trim()))
            {
                PhoneNumberValidationMessage = TalsaliaResources.ValidationMessagePhoneNumberInvalid;
            }
            else
            {
                PhoneNumberValidationMessage = string.Empty;
                isValid = true;
            }

            return isValid;
        }

        bool ValidateCouponCode()
        {
            // Passes whenever the coupon switch is off, whatever the code holds.
            CouponCodeValidationMessage = HasRegistrationCoupon && string.IsNullOrWhiteSpace(CouponCode)
                ? TalsaliaResources.ValidationMessageRequired
                : string.Empty;
            return string.IsNullOrEmpty(CouponCodeValidationMessage);
        }

        bool ValidateDetails()
        {
            // Each validator is called before the &&, so all seven run and every invalid field
            // gets its message, not only the first. The result is true only if every check passes.
            var isValid = ValidateFirstName();
            isValid = ValidateLastName() && isValid;
            isValid = ValidateEmail() && isValid;
            isValid = ValidatePassword() && isValid;
            isValid = ValidateLicensePlate() && isValid;
            isValid = ValidatePhoneNumber() && isValid;
            isValid = ValidateCouponCode() && isValid;
            return isValid;
        }

        bool ValidateTos()
        {
            // Unlike the IsTosAccepted setter, this also sets the message when the terms are not
            // accepted.
            TosValidationMessage = IsTosAccepted ? string.Empty : TalsaliaResources.ValidationMessageTos;
            return IsTosAccepted;
        }

        bool ValidatePrivacyPolicy()
        {
            PrivacyPolicyValidationMessage = IsPrivacyPolicyAccepted ? string.Empty : TalsaliaResources.ValidationMessagePrivacyPolicy;
            return IsPrivacyPolicyAccepted;
        }

        #endregion

        void UpdateAllSwitchesEnabled()
        {
            // While the accept-all switch sets the others, it is not turned back by their changes.
            if (_isSettingAllSwitches)
                return;

            // Example: with all four switches on, turning IsTosAccepted off sets
            // AllSwitchesEnabled false while the guard is on, so the other three stay on. Turning
            // it back on makes the aggregate true again.
            _isSettingAllSwitches = true;
            AllSwitchesEnabled = IsTosAccepted && IsPrivacyPolicyAccepted && IsTalsaliaInformationMessagingEnabled && IsMarketingMessagingEnabled;
            _isSettingAllSwitches = false;
        }

        /// <summary>
        /// Shared by the help, terms and privacy commands. It resets HelpViewModel, gives it the
        /// URL and opens HelpPage modally. It checks IsBusy itself, so a second tap while the page
        /// opens is ignored. Failures are only tracked.
        /// </summary>
        async Task DisplayHelpPage(string url)
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                ViewModelLocator.ResetViewModel<HelpViewModel>();
                var vm = SimpleIoc.Default.GetInstance<HelpViewModel>();
                vm.Url = url;

                await _navigationService.PushModalAndWrapAsync("HelpPage");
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

        public override void Cleanup()
        {
            // Removes the country-picker subscription added in CarDetailsAction, so a later pick
            // no longer updates this instance.
            MessagingCenter.Unsubscribe<LicensePlateCountrySelectedMessage>(this, "LicensePlateCountrySelected");
            base.Cleanup();
        }
    }
}
