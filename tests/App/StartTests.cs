/*
 * Checks how the app starts up: with the server down, with forced and optional updates, and with a
 * stored ticket that is valid or not; the last test checks that Back on a root page closes the
 * app.
 */
using System.Linq;
using Talsalia.Helpers;
using Talsalia.Resource;
using Xunit;

namespace Talsalia.Tests.StartUp
{
    /// <summary>Start-up jobs (A1, A2, A3, A6): the app booted through MainActivity against the stand-in server.</summary>
    public class StartTests
    {
        [Fact]
        public void A1_ServerDownShowsServerUnavailableAndRetryReachesSignupOrLoginOnceItIsUp()
        {
            using var app = new AppSession(serverUp: false).Launch();
            Assert.Contains("== ServerUnavailablePage", app.Screen);

            // The server starts on the same URL the app was given, so Retry reaches it.
            app.StartServer();
            app.Phone.Tap(TalsaliaResources.RetryButtonText);
            // The settings file is fresh, so the onboarding slides show first.
            Assert.Contains("== OnBoardingPage", app.Screen);
            app.Phone.Tap(TalsaliaResources.CloseCommandText);

            Assert.Contains("== SignupOrLoginPage", app.Screen);
        }

        [Fact]
        public void A2_AMinimumVersionAboveTheAppsForcesTheUpdateAndOpensTheStore()
        {
            using var app = new AppSession(server: s => s.MinVersion = "99.0").Launch();
            Assert.Contains(TalsaliaResources.MustUpdateConfirmationText, app.Screen);

            app.Phone.Answer("OK");

            // Confirming opens the store link the server supplies, and the app stays on the splash
            // page.
            Assert.Equal(app.ServerUrl + "store/android", app.Phone.Opened.Single());
            Assert.Contains("== SplashPage", app.Screen);
        }

        [Fact]
        public void A2_ANewerOptionalVersionAsksAndCancelCarriesOn()
        {
            using var app = new AppSession(server: s => s.CurrentVersion = "99.0");
            Settings.ShowOnBoarding = false; // a returning user: the onboarding was seen
            app.Launch();
            Assert.Contains(TalsaliaResources.OptionalUpdateConfirmationText, app.Screen);

            app.Phone.Answer(TalsaliaResources.CancelButtonText);

            Assert.Contains("== SignupOrLoginPage", app.Screen);
            // Cancelling opens no link.
            Assert.Empty(app.Phone.Opened);
        }

        [Fact]
        public void A3_AStoredValidTicketOpensTheMainPage()
        {
            using var app = new AppSession();
            (Settings.UserId, Settings.SessionTicket) = app.SignUp();

            app.Launch();

            Assert.Contains("== SearchOnMapPage", app.Screen);
        }

        [Fact]
        public void A3_AnInvalidTicketIsClearedAndSignupOrLoginShows()
        {
            using var app = new AppSession();
            // A ticket the server does not know; start-up clears it instead of opening the map.
            Settings.SessionTicket = "expired-ticket";
            Settings.ShowOnBoarding = false; // a returning user: the onboarding was seen

            app.Launch();

            Assert.Contains("== SignupOrLoginPage", app.Screen);
            Assert.Null(Settings.SessionTicket);
        }

        [Fact]
        public void A6_BackOnARootPageAsksAndClosesTheApp()
        {
            using var app = new AppSession();
            (Settings.UserId, Settings.SessionTicket) = app.SignUp();
            app.Launch();

            app.Phone.Back();
            Assert.Contains(TalsaliaResources.ConfirmExitApplicationText, app.Screen);
            app.Phone.Answer("OK");

            // Answering OK closes the app, which leaves the foreground.
            Assert.Contains("app closed", app.Screen);
            Assert.False(app.Phone.IsForeground);
        }
    }
}
