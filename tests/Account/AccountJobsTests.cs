using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Talsalia.Helpers;
using Talsalia.Resource;
using Talsalia.Service;
using Talsalia.Service.Dto;
using WindowsAzure.Messaging;
using Xunit;
using ServerErrorMessages = Talsalia.Helpers.ServerErrorMessages;

namespace Talsalia.Tests.Account
{
    /// <summary>
    /// Account jobs (A4, A5, B1-B7, K3): the app booted through MainActivity against the stand-in
    /// server, the user typing at its screens.
    /// </summary>
    public class AccountJobsTests
    {
        /// <summary>
        /// The access token in this redirect is the one the Facebook tests register on the server
        /// with OAuth user id 10001, so the same link signs that account up or logs it in.
        /// </summary>
        const string FacebookRedirect = "fb000000000000000://authorize#access_token=fb-10001";

        /// <summary>
        /// The task is already running when it is passed in; this blocks the test until it finishes
        /// and returns its result, rethrowing its exception unwrapped rather than as an
        /// AggregateException.
        /// </summary>
        static T Server<T>(Task<T> call) => Task.Run(() => call).GetAwaiter().GetResult();

        /// <summary>
        /// Uses whatever ticket is stored in Settings at the time of the call, so it reports on the
        /// user the app has signed in or the test has stored.
        /// </summary>
        static RegistrationStatusDto Status() => Server(new ProfileService().GetRegistrationStatus(Settings.SessionTicket));

        /// <summary>A returning user: no onboarding, on SignupOrLoginPage.</summary>
        static AppSession Returning(AppSession app)
        {
            // Must be set before Launch, because the start-up flow reads it to decide whether to
            // show the slides; returning the session lets tests write `using var app =
            // Returning(new AppSession())`.
            Settings.ShowOnBoarding = false;
            return app.Launch();
        }

        [Fact]
        public void K3_TheFirstLaunchShowsTheSlidesUntilClosed()
        {
            // Nothing has been stored in the fresh settings file, so this is a first launch and
            // the onboarding carousel shows.
            using var app = new AppSession().Launch();
            Assert.Contains("== OnBoardingPage", app.Screen);
            Assert.Contains("carousel 1/3", app.Screen);

            // One swipe moves from slide 1 to slide 2, and Close works from there, so the slides
            // need not be swiped to the end.
            app.Phone.Swipe();
            Assert.Contains("carousel 2/3", app.Screen);
            app.Phone.Tap(TalsaliaResources.CloseCommandText);

            Assert.Contains("== SignupOrLoginPage", app.Screen);
            // Closing stores the flag, so the next launch skips the slides.
            Assert.False(Settings.ShowOnBoarding);
        }

        [Fact]
        public void A5_ASneakPeekShowsTheMapWithoutPersonalPanelsAndItsPanelLeadsToSignup()
        {
            using var app = Returning(new AppSession());

            // Opens the map without signing in: the seeded pins show, but not the panel that asks
            // a signed-in user to finish registering.
            app.Phone.Tap(TalsaliaResources.SneakPeakButtonText);
            Assert.Contains("== SearchOnMapPage", app.Screen);
            Assert.Contains("Pin Central Garage", app.Screen);
            Assert.DoesNotContain(TalsaliaResources.CompleteRegistrationText, app.Screen);

            app.Phone.Tap(TalsaliaResources.GoToSignInText);
            Assert.Contains("== SignupStartPage", app.Screen);
        }

        [Fact]
        public void B2_SignUpWithEmailRegistersTheUserLogsInAndAsksForThePhoneCode()
        {
            using var app = Returning(new AppSession());

            // Leaves the phone on the filled-in details page; the first Next goes to the
            // permissions page, where accepting everything and Next submits the registration.
            SignupDetails(app);
            app.Phone.Tap(TalsaliaResources.NextButtonText);
            app.Phone.Toggle(TalsaliaResources.SignupAcceptEverythingLabelText);
            app.Phone.Tap(TalsaliaResources.NextButtonText);
            Assert.Contains(TalsaliaResources.ThankYouForYourRegistrationText, app.Screen);
            // Dismisses the thank-you alert, after which the app moves on to phone verification.
            app.Phone.Answer("OK");

            Assert.Contains("== VerifyMobilePage", app.Screen);
            Assert.Contains("+36 30 555 1234", app.Screen);
            // Single throws on zero or several items, so this proves that registering signed the
            // app in and made exactly one hub registration, tagged with the new user id.
            Assert.Equal("userId:" + Settings.UserId, NotificationHub.Registrations.Single().Tags.Single());
            var status = Status();
            Assert.Equal("+36 30 555 1234", status.PhoneNumber);
            // Accepting everything covers both the terms and the privacy policy.
            Assert.False(status.IsTOSNotAccepted || status.IsPrivacyPolicyNotAccepted);
        }

