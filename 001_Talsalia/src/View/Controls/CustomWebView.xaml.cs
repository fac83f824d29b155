/*
 * Wraps the platform web view so that navigation started by a loaded page stays visible to the
 * app. After each successful load it injects script that sends window.open and targeted links
 * through normal navigation. Links that leave the loaded page can be handed to the system browser,
 * and some embedded-video URLs are rewritten to an autoplay form. _loadedUrl ties these together:
 * it is cleared when Source changes and set when a load succeeds.
 */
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
        /// <summary>
        /// Defaults to false, which keeps every navigation inside the view.
        /// </summary>
        public static readonly BindableProperty OpenLinksInExternalBrowserProperty = BindableProperty.Create(nameof(OpenLinksInExternalBrowser), typeof(bool), typeof(CustomWebView), false);

        /// <summary>
        /// When true, a link followed from a loaded page opens in the phone's browser and the view
        /// keeps its page.
        /// </summary>
        public bool OpenLinksInExternalBrowser
        {
            get => (bool)GetValue(OpenLinksInExternalBrowserProperty);
            set => SetValue(OpenLinksInExternalBrowserProperty, value);
        }

        /// <summary>
        /// Raised when a page has loaded successfully.
        /// </summary>
        public event EventHandler LoadFinished;

        /// <summary>
        /// The address of the page shown, null while the Source is loading.
        /// </summary>
        private string _loadedUrl;

        public CustomWebView()
        {
            Source = "";
            LoadFinished += CustomWebView_LoadFinished;
            // The URL rewriter is subscribed before the external-browser handler. When the
            // rewriter cancels a navigation, the second handler sees e.Cancel already set and
            // leaves that navigation alone.
            Navigating += CustomWebView_Navigating;
            Navigating += OpenLinkInExternalBrowser;
            Navigated += CustomWebView_Navigated;
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == SourceProperty.PropertyName)
                {
                    // A Source set from code counts as the view's own load, so clearing the
                    // address keeps its first navigation from being sent to the browser.
                    _loadedUrl = null;
                }
            };
        }

        private void CustomWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            if (e.Result == WebNavigationResult.Success)
            {
                // A failed load raises no LoadFinished and leaves the previous address in place.
                _loadedUrl = e.Url;
                LoadFinished?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OpenLinkInExternalBrowser(object sender, WebNavigatingEventArgs e)
        {
            // The null check lets the Source load through, and the equality check lets reloads of
            // the same page through. Relative or malformed URLs fail TryCreate and stay in the
            // view.
            if (OpenLinksInExternalBrowser && !e.Cancel && _loadedUrl != null && e.Url != _loadedUrl
                && Uri.TryCreate(e.Url, UriKind.Absolute, out var uri))
            {
                e.Cancel = true;
                Device.OpenUri(uri);
            }
        }

        /// <summary>
        /// Makes the loaded page open new windows (window.open, links with a target) in this view
        /// rather than in a popup the view cannot show, so every navigation passes Navigating.
        /// </summary>
        private void AddMagicFunction()
        {
            // This runs after every successful load because each new document brings its own
            // window.open and anchors. Anchors the page adds later keep their target.
            Eval("window.open = function (url) { if (url) { window.location.href = url; } return window; };"
                + "Array.prototype.forEach.call(document.querySelectorAll('a[target]'), function (a) { a.removeAttribute('target'); });");
        }

        private void CustomWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            
            // Any URL containing playsinline= or autoplay= qualifies here, not only YouTube
            // embeds.
            if ((e.Url.StartsWith("https://www.youtube.com/embed") &&
                e.Url.Contains("vl=")) ||
                e.Url.Contains("playsinline=") ||
                e.Url.Contains("autoplay="))
            {
                var url = e.Url.Replace("?vl=auto", "?autoplay=1");
                // For example, "?vl=en&playsinline=1" becomes "?autoplay=1&playsinline=1" here and
                // is collapsed to "?autoplay=1" further down.
                url = url.Replace("?vl=en", "?autoplay=1");
                url = url.Replace("?vl=en&playsinline=1", "?autoplay=1");
                url = url.Replace("?vl=auto&playsinline=1", "?autoplay=1");
                url = url.Replace("?playsinline=1", "?autoplay=1");
                url = url.Replace("?vl=auto&playsinline=1&autoplay=1", "?autoplay=1");
                url = url.Replace("?vl=auto&autoplay=1&playsinline=1", "?autoplay=1");
                url = url.Replace("?autoplay=1&playsinline=1", "?autoplay=1");
                url = url.Replace("?playsinline=1&autoplay=1", "?autoplay=1");
                url = url.Replace("?vl=&playsinline=1&autoplay=1", "?autoplay=1");
                // A URL already in its final form loads normally, so the reload below cannot
                // repeat forever.
                if (url == e.Url)
                    return;
                e.Cancel = true;
                //wait for popup
                Device.StartTimer(new System.TimeSpan(0, 0, 2), () =>
                {
                    // Returning false makes the timer fire once, and setting Source clears
                    // _loadedUrl, so the rewritten load is not diverted.
                    Source = url;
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
