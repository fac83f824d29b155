/*
 * Listens for Firebase instance ID token refreshes and registers the new token with the
 * notification hub for the signed-in user. OnTokenRefresh reads the current token and hands it to
 * SendTokenToNotificationHub. That method registers it in a background task, or only logs when no
 * user is signed in.
 */
using Android.App;
using Android.Content;
using Android.OS;

using Android.Util;
using AndroidX.Core.App;
using Firebase.Iid;
using GalaSoft.MvvmLight.Messaging;
using Talsalia.Messages;
using Talsalia.Resource;
using System.Diagnostics;
using System.Threading.Tasks;
using Talsalia.Droid.PlatformSpecificServices;
using Xamarin.Forms;
using Talsalia.Helpers;

namespace Talsalia.Droid
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class TalsaliaFirebaseIIdService : FirebaseInstanceIdService
    {
        private const string TAG = "TalsaliaFirebaseIIdService";


        public override void OnTokenRefresh()
        {
            base.OnTokenRefresh();
            // The token is read from FirebaseInstanceId after the base call, not passed in, and is
            // also written to the debug log.
            string refreshedToken = FirebaseInstanceId.Instance.Token;
            Log.Debug(TAG, "FCM token: " + refreshedToken);
            SendTokenToNotificationHub(refreshedToken);
        }

        public void SendTokenToNotificationHub(string token)
        {
            if (!string.IsNullOrWhiteSpace(Settings.UserId))
            {
                Task.Run(() =>
                {
                    NotificationHubService.RegisterSync(Settings.UserId, token);
                });
            } else
            {
                Log.Info(TAG, string.Format("Couldn't upload updated token to Notification Hub. User is not signed in."));
            }
        }
    }
}
