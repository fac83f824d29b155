/*
 * Handles a VIEW intent from the browser that matches the custom scheme, host localhost or
 * authorize, and path /. It passes the full URI to the static authenticator, brings MainActivity
 * back to the front and finishes itself. NoHistory keeps this activity out of the back stack.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace Talsalia.Droid
{
    [Activity(Label = "OAuth2CustomUrlSchemeInterceptor",
        Exported = true,
        NoHistory = true,
        LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataSchemes = new[] { "fb000000000000000" },
        DataPaths = new[] { "/" },
        DataHosts = new[] { "localhost", "authorize" },
        AutoVerify = true)]
    public class OAuth2CustomUrlSchemeInterceptor : Activity
    {
        public static readonly string TAG = "OAuth2CustomUrlSchemeInterceptor";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var uri = new System.Uri(Intent.Data.ToString());

            // Send the URI to the authenticator for handling
            Talsalia.Helpers.AuthenticationState.Authenticator.OnPageLoading(uri);

            var intent = new Intent(this, typeof(MainActivity));
            // ClearTop with SingleTop reuses a running MainActivity instead of stacking a new one
            // on top of it.
            intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            StartActivity(intent);
            Finish();
        }
    }
}
