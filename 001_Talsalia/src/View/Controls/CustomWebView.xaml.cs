using Talsalia.Interfaces;
using Talsalia.ViewModel;
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Talsalia.Helpers;

namespace Talsalia.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomWebView : WebView
    {
        public CustomWebView()
        {
            Source = "";
            LoadFinished += CustomWebView_LoadFinished;
            Navigating += CustomWebView_Navigating;
        }

        private void CustomWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            
            // Any URL carrying playsinline= or autoplay= qualifies, not only YouTube embeds; vl=
            // counts only on a YouTube embed address.
            if ((e.Url.StartsWith("https://www.youtube.com/embed") &&
                e.Url.Contains("vl=")) ||
                e.Url.Contains("playsinline=") ||
                e.Url.Contains("autoplay="))
            {
                //wait for popup
                Device.StartTimer(new System.TimeSpan(0, 0, 2), () =>
                {
                    e.Cancel = true;
                    // Replacements run in order and only match a query starting with "?". Example:
                    // "?vl=en&playsinline=1" becomes "?autoplay=1&playsinline=1" at the "?vl=en"
                    // step, then "?autoplay=1".
                    var url = e.Url.Replace("?vl=auto", "?autoplay=1");
                    url = url.Replace("?vl=en", "?autoplay=1");
                    url = url.Replace("?vl=en&playsinline=1", "?autoplay=1");
                    url = url.Replace("?vl=auto&playsinline=1", "?autoplay=1");
                    url = url.Replace("?playsinline=1", "?autoplay=1");
                    url = url.Replace("?vl=auto&playsinline=1&autoplay=1", "?autoplay=1");
                    url = url.Replace("?vl=auto&autoplay=1&playsinline=1", "?autoplay=1");
                    url = url.Replace("?autoplay=1&playsinline=1", "?autoplay=1");
                    url = url.Replace("?playsinline=1&autoplay=1", "?autoplay=1");
                    url = url.Replace("?vl=&playsinline=1&autoplay=1", "?autoplay=1");
                    // Setting Source starts navigation to the rewritten address.
                    Source = url;
                    // Returning false makes the timer body run once.
                    return false;
                });

            }
        }

        private void CustomWebView_LoadFinished(object sender, EventArgs e)
        {
            AddMagicFunction();
        }

        ~CustomWebView()
        {
        }
    }
}
