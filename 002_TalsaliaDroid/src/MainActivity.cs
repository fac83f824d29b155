using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Talsalia.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Talsalia.Droid
{
    /// <summary>
    /// The start: hosts the Xamarin.Forms app. SingleTop keeps one instance, so a link, a
    /// notification tap or the sign-in redirect reaches the running activity through OnNewIntent.
    /// A link's id is stored for App.ProcessGuestReservation and App.ProcessCompanyInvitation,
    /// which read it after start and after resume.
    /// </summary>
    [Activity(Label = "Talsalia",
        Icon = "@drawable/icon",
        MainLauncher = true,
        Exported = true,
        LaunchMode = LaunchMode.SingleTop)]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataSchemes = new[] { "https" },
        DataHosts = new[] { "app.example" },
        DataPaths = new[] { "/" + DeepLinkCommands.Reservation, "/" + DeepLinkCommands.AcceptInvitation },
        AutoVerify = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        public const string TAG = "MainActivity";

        // The user's language is applied to every context the activity is made with.
        protected override void AttachBaseContext(Context @base)
        {
            var language = Settings.UserLanguage;
            base.AttachBaseContext(string.IsNullOrWhiteSpace(language) ? @base : LocaleManager.UpdateResources(@base, language));
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);

            StoreDeepLink(Intent);

            LoadApplication(new App());
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            Intent = intent;

            StoreDeepLink(intent);
        }

        /// <summary>
        /// https://app.example/reservation?id=... holds a guest reservation,
        /// https://app.example/acceptinvitation?code=... a company invitation. Other intents (the
        /// launcher, a notification tap, the sign-in redirect) carry no link and change nothing.
        /// </summary>
        private static void StoreDeepLink(Intent intent)
        {
            if (intent?.Action != Intent.ActionView || intent.Data == null)
                return;

            switch (intent.Data.Path?.Trim('/').ToLowerInvariant())
            {
                case DeepLinkCommands.Reservation:
                    Settings.GuestReservationId = intent.Data.GetQueryParameter("id");
                    break;
                case DeepLinkCommands.AcceptInvitation:
                    Settings.CompanyMembershipAcceptanceCode = intent.Data.GetQueryParameter("code");
                    break;
            }

            Android.Util.Log.Info(TAG, $"Deep link received: {intent.Data}");
        }
    }
}
