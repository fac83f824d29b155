// Stand-in for Azure Notification Hubs' Android client (Xamarin.Azure.NotificationHubs.Android,
// WindowsAzure.Messaging): the hub keeps the device registrations (FCM token and tags) in a static
// list that tests read, and the phone's screen shows each change.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;

namespace WindowsAzure.Messaging
{
    public class Registration : Java.Lang.Object
    {
        public string NotificationHubPath { get; internal set; }
        public string RegistrationId { get; internal set; }
        public string PNSHandle { get; internal set; }
        public IList<string> Tags { get; internal set; }

        public override string ToString() => $"{PNSHandle} [{string.Join(", ", Tags)}]";
    }

    public class NotificationHub : Java.Lang.Object
    {
        /// <summary>Every registration the hubs hold, across hubs.</summary>
        public static readonly List<Registration> Registrations = new List<Registration>();
        static int ids;

        readonly string path;

        /// <summary>As the client does, a connection string without an endpoint and a key is refused.</summary>
        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            if (string.IsNullOrEmpty(notificationHubPath))
                throw new ArgumentException("notificationHubPath");
            if (connectionString == null || !connectionString.Contains("Endpoint=") || !connectionString.Contains("SharedAccessKey"))
                throw new ArgumentException("connectionString");
            path = notificationHubPath;
        }

        /// <summary>Registers the device's handle with the tags; a handle registered before is updated.</summary>
        public Registration Register(string pnsHandle, params string[] tags)
        {
            if (string.IsNullOrEmpty(pnsHandle))
                throw new ArgumentException("pnsHandle");
            Registration registration;
            lock (Registrations)
            {
                registration = Registrations.FirstOrDefault(r => r.NotificationHubPath == path && r.PNSHandle == pnsHandle)
                    ?? new Registration { NotificationHubPath = path, PNSHandle = pnsHandle, RegistrationId = "reg-" + ++ids };
                registration.Tags = tags.ToList();
                Registrations.Remove(registration);
                Registrations.Add(registration);
            }
            Phone.Current?.Event("hub: registered " + registration);
            return registration;
        }

        /// <summary>Removes every registration of the device's handle.</summary>
        public void UnregisterAll(string pnsHandle)
        {
            lock (Registrations)
                Registrations.RemoveAll(r => r.NotificationHubPath == path && r.PNSHandle == pnsHandle);
            Phone.Current?.Event("hub: unregistered " + pnsHandle);
        }
    }
}