        /// <summary>From SignupOrLoginPage through the start page to the filled-in details page.</summary>
        static void SignupDetails(AppSession app)
        {
            // Assumes the phone shows SignupOrLoginPage; the first Next moves from the start page
            // to the details page.
            app.Phone.Tap(TalsaliaResources.SignupButtonText);
            app.Phone.Type("EmailEntry", "anna@example.com");
            app.Phone.Type("PasswordEntry", "Secret123");
            app.Phone.Tap(TalsaliaResources.NextButtonText);
            app.Phone.Type("FirstNameEntry", "Anna");
            app.Phone.Type("LastNameEntry", "Kovacs");
            // Stops before Next so callers can add a coupon or leave fields out.
            app.Phone.Type("PhoneNumberEntry", "+36 30 555 1234");
        }

        [Fact]
        public void B2_ACouponTheServerRefusesLeadsBackToTheDetailsAndAValidOneIsGranted()
        {
            using var app = Returning(new AppSession());
            SignupDetails(app);
            // The toggle reveals the coupon entry that is typed into on the next line.
            app.Phone.Toggle(TalsaliaResources.HasRegistrationCouponLabelText);
            app.Phone.Type("CouponCodeEntry", "EXPIRED100");
            app.Phone.Tap(TalsaliaResources.NextButtonText);
            app.Phone.Toggle(TalsaliaResources.SignupAcceptEverythingLabelText);

            // Only this submit reaches the server; it refuses the coupon, and the app goes back to
            // the details page showing the localized error.
            app.Phone.Tap(TalsaliaResources.NextButtonText);
            Assert.Contains("== SignupDetailsPage", app.Screen);
            Assert.Contains(ServerErrorMessages.GetLocalizedMessage(ServerErrorMessages.ERROR_CODE_COUPON_EXPIRED), app.Screen);
            // A refused registration creates no account, so the e-mail address is still free.
            Assert.False(Server(new ProfileService().IsEmailAddressInUse("anna@example.com")));

            app.Phone.Type("CouponCodeEntry", "welcome500");
            // Two taps: details to permissions, then the registration itself, which relies on the
            // acceptance toggled earlier being kept.
            app.Phone.Tap(TalsaliaResources.NextButtonText);
            app.Phone.Tap(TalsaliaResources.NextButtonText);
            Assert.Contains(TalsaliaResources.YouReceivedACouponText, app.Screen);
        }

        [Fact]
        public void B2_SignupRefusesAMalformedOrUsedEmailEmptyNamesAndUnacceptedTerms()
        {
            // Not launched yet: SignUp registers the address that will count as used through the
            // server URL the constructor stored.
            using var app = new AppSession();
            app.SignUp("used@example.com");
            Returning(app);
            app.Phone.Tap(TalsaliaResources.SignupButtonText);
            // Typed once; the password stays in place while the e-mail is retried below.
            app.Phone.Type("PasswordEntry", "Secret123");

            // No domain after the @, so the app's own format check refuses it before anything is
            // sent.
            app.Phone.Type("EmailEntry", "anna@");
            app.Phone.Tap(TalsaliaResources.NextButtonText);
            Assert.Contains(TalsaliaResources.ValidationMessageEmailIsInvalid, app.Screen);
            // Well-formed but already registered: the server refuses it and the phone stays on the
            // start page.
            app.Phone.Type("EmailEntry", "used@example.com");
            app.Phone.Tap(TalsaliaResources.NextButtonText);
            Assert.Contains(ServerErrorMessages.GetLocalizedMessage(ServerErrorMessages.ERROR_CODE_EMAIL_DUPLICATE), app.Screen);
            Assert.Contains("== SignupStartPage", app.Screen);

            app.Phone.Type("EmailEntry", "anna@example.com");
            app.Phone.Tap(TalsaliaResources.NextButtonText);
            // Only the phone number is filled in, so the empty names keep the details page open
            // with the required-field message.
            app.Phone.Type("PhoneNumberEntry", "+36 30 555 1234");
            app.Phone.Tap(TalsaliaResources.NextButtonText);
            Assert.Contains("== SignupDetailsPage", app.Screen);
            Assert.Contains(TalsaliaResources.ValidationMessageRequired, app.Screen);

            app.Phone.Type("FirstNameEntry", "Anna");
            app.Phone.Type("LastNameEntry", "Kovacs");
            app.Phone.Tap(TalsaliaResources.NextButtonText);
            // The first tap leaves the details page; the second tries to register without
            // accepting anything, which shows both the terms and the privacy messages.
            app.Phone.Tap(TalsaliaResources.NextButtonText);
            Assert.Contains("== SignupPermissionsPage", app.Screen);
            Assert.Contains(TalsaliaResources.ValidationMessageTos, app.Screen);
            Assert.Contains(TalsaliaResources.ValidationMessagePrivacyPolicy, app.Screen);
            // None of the refused steps registered anything.
            Assert.False(Server(new ProfileService().IsEmailAddressInUse("anna@example.com")));
        }

