/*
 * Maps the running platform to a push service name: APNS on iOS, GCM on Android, and null on any
 * other platform.
 */
using Xamarin.Forms;

namespace Talsalia.Helpers {
    public class PushNotificationServices {
        public static string GetPlatform() {
            string platform = null;

            switch (Device.RuntimePlatform) {
                case Device.iOS:
                    platform = "APNS";
                    break;
                case Device.Android:
                    platform = "GCM";
                    break;
            }

            return platform;
        }
    }
}
