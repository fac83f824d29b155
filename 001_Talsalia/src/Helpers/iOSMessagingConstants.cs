/*
 * Holds two compile-time strings: an endpoint connection string with a shared access key name and
 * key, and a notification hub name.
 */
namespace Talsalia.Helpers {
    public class iOSMessagingConstants {
        public const string ListenConnectionString = "Endpoint=sb://notification-namespace.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=YOUR_SHARED_ACCESS_KEY";
        public const string NotificationHubName = "YOUR_NOTIFICATION_HUB_NAME";
    }
}