        [Fact]
        public void B2_SignUpWithFacebookRegistersTheFacebookAccountAfterARefusedSignIn()
        {
            using var app = Returning(new AppSession());
            app.Phone.Tap(TalsaliaResources.SignupButtonText);
            app.Phone.Tap(TalsaliaResources.SignUpWithFacebookButtonText);
            // A redirect that carries an error instead of a token makes the app show the Facebook
            // error alert.
            app.Phone.OpenLink("fb000000000000000://authorize#error=access_denied");
            Assert.Contains(TalsaliaResources.FacebookErrorText, app.Screen);
            app.Phone.Answer("OK");

            app.Phone.Tap(TalsaliaResources.SignUpWithFacebookButtonText);
            // The sign-in address the app opened must name the app's redirect scheme, URL-encoded,
            // as its redirect_uri.
            Assert.Contains("redirect_uri=fb000000000000000%3A%2F%2Fauthorize", app.Phone.Opened.Last());
            app.Phone.OpenLink(FacebookRedirect);
            Assert.Contains("== SignupDetailsPage", app.Screen);
            // The e-mail address comes from the Facebook profile and is shown disabled, so only
            // the phone number is typed in.
            Assert.Contains("fanni.bokor@example.com (disabled)", app.Screen);
            app.Phone.Type("PhoneNumberEntry", "+36 30 555 9999");
            app.Phone.Tap(TalsaliaResources.NextButtonText);
            app.Phone.Toggle(TalsaliaResources.SignupAcceptEverythingLabelText);
            app.Phone.Tap(TalsaliaResources.NextButtonText);
            app.Phone.Answer("OK");

            Assert.Contains("== VerifyMobilePage", app.Screen);
            Assert.Equal("facebook", Settings.UserOAuthProvider);
            // Logging in with Facebook id 10001 on the server returns the user the app just
            // registered.
            Assert.Equal(Settings.UserId, Server(new CredentialService().FacebookLoginAsync("10001")).User.UserId);
        }

        [Theory]
        [InlineData(" anna.k@mail.example.hu ", true)]
        [InlineData("anna@example", false)]
        [InlineData("anna kovacs@example.com", false)]
        [InlineData("anna@@example.com", false)]
        [InlineData("@example.com", false)]
        public void SignupTakesAnEmailWithANameAnAtAndADottedDomain(string email, bool valid)
        {
            // The first case passes despite the surrounding spaces; the others fail for a domain
            // with no dot, a space in the name, a doubled @, and an empty name.
            Assert.Equal(valid, ValidatorHelper.IsValidEmail(email));
        }

        [Theory]
        [InlineData("06-30/123 (4567)", true)]
        [InlineData("+36", false)]
        [InlineData("+36 30 123 4567 8901 2", false)]
        [InlineData("+36 30 12a 4567", false)]
        public void SignupTakesAPhoneNumberOfSevenToFifteenGroupedDigits(string number, bool valid)
        {
            // Separators are ignored and digits counted: "06-30/123 (4567)" has 11 and passes,
            // "+36" has 2, the long number has 16, and "12a" holds a letter.
            Assert.Equal(valid, ValidatorHelper.IsValidPhoneNumber(number));
        }

