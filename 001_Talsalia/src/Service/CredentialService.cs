using System.Collections.Generic;
using System.Threading.Tasks;
using Talsalia.Helpers;
using Talsalia.Service.Dto;
using Talsalia.Service.Interface;
using Uri = System.Uri;

namespace Talsalia.Service
{
    /// <summary>
    /// Client for the sign-in endpoints. None of these calls is user-bound: they are how a ticket
    /// is obtained or checked in the first place. A failed login comes back as a result with an
    /// empty ticket and an error code.
    /// </summary>
    public class CredentialService : BaseService, ICredentialService
    {
        Uri _baseUri = new Uri(Settings.ServerUrl);

        /// <summary>
        /// Replays the credential saved at the last login: e-mail and password first, else the
        /// Facebook or Apple account. Returns null when nothing is saved.
        /// </summary>
        public async Task<AuthResultDto> AutoLoginAsync()
        {
            if (!string.IsNullOrEmpty(Settings.UserLogin) && !string.IsNullOrEmpty(Settings.UserPassword))
            {
                return await LoginAsync(Settings.UserLogin, Settings.UserPassword);
            }

            if (!string.IsNullOrEmpty(Settings.UserOAuthId))
            {
                switch (Settings.UserOAuthProvider)
                {
                    case "facebook":
                        return await FacebookLoginAsync(Settings.UserOAuthId);
                    case "apple":
                        return await AppleLoginAsync(Settings.UserOAuthId, Settings.UserOAuthToken, true);
                }
            }

            return null;
        }

        public async Task<AuthResultDto> LoginAsync(string userName, string password)
        {
            var requestUri = new Uri(_baseUri, "/rest/login");

            var values = new Dictionary<string, string>
            {
                { "email", userName },
                { "password", password },
            };

            return await PostAsync<AuthResultDto>(requestUri, values);
        }

        public async Task<AuthResultDto> FacebookLoginAsync(string userId)
        {
            var requestUri = new Uri(_baseUri, "/rest/login/facebook");

            var values = new Dictionary<string, string>
            {
                { "oauthUserId", userId },
            };

            return await PostAsync<AuthResultDto>(requestUri, values);
        }

        /// <summary>
        /// At sign-in accessToken is Apple's authorization code; on auto-login it is the access
        /// token the server returned then (Settings.UserOAuthToken).
        /// </summary>
        public async Task<AuthResultDto> AppleLoginAsync(string userId, string accessToken, bool autoLogin)
        {
            var requestUri = new Uri(_baseUri, "/rest/login/apple");

            var values = new Dictionary<string, string>
            {
                { "oauthUserId", userId },
                { "accessToken", accessToken },
                { "autoLogin", autoLogin.ToString() },
            };

            return await PostAsync<AuthResultDto>(requestUri, values);
        }

        public async Task<bool> IsValidTicketAsync(string ticket)
        {
            var requestUri = new Uri(_baseUri, "/rest/checkTicket");

            var values = new Dictionary<string, string>
            {
                { "ticket", ticket },
            };

            return await PostAsync<bool>(requestUri, values);
        }

        public async Task<bool> IsValidAccessTokenAsync(string providerId, string userId, string accessToken)
        {
            var requestUri = new Uri(_baseUri, "/rest/checkAccessToken");

            var values = new Dictionary<string, string>
            {
                { "providerId", providerId },
                { "userId", userId },
                { "accessToken", accessToken },
            };

            return await PostAsync<bool>(requestUri, values);
        }
    }
}
