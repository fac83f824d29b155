using System.Runtime.CompilerServices;
using Xamarin.Auth;
using Xamarin.Forms;

namespace Talsalia.Helpers {
    /// <summary>
    /// This class helps to separate the authentication process from the UI code(View/ViewModel).
    /// </summary>
    public class AuthenticationState {
        /// <summary>
        /// This is the web authenticator to continue authentication after is has been sent to background.
        /// </summary>
        public static WebAuthenticator Authenticator;
    }
}