        [Fact]
        public void B3_LogInShowsTheErrorForAWrongPasswordThenOpensTheMainPageAndRegistersWithTheHub()
        {
            using var app = new AppSession();
            var (userId, _) = app.SignUp("anna@example.com", "Secret123");
            Returning(app);
            app.Phone.Tap(TalsaliaResources.LoginButtonText);
            app.Phone.Type("LoginEntry", "anna@example.com");

            app.Phone.Type("PasswordEntry", "wrong");
            app.Phone.Tap(TalsaliaResources.LoginButtonText);
            Assert.Contains(ServerErrorMessages.GetLocalizedMessage(ServerErrorMessages.ERROR_CODE_AUTHENTICATION_FAILURE), app.Screen);
            // A failed login registers nothing with the hub.
            Assert.Empty(NotificationHub.Registrations);

            app.Phone.Type("PasswordEntry", "Secret123");
            app.Phone.Tap(TalsaliaResources.LoginButtonText);
            Assert.Contains("== SearchOnMapPage", app.Screen);
            Assert.Equal(userId, Settings.UserId);
            Assert.Equal("userId:" + userId, NotificationHub.Registrations.Single().Tags.Single());
        }

        [Fact]
        public void B3_LogInWithFacebookRefusesAnUnregisteredAccountThenOpensTheMainPage()
        {
            using var app = Returning(new AppSession());
            app.Phone.Tap(TalsaliaResources.LoginButtonText);

            app.Phone.Tap(TalsaliaResources.LoginWithFacebookButtonText);
            app.Phone.OpenLink(FacebookRedirect);
            // The token is valid, but no account carries this Facebook id yet, so the server
            // refuses the login.
            Assert.Contains(Resource.ServerErrorMessages.NotRegisteredOAuthUserErrorText, app.Screen);

            // Registers the Facebook account directly on the server, with the same OAuth id and
            // token that the redirect carries.
            var user = Server(new ProfileService().RegisterOAuthUserAsync(new RegistrationRequestDto
            {
                Email = "fanni@example.com", FirstName = "Fanni", LastName = "Bokor", PhoneNumber = "+36 30 555 9999",
                OAuthProvider = "facebook", OAuthUserId = "10001", AccessToken = "fb-10001", Language = "en",
            }));
            app.Phone.Tap(TalsaliaResources.LoginWithFacebookButtonText);
            app.Phone.OpenLink(FacebookRedirect);

            Assert.Contains("== SearchOnMapPage", app.Screen);
            Assert.Equal(user.UserId, Settings.UserId);
            Assert.Equal("10001", Settings.UserOAuthId);
        }

        [Fact]
        public void B4_ResetPasswordRefusesAnUnknownAddressThenConfirmsAndReturnsToLogin()
        {
            using var app = new AppSession();
            app.SignUp("anna@example.com");
            Returning(app);
            app.Phone.Tap(TalsaliaResources.LoginButtonText);
            app.Phone.Tap(TalsaliaResources.ForgotPasswordLabelText);

            // This entry is found by its placeholder text rather than by an entry name.
            app.Phone.Type(TalsaliaResources.EmailPlaceholderResetPassword, "nobody@example.com");
            app.Phone.Tap(TalsaliaResources.ResetPasswordButtonText);
            Assert.Contains(TalsaliaResources.PasswordResetErrorText, app.Screen);

            app.Phone.Type(TalsaliaResources.EmailPlaceholderResetPassword, "anna@example.com");
            app.Phone.Tap(TalsaliaResources.ResetPasswordButtonText);
            Assert.Contains(TalsaliaResources.PasswordResetSuccessMessage, app.Screen);
            // Dismissing the success alert returns to the login page.
            app.Phone.Answer("OK");

            Assert.Contains("== LoginPage", app.Screen);
        }

        [Fact]
        public void A4_NewTermsMustBeAcceptedBeforeTheMap()
        {
            using var app = new AppSession();
            (Settings.UserId, Settings.SessionTicket) = app.SignUp();
            // This debug call makes the stored user's accepted terms out of date, which sends the
            // launch to the acceptance page.
            using (var http = new HttpClient())
                Server(http.PostAsync(app.ServerUrl + "debug/terms", null));

            app.Launch();
            Assert.Contains("== AcceptLatestTOSAndPrivacyPolicyPage", app.Screen);
            // Back does not leave the page, so the terms cannot be skipped.
            app.Phone.Back();
            Assert.Contains("== AcceptLatestTOSAndPrivacyPolicyPage", app.Screen);
            app.Phone.Tap(TalsaliaResources.AcceptButtonText);

            Assert.Contains("== SearchOnMapPage", app.Screen);
            // Each Status call is a separate server request.
            Assert.False(Status().IsTOSNotAccepted || Status().IsPrivacyPolicyNotAccepted);
        }

