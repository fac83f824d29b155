/*
 * Signs a user in with login and password, with Facebook OAuth or with Apple, then moves to the
 * main page. Any path that gets a non-empty session ticket clears stored personal info, saves the
 * ticket, user id, language and provider details in Settings, switches the app culture, starts
 * push-notification registration and calls App.GoToMainPage(0); otherwise a localized error goes
 * to ErrorMessage. IsBusy disables all four commands while a sign-in runs, and Login and Password
 * revalidate on each change. The Facebook path spans callbacks: DisplayFacebookLogin opens the
 * OAuth page, OnAuthCompleted fetches the profile id, and AuthenticateWithFacebookUserId exchanges
 * that id for a ticket.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json.Linq;
using Talsalia.Helpers;
using Talsalia.Messages;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using INavigationService = Talsalia.Service.Interface.INavigationService;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Forms;

namespace Talsalia.ViewModel
{
    public class LoginViewModel : ViewModelBase, INavigable
    {
        public ICommand LoginCommand { get; private set; }
        public ICommand LoginWithFacebookCommand { get; private set; }
        public ICommand LoginWithAppleCommand { get; private set; }
        public ICommand ResetPasswordCommand { get; private set; }

        private string _login;
        public string Login
        {
            get
            {
                return _login;
            }
            set
            {
                // Validation runs on every real change, so the required-field message appears as
                // soon as the field is emptied.
                if (Set(() => Login, ref _login, value))
                {
                    ValidateLogin();
                }
            }
        }

        private string _loginValidationMessage;
        public string LoginValidationMessage
        {
            get
            {
                return _loginValidationMessage;
            }
            set
            {
                Set(() => LoginValidationMessage, ref _loginValidationMessage, value);
            }
        }

        private string _password;
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (Set(() => Password, ref _password, value))
                {
                    ValidatePassword();
                }
            }
        }

        private string _passwordValidationMessage;
        public string PasswordValidationMessage
        {
            get
            {
                return _passwordValidationMessage;
            }
            set
            {
                Set(() => PasswordValidationMessage, ref _passwordValidationMessage, value);
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                Set(() => ErrorMessage, ref _errorMessage, value);
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            private set
            {
                // Each command's CanExecute reads !IsBusy, so all four are notified together
                // whenever the flag flips.
                if (Set(() => IsBusy, ref _isBusy, value))
                {
                    LoginCommand.RaiseCanExecuteChangedOnCommand();
                    LoginWithFacebookCommand.RaiseCanExecuteChangedOnCommand();
                    LoginWithAppleCommand.RaiseCanExecuteChangedOnCommand();
                    ResetPasswordCommand.RaiseCanExecuteChangedOnCommand();
                }
            }
        }

        public bool IsAppleSignInEnabled
        {
            get
            {
                // True only when running on iOS.
                return Device.RuntimePlatform == Device.iOS;
            }
        }

        private readonly INavigationService _navigationService;
        private readonly ICredentialService _credentialService;
        private readonly IAppleSignInService _appleSignInService;
        private readonly IDialogService _dialogService;

        public LoginViewModel(INavigationService navigationService, ICredentialService credentialService,
            IAppleSignInService appleSignInService, IDialogService dialogService)
        {
            _navigationService = navigationService;
            _credentialService = credentialService;
            _appleSignInService = appleSignInService;
            _dialogService = dialogService;

            LoginCommand = new RelayCommand(LoginAction, () => !IsBusy);
            LoginWithFacebookCommand = new RelayCommand(LoginWithFacebookAction, () => !IsBusy);
            LoginWithAppleCommand = new RelayCommand(LoginWithAppleAction, () => !IsBusy);
            ResetPasswordCommand = new RelayCommand(ResetPasswordAction, () => !IsBusy);
        }

        private async void ResetPasswordAction()
        {
            Analytics.TrackEvent("Login.ForgotPassword");
            ViewModelLocator.ResetViewModel<ResetPasswordViewModel>();
            await _navigationService.PushAsync("ResetPasswordPage");
        }

        private async void LoginAction()
        {
            Analytics.TrackEvent("Login.SignIn");
            // The sign-in event is logged before this check, so taps ignored while busy are still
            // counted.
            if (IsBusy) return;
            try
            {
                IsBusy = true;
                // Both fields are validated together so each shows its own message. The server is
                // contacted only when both are non-blank.
                if (ValidateLoginData())
                {
                    var authResult = await _credentialService.LoginAsync(Login, Password);
                    // A blank ticket means the server refused the login, and its error code
                    // becomes a localized message. A thrown exception shows the generic login
                    // error instead.
                    if (!string.IsNullOrWhiteSpace(authResult.Ticket))
                    {
                        // This runs before the new values are stored, so it cannot wipe them.
                        Settings.CleanPersonalInfo();
                        Settings.SessionTicket = authResult.Ticket;
                        Settings.UserId = authResult.User.UserId;
                        Settings.UserLogin = Login;
                        Settings.UserPassword = Password;
                        Settings.UserLanguage = authResult.User.Language;

                        // The culture is derived from UserLanguage, so it has to be read after
                        // that setting is stored.
                        var cultureInfo = Settings.GetCultureInfo();

                        var localizationService = SimpleIoc.Default.GetInstance<ILocalize>();
                        localizationService.SetCultureInfoLocale(cultureInfo);
                        var notificationHubService = SimpleIoc.Default.GetInstance<INotificationHubService>();
                        // The registration task is started but not awaited, so navigation does not
                        // wait for it.
                        var registrationTask = notificationHubService.RegisterAsync(authResult.User.UserId);

                        // Clearing IsBusy here re-enables the commands before the page changes.
                        // The finally block sets it again, which is then no change and raises
                        // nothing.
                        IsBusy = false;

                        App.GoToMainPage(0);
                    }
                    else
                    {
                        ErrorMessage = ServerErrorMessages.GetLocalizedMessage(authResult.ErrorCode);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including one thrown by LoginAsync, produces the generic login
                // error text.
                ErrorMessage = Resource.TalsaliaResources.LoginErrorText;
                Crashes.TrackError(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// This only opens the Facebook page; the outcome arrives later in OnAuthCompleted or
        /// OnAuthError. The finally block clears IsBusy once DisplayFacebookLogin returns.
        /// </summary>
        private void LoginWithFacebookAction()
        {
            Analytics.TrackEvent("Login.Facebook");
            if (IsBusy) return;
            try
            {
                IsBusy = true;
                // Each field is cleared before its message because emptying Login or Password
                // triggers validation, which writes the required-field message that the following
                // line then removes.
                Login = string.Empty;
                LoginValidationMessage = string.Empty;
                Password = string.Empty;
                PasswordValidationMessage = string.Empty;

                DisplayFacebookLogin();
            }
            catch (Exception e)
            {
                ErrorMessage = Resource.TalsaliaResources.FacebookErrorText;
                Crashes.TrackError(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Exchanges a Facebook user id for a session ticket. A null result shows the unknown-error
        /// message. The code "error_authentication" shows the not-registered message, and any other
        /// code is localized as it is.
        /// </summary>
        private async Task AuthenticateWithFacebookUserId(string facebookUserId)
        {
            var authResult = await _credentialService.FacebookLoginAsync(facebookUserId);

            if (authResult != null)
            {
                if (!string.IsNullOrWhiteSpace(authResult.Ticket))
                {
                    Settings.CleanPersonalInfo();
                    Settings.SessionTicket = authResult.Ticket;
                    Settings.UserId = authResult.User.UserId;
                    Settings.UserLanguage = authResult.User.Language;
                    Settings.UserOAuthId = authResult.User.OAuthUserId;
                    Settings.UserOAuthProvider = "facebook";
                    var cultureInfo = Settings.GetCultureInfo();
                    var localizationService = SimpleIoc.Default.GetInstance<ILocalize>();
                    localizationService.SetCultureInfoLocale(cultureInfo);
                    var notificationHubService = SimpleIoc.Default.GetInstance<INotificationHubService>();
                    var registrationTask = notificationHubService.RegisterAsync(authResult.User.UserId);

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await Task.Delay(500);
                    }

                    IsBusy = false;
                    App.GoToMainPage(0);
                }
                else
                {
                    if (authResult.ErrorCode == "error_authentication")
                    {
                        ErrorMessage = Resource.ServerErrorMessages.NotRegisteredOAuthUserErrorText;
                    }
                    else
                    {
                        ErrorMessage = ServerErrorMessages.GetLocalizedMessage(authResult.ErrorCode);
                    }
                }
            }
            else
            {
                ErrorMessage = ServerErrorMessages.GetLocalizedMessage("error_unknown");
            }
        }

        /// <summary>
        /// Asks for the public_profile and email scopes, clears cookies first so an earlier session
        /// is not reused, and lets the user cancel. Both handlers are attached before the presenter
        /// opens the page, and each handler detaches both, so one authenticator reports only once.
        /// </summary>
        private void DisplayFacebookLogin()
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
                Title = Resource.TalsaliaResources.LoginWithFacebookPageTitle
            };
            authenticator.Completed += OnAuthCompleted;
            authenticator.Error += OnAuthError;

            AuthenticationState.Authenticator = authenticator;

            var presenter = new OAuthLoginPresenter();
            presenter.Login(authenticator);
        }

        void OnAuthError(object sender, AuthenticatorErrorEventArgs e)
        {
            // A sender that is not an OAuth2Authenticator skips the detach but still shows the
            // Facebook error. IsBusy is not touched here.
            var authenticator = sender as OAuth2Authenticator;
            if (authenticator != null)
            {
                authenticator.Completed -= OnAuthCompleted;
                authenticator.Error -= OnAuthError;
            }
            ErrorMessage = Resource.TalsaliaResources.FacebookErrorText;
        }

        async void OnAuthCompleted(object sender, AuthenticatorCompletedEventArgs e)
        {
            var authenticator = sender as OAuth2Authenticator;
            if (authenticator != null)
            {
                authenticator.Completed -= OnAuthCompleted;
                authenticator.Error -= OnAuthError;
            }

            // If authentication was cancelled or failed, IsAuthenticated is false and the handler
            // ends silently with no error message.
            if (e.IsAuthenticated)
            {
                ErrorMessage = string.Empty;
                await CompleteFacebookLogin(e.Account);
            }
        }

        /// <summary>
        /// Calls the OAuth API endpoint with the account's token, asking for email, first and last
        /// name, but keeps only the id from the JSON reply. A reply without an id stores an empty
        /// OAuth id and still passes it on. Exceptions from the request, the parsing or
        /// AuthenticateWithFacebookUserId all end in the Facebook error message.
        /// </summary>
        private async Task CompleteFacebookLogin(Account account)
        {
            try
            {
                // Set again because LoginWithFacebookAction clears IsBusy in its finally block
                // once DisplayFacebookLogin returns.
                IsBusy = true;
                var queryParams = new Dictionary<string, string>
                {
                    { "fields", "email,first_name,last_name" }
                };

                var request = new OAuth2Request("GET", Settings.OAuthSettings.ApiEndpoint, queryParams, account);
                var response = await request.GetResponseAsync();

                var json = response.GetResponseText();
                JObject userData = JObject.Parse(json);

                Settings.UserOAuthId = (userData["id"] != null) ? userData["id"].ToString() : string.Empty;

                await AuthenticateWithFacebookUserId(Settings.UserOAuthId);
            }
            catch (Exception e)
            {
                ErrorMessage = Resource.TalsaliaResources.FacebookErrorText;
                Crashes.TrackError(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void LoginWithAppleAction()
        {
            Analytics.TrackEvent("Login.Apple");
            if (IsBusy) return;
            try
            {
                IsBusy = true;

                Login = string.Empty;
                LoginValidationMessage = string.Empty;
                Password = string.Empty;
                PasswordValidationMessage = string.Empty;

                var account = await _appleSignInService.SignInAsync();

                // If SignInAsync returns null, the server call is skipped and no error is shown.
                if (account != null)
                {
                    // Both the Apple user id and the authorization code are sent. On success, the
                    // OAuth id comes from the Apple account rather than from the server reply, and
                    // the server's access token is kept as UserOAuthToken.
                    var authResult = await _credentialService.AppleLoginAsync(account.UserId, account.AuthCode, false);
                    if(authResult != null)
                    {
                        if (!string.IsNullOrWhiteSpace(authResult.Ticket))
                        {
                            Settings.CleanPersonalInfo();
                            Settings.SessionTicket = authResult.Ticket;
                            Settings.UserId = authResult.User.UserId;
                            Settings.UserLanguage = authResult.User.Language;
                            Settings.UserOAuthId = account.UserId;
                            Settings.UserOAuthProvider = "apple";
                            Settings.UserOAuthToken = authResult.AccessToken;
                            var cultureInfo = Settings.GetCultureInfo();
                            var localizationService = SimpleIoc.Default.GetInstance<ILocalize>();
                            localizationService.SetCultureInfoLocale(cultureInfo);
                            var notificationHubService = SimpleIoc.Default.GetInstance<INotificationHubService>();
                            var registrationTask = notificationHubService.RegisterAsync(authResult.User.UserId);

                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                await Task.Delay(500);
                            }
                            IsBusy = false;
                            App.GoToMainPage(0);

                        }
                        else
                        {
                            // Uses the same error mapping as the Facebook path.
                            if (authResult.ErrorCode == "error_authentication")
                            {
                                ErrorMessage = Resource.ServerErrorMessages.NotRegisteredOAuthUserErrorText;
                            }
                            else
                            {
                                ErrorMessage = ServerErrorMessages.GetLocalizedMessage(authResult.ErrorCode);
                            }
                        }
                    }
                    else
                    {
                        ErrorMessage = ServerErrorMessages.GetLocalizedMessage("error_unknown");
                    }
                }
            }
            catch (Exception e)
            {
                ErrorMessage = Resource.TalsaliaResources.AppleErrorText;
                Crashes.TrackError(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns true for any non-blank password and clears its message. Blank or whitespace-only
        /// input sets the required message and returns false.
        /// </summary>
        private bool ValidatePassword()
        {
            var passwordIsValid = false;
            if (string.IsNullOrWhiteSpace(Password))
            {
                PasswordValidationMessage = Resource.TalsaliaResources.ValidationMessageRequired;
            }
            else
            {
                PasswordValidationMessage = string.Empty;
                passwordIsValid = true;
            }

            return passwordIsValid;
        }

        private bool ValidateLogin()
        {
            var loginIsValid = false;
            if (string.IsNullOrWhiteSpace(Login))
            {
                LoginValidationMessage = Resource.TalsaliaResources.ValidationMessageRequired;
            }
            else
            {
                LoginValidationMessage = string.Empty;
                loginIsValid = true;
            }

            return loginIsValid;
        }

        private bool ValidateLoginData()
        {
            var isValid = ValidateLogin();
            // ValidatePassword comes first so && cannot skip it. With an empty login and an empty
            // password, both messages are still set and the result is false.
            isValid = ValidatePassword() && isValid;
            return isValid;
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }

        public void Activate()
        {
        }

        /// <summary>
        /// Clearing ErrorMessage here keeps an old failure text from showing when the page is next
        /// used.
        /// </summary>
        public void Deactivate()
        {
            ErrorMessage = string.Empty;
        }
    }
}
