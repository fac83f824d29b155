/*
 * Checks which credential saved in Settings CredentialService.AutoLoginAsync replays, and how
 * IsValidTicketAsync answers. xUnit builds a new instance for every test, so the constructor
 * clears the saved personal info before each one; each test then saves exactly the credentials it
 * is about and registers its own driver through the fixture.
 */
using System.Threading.Tasks;
using Talsalia.Helpers;
using Talsalia.Service;
using Xunit;

namespace Talsalia.Tests.Services
{
    /// <summary>Which saved credential the automatic login replays, and how a ticket is checked.</summary>
    [Collection("server")]
    public class CredentialServiceTests
    {
        readonly ServerFixture _server;

        public CredentialServiceTests(ServerFixture server)
        {
            _server = server;
            // Without clearing, credentials left by an earlier test could be the ones replayed.
            Settings.CleanPersonalInfo();
        }

        [Fact]
        public async Task AutoLoginReplaysTheSavedPasswordBeforeAnOAuthAccount()
        {
            var (email, registration) = await _server.RegisterAsync();
            Settings.UserLogin = email;
            Settings.UserPassword = "secret";
            Settings.UserOAuthProvider = "facebook";
            // The OAuth id belongs to no account, so a successful login with the registered user
            // proves the password was tried first.
            Settings.UserOAuthId = "no-such-facebook-user";

            var result = await new CredentialService().AutoLoginAsync();

            Assert.False(string.IsNullOrWhiteSpace(result.Ticket));
            Assert.Equal(registration.UserId, result.User.UserId);
        }

        [Fact]
        public async Task AutoLoginReplaysTheSavedFacebookAccount()
        {
            // A new id each run keeps the registration from clashing with an earlier account.
            var facebookId = "fb-user-" + System.Guid.NewGuid().ToString("N");
            var (_, registration) = await _server.RegisterAsync("facebook", facebookId);
            Settings.UserOAuthProvider = "facebook";
            Settings.UserOAuthId = facebookId;

            var result = await new CredentialService().AutoLoginAsync();

            Assert.Equal(registration.UserId, result.User.UserId);
        }

        [Fact]
        public async Task AutoLoginSendsTheSavedAppleTokenAsAnAutomaticLogin()
        {
            var appleId = "apple-user-" + System.Guid.NewGuid().ToString("N");
            var (_, registration) = await _server.RegisterAsync("apple", appleId);
            Settings.UserOAuthProvider = "apple";
            Settings.UserOAuthId = appleId;

            // The access token from registration is saved as the one an automatic login sends.
            Settings.UserOAuthToken = registration.AccessToken;
            var result = await new CredentialService().AutoLoginAsync();
            Assert.Equal(registration.UserId, result.User.UserId);

            // Only an automatic login is held to the saved token; a sign-in would take any code.
            Settings.UserOAuthToken = "not-the-saved-token";
            result = await new CredentialService().AutoLoginAsync();
            // With the wrong token no ticket is issued and the error code reports an
            // authentication failure.
            Assert.True(string.IsNullOrEmpty(result.Ticket));
            Assert.Equal(ServerErrorMessages.ERROR_CODE_AUTHENTICATION_FAILURE, result.ErrorCode);
        }

        [Fact]
        public async Task AutoLoginWithNothingSavedGivesNoResult()
        {
            // With nothing saved there is no login attempt, and the result is null rather than a
            // failed result.
            Assert.Null(await new CredentialService().AutoLoginAsync());
        }

        [Fact]
        public async Task TicketCheckAnswersTheServersVerdict()
        {
            var (_, registration) = await _server.RegisterAsync();
            var credentials = new CredentialService();

            Assert.True(await credentials.IsValidTicketAsync(registration.Ticket));
            // An unknown ticket is reported as not valid.
            Assert.False(await credentials.IsValidTicketAsync("unknown-ticket"));
        }
    }
}