        [Fact]
        public void B5_VerifyMobileRefusesAWrongCodeSendsANewOneTakesANewNumberAndTheRightCode()
        {
            using var app = new AppSession();
            (Settings.UserId, Settings.SessionTicket) = app.SignUp("anna@example.com", verifyPhone: false);
            app.Launch();
            Assert.Contains("== VerifyMobilePage", app.Screen);

            void Code(string code)
            {
                // Fills the four boxes Char01 to Char04, one character each, so the code must have
                // at least four characters.
                for (int i = 0; i < 4; i++)
                    app.Phone.Type($"Char0{i + 1}", code[i].ToString());
                app.Phone.Tap(TalsaliaResources.NextButtonText);
            }
            // Picks a code that cannot match: 0000, or 1111 when the real code happens to be 0000.
            Code(app.SmsCode("anna@example.com") == "0000" ? "1111" : "0000");
            Assert.Contains(TalsaliaResources.InvalidPhoneVerificationCode, app.Screen);
            app.Phone.Answer("OK");
            app.Phone.Tap(TalsaliaResources.RequestNewValidationCodeButtonText);
            Assert.Contains(TalsaliaResources.ValidationTextMessageSuccessfullySent, app.Screen);
            app.Phone.Answer("OK");

            app.Phone.Tap(TalsaliaResources.ChangeMobileNumberButtonText);
            app.Phone.Type(TalsaliaResources.NewPhoneNumberLabelText, "+36 30 777 8888");
            app.Phone.Tap(TalsaliaResources.SaveButtonText);
            app.Phone.Answer("OK");
            Assert.Contains("+36 30 777 8888", app.Screen);
            // Asked after the number change, so the code is the one the server most recently
            // texted for this address.
            Code(app.SmsCode("anna@example.com"));

            Assert.Contains("== AddCreditCardPage", app.Screen);
            var status = Status();
            Assert.True(status.IsPhoneValidated);
            Assert.Equal("+36 30 777 8888", status.PhoneNumber);
        }

        [Fact]
        public void B6_TheMapsPanelOpensTheCardPageWhoseSkipClosesItAndWhoseFormRegistersAValidCard()
        {
            using var app = new AppSession();
            (Settings.UserId, Settings.SessionTicket) = app.SignUp();
            app.Launch();

            // A user without a card sees this panel on the map; it opens the card page.
            app.Phone.Tap(TalsaliaResources.CompleteRegistrationText);
            Assert.Contains("== AddCreditCardPage", app.Screen);
            app.Phone.Tap(TalsaliaResources.SkipButtonText);
            // The confirmation is answered with its Skip button.
            app.Phone.Answer(TalsaliaResources.SkipButtonText);
            Assert.Contains("== SearchOnMapPage", app.Screen);

            void Card(string number)
            {
                app.Phone.Tap(TalsaliaResources.CompleteRegistrationText);
                app.Phone.Submit(new Dictionary<string, string> { ["cardNumber"] = number, ["owner"] = "Test Driver", ["month"] = "12", ["year"] = "2030", ["cvc"] = "123" });
                // The card page closes back to the map whether or not the card was accepted.
                Assert.Contains("== SearchOnMapPage", app.Screen);
            }
            Card("4111 1111 1111 1112"); // fails the check digit: the bank refuses it
            Assert.False(Status().HasValidOrPendingBankCard);
            Card("4111 1111 1111 1111");
            // Under the Luhn check digit, this number's digits sum to 30, a multiple of 10, while
            // the refused number's sum to 31.
            Assert.True(Status().HasValidOrPendingBankCard);
        }

        [Fact]
        public void B7_LogOutRemovesTheHubRegistrationAndTheUser()
        {
            using var app = new AppSession();
            (Settings.UserId, Settings.SessionTicket) = app.SignUp();
            Settings.ShowOnBoarding = false; // a returning user: the onboarding was seen
            app.Launch();
            // Launching with a stored ticket signs the user in and registers with the hub once.
            Assert.Single(NotificationHub.Registrations);

            app.Phone.Tap("menu");
            app.Phone.Tap(TalsaliaResources.SettingsMainPageTitle);
            app.Phone.Tap(TalsaliaResources.LogoutMenuItemText);
            app.Phone.Answer(TalsaliaResources.LogoutMenuItemText);

            Assert.Contains("== SignupOrLoginPage", app.Screen);
            Assert.Empty(NotificationHub.Registrations);
            // Logging out clears both the ticket and the user id from Settings.
            Assert.Null(Settings.SessionTicket);
            Assert.Null(Settings.UserId);
        }
    }
}
