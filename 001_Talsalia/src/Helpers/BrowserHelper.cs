/*
 * Opens a URL in the platform's in-app browser, tinting its toolbar with the app's purple resource
 * color after converting it into the share plugin's color type.
 */
using System;
using Xamarin.Forms;
using Plugin.Share;
using Plugin.Share.Abstractions;

namespace Talsalia.Helpers {
    public class BrowserHelper {
        public static void OpenBrowser(string url) {
            var toolBarColor = TalsaliaColorHelper.TalsaliaPurple;
            var safariBarTintColor = TalsaliaColorHelper.TalsaliaGreen;

            if (Xamarin.Forms.Device.RuntimePlatform == "iOS") {
                // On iOS the purple is darkened to luminosity 0.22 and full saturation before
                // conversion; other platforms use the resource color unchanged.
                toolBarColor = toolBarColor.WithLuminosity(0.22).WithSaturation(1);
            }

            // Convert Xamarin color to Plugin.Share color while also making sure the
            // values are not larger than 255 to prevent overflow exceptions
            var plugShareToolbarColor = new ShareColor(
                red: Math.Min(Convert.ToInt32(toolBarColor.R * 255), 255),
                green: Math.Min(Convert.ToInt32(toolBarColor.G * 255), 255),
                blue: Math.Min(Convert.ToInt32(toolBarColor.B * 255), 255),
                alpha: Math.Min(Convert.ToInt32(toolBarColor.A * 255), 255)
            );

            // Browser options for native views
            var options = new BrowserOptions {
                ChromeShowTitle = true,
                ChromeToolbarColor = plugShareToolbarColor,
                SafariBarTintColor = plugShareToolbarColor,
                UseSafariReaderMode = false,
                UseSafariWebViewController = true
            };

            // Chrome and Safari get the same converted color; for example a channel of 0.5 becomes
            // Convert.ToInt32(127.5), which rounds to even and gives 128.
            CrossShare.Current.OpenBrowser(url, options);
        }
    }
}
