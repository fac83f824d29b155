/*
 * Compile-time constants for Android push notification registration: a sender ID, a listen-level
 * notification hub connection string and the hub name.
 */
namespace Talsalia.Helpers
{
    public class AndroidMessagingConstants
    {
        public const string SenderID = "<sender-id>";
        public const string ListenConnectionString = "Endpoint=sb://notification-namespace.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<shared-access-key>";
        public const string NotificationHubName = "<notification-hub-name>";
    }
}
