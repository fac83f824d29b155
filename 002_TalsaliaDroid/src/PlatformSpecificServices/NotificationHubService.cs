using System;
using System.Threading.Tasks;
using Android.Util;
using Firebase.Iid;
using Microsoft.AppCenter.Crashes;
using Talsalia.Service.Interface;
using WindowsAzure.Messaging;
using Xamarin.Forms;

[assembly: Dependency(typeof(Talsalia.Droid.PlatformSpecificServices.NotificationHubService))]
namespace Talsalia.Droid.PlatformSpecificServices
{
    /// <summary>
    /// Registers the device's FCM token with the Azure notification hub, tagged with the Talsalia
    /// user id, so that user's pushes reach this device. The hub calls block, so they run off the
    /// calling thread.
    /// </summary>
    public class NotificationHubService : INotificationHubService
    {
        public const string TAG = "NotificationHubService";

        private const string NotificationHubName = "YOUR_NOTIFICATION_HUB_NAME";
        private const string ListenConnectionString = "Endpoint=sb://YOUR_NAMESPACE.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=YOUR_LISTEN_KEY";

        public Task<bool> RegisterAsync(string talsaliaUserId)
        {
            return Task.Run(() => RegisterSync(talsaliaUserId, FirebaseInstanceId.Instance.Token));
        }

        public Task UnRegisterAsync(string talsaliaUserId)
        {
            return Task.Run(() => UnRegisterSync(FirebaseInstanceId.Instance.Token));
        }

        /// <summary>
        /// False when there is no token yet or the hub refuses; the error is logged and reported,
        /// not thrown.
        /// </summary>
        public static bool RegisterSync(string talsaliaUserId, string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                Log.Info(TAG, "No FCM token yet, the device is not registered.");
                return false;
            }

            try
            {
                var hub = new NotificationHub(NotificationHubName, ListenConnectionString, Android.App.Application.Context);
                var registration = hub.Register(token, $"userId:{talsaliaUserId}");
                Log.Debug(TAG, $"Device registered for user {talsaliaUserId}: {registration.RegistrationId}");
                return true;
            }
            catch (Exception e)
            {
                Log.Error(TAG, $"Failed to register the device! Ex: {e}");
                Crashes.TrackError(e);
                return false;
            }
        }

        private static void UnRegisterSync(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
                return;

            try
            {
                var hub = new NotificationHub(NotificationHubName, ListenConnectionString, Android.App.Application.Context);
                hub.UnregisterAll(token);
            }
            catch (Exception e)
            {
                Log.Error(TAG, $"Failed to unregister the device! Ex: {e}");
                Crashes.TrackError(e);
            }
        }
    }
}
