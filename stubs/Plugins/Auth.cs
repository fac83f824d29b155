// Stand-in for the Xamarin.Auth NuGet package (a sign-in service), which is not served here: a plain
// OAuth 2 implicit-grant client. OAuthLoginPresenter.Login opens the authorize address on the device
// through Device.OpenUri and remembers the authenticator in OAuthLoginPresenter.Current; when the
// redirect address comes back (WebAuthenticator.OnPageLoading), an access_token completes the sign-in
// and an error= raises Error. OAuth2Request sends a real HTTP request carrying the access token.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Auth
{
    public delegate Task<string> GetUsernameAsyncFunc(IDictionary<string, string> accountProperties);

    public class Account
    {
        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = new Dictionary<string, string>(properties);
        }

        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account) => Account = account;

        public Account Account { get; }
        public bool IsAuthenticated => Account != null;
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message) => Message = message;

        public string Message { get; }
    }

    public abstract class Authenticator
    {
        /// <summary>
        /// Title and AllowCancel are only kept here. No sign-in screen is shown for them to set a
        /// title or a cancel button on, as the library's own sign-in page does.
        /// </summary>
        public string Title { get; set; }
        public bool AllowCancel { get; set; }
        public bool HasCompleted { get; private set; }

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        public void OnSucceeded(Account account)
        {
            if (HasCompleted)
                return;
            HasCompleted = true;
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        }

        public void OnError(string message) => Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
    }

    public abstract class WebAuthenticator : Authenticator
    {
        public bool ClearCookiesBeforeLogin { get; set; }

        public abstract Uri GetInitialUrl();

        /// <summary>Called with every address the sign-in browser loads; the redirect ends the sign-in.</summary>
        public abstract void OnPageLoading(Uri url);
    }

    public class OAuth2Authenticator : WebAuthenticator
    {
        readonly string clientId;
        readonly string scope;
        readonly Uri authorizeUrl;
        readonly Uri redirectUrl;
        readonly GetUsernameAsyncFunc getUsernameAsync;
        readonly string requestState = Guid.NewGuid().ToString("N");

        /// <summary>
        /// isUsingNativeUI is ignored in this stub. In Xamarin.Auth it chooses between the system
        /// browser and an embedded web view for the sign-in.
        /// </summary>
        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            this.clientId = clientId;
            this.scope = scope;
            this.authorizeUrl = authorizeUrl;
            this.redirectUrl = redirectUrl;
            this.getUsernameAsync = getUsernameAsync;
        }

        public override Uri GetInitialUrl()
        {
            var query = "client_id=" + Uri.EscapeDataString(clientId)
                + "&redirect_uri=" + Uri.EscapeDataString(redirectUrl.AbsoluteUri)
                + "&response_type=token"
                + "&scope=" + Uri.EscapeDataString(scope)
                + "&state=" + requestState;
            var url = authorizeUrl.AbsoluteUri;
            return new Uri(url + (url.Contains("?") ? "&" : "?") + query);
        }

        public override async void OnPageLoading(Uri url)
        {
            if (HasCompleted || !IsRedirect(url))
                return;

            var values = Decode(url.Query).Concat(Decode(url.Fragment))
                .GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.Last().Value);

            if (values.TryGetValue("state", out var state) && state != requestState)
                OnError("Invalid state from server. Possible forgery!");
            else if (values.ContainsKey("error"))
                OnError(values.TryGetValue("error_description", out var description) ? description : values["error"]);
            else if (values.ContainsKey("access_token"))
                OnSucceeded(new Account(getUsernameAsync == null ? string.Empty : await getUsernameAsync(values), values));
            else
                OnError("Expected access_token in access token response, but did not receive one.");
        }

        bool IsRedirect(Uri url) =>
            string.Equals(url.Scheme, redirectUrl.Scheme, StringComparison.OrdinalIgnoreCase)
            && string.Equals(url.Host, redirectUrl.Host, StringComparison.OrdinalIgnoreCase)
            && url.AbsolutePath.TrimEnd('/') == redirectUrl.AbsolutePath.TrimEnd('/');

        static IEnumerable<KeyValuePair<string, string>> Decode(string part) =>
            part.TrimStart('?', '#').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .Select(p => new KeyValuePair<string, string>(Uri.UnescapeDataString(p[0]), p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : string.Empty));
    }

    public class Response
    {
        readonly string text;

        public Response(string text) => this.text = text;

        public string GetResponseText() => text;
    }

    public class Request
    {
        static readonly HttpClient client = new HttpClient();

        public Request(string method, Uri url, IDictionary<string, string> parameters = null, Account account = null)
        {
            Method = method;
            Url = url;
            Parameters = parameters ?? new Dictionary<string, string>();
            Account = account;
        }

        public string Method { get; }
        public Uri Url { get; }
        public IDictionary<string, string> Parameters { get; }
        public Account Account { get; }

        /// <summary>GET sends the parameters in the query string, any other method as a form body.</summary>
        public virtual async Task<Response> GetResponseAsync()
        {
            var url = Url.AbsoluteUri;
            var isGet = string.Equals(Method, "GET", StringComparison.OrdinalIgnoreCase);
            if (isGet && Parameters.Count > 0)
                url += (url.Contains("?") ? "&" : "?") + string.Join("&", Parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));

            using (var message = new HttpRequestMessage(new HttpMethod(Method), PrepareUrl(new Uri(url))))
            {
                if (!isGet)
                    message.Content = new FormUrlEncodedContent(Parameters);
                using (var response = await client.SendAsync(message))
                {
                    return new Response(await response.Content.ReadAsStringAsync());
                }
            }
        }

        protected virtual Uri PrepareUrl(Uri url) => url;
    }

    public class OAuth2Request : Request
    {
        public OAuth2Request(string method, Uri url, IDictionary<string, string> parameters, Account account)
            : base(method, url, parameters, account)
        {
        }

        /// <summary>Adds the account's access_token to the address, as the OAuth 2 bearer query parameter.</summary>
        protected override Uri PrepareUrl(Uri url)
        {
            if (Account == null || !Account.Properties.TryGetValue("access_token", out var token))
                throw new ArgumentException("OAuth2 account does not have an access_token.");
            var address = url.AbsoluteUri;
            return new Uri(address + (address.Contains("?") ? "&" : "?") + "access_token=" + Uri.EscapeDataString(token));
        }
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        /// <summary>The sign-in in progress, which the redirect back to the app completes.</summary>
        public static WebAuthenticator Current { get; private set; }

        public void Login(Authenticator authenticator)
        {
            var webAuthenticator = (WebAuthenticator)authenticator;
            Current = webAuthenticator;
            // The sign-in is only opened through Device.OpenUri, unlike Xamarin.Auth, whose
            // presenter shows the authenticator's own sign-in UI. Current is kept so that the
            // redirect address can be handed to its OnPageLoading.
            Device.OpenUri(webAuthenticator.GetInitialUrl());
        }
    }
}
