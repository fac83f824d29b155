// Stand-in for the Plugin.Share NuGet package, which is not served here: OpenBrowser opens the
// address through Device.OpenUri; Share keeps the shared message in CrossShare.SharedMessages (the
// share sheet a user would see); SetClipboardText keeps the text in CrossShare.ClipboardText.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Plugin.Share.Abstractions
{
    public class ShareColor
    {
        public ShareColor(int red, int green, int blue, int alpha = 255)
        {
            R = red;
            G = green;
            B = blue;
            A = alpha;
        }

        public int R { get; }
        public int G { get; }
        public int B { get; }
        public int A { get; }
    }

    public class BrowserOptions
    {
        public bool ChromeShowTitle { get; set; }
        public ShareColor ChromeToolbarColor { get; set; }
        public ShareColor SafariBarTintColor { get; set; }
        public bool UseSafariReaderMode { get; set; }
        public bool UseSafariWebViewController { get; set; }
    }

    public class ShareMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
    }

    public class ShareOptions
    {
        public string ChooserTitle { get; set; }
    }

    public interface IShare
    {
        Task OpenBrowser(string url, BrowserOptions options = null);
        Task<bool> Share(ShareMessage message, ShareOptions options = null);
        Task<bool> SetClipboardText(string text, string label = null);
    }
}

namespace Plugin.Share
{
    using Plugin.Share.Abstractions;

    public static class CrossShare
    {
        public static IShare Current { get; } = new ShareImplementation();

        /// <summary>Every message the app has shared, oldest first.</summary>
        public static readonly List<ShareMessage> SharedMessages = new List<ShareMessage>();

        /// <summary>The text last put on the clipboard.</summary>
        public static string ClipboardText { get; internal set; }
    }

    class ShareImplementation : IShare
    {
        public Task OpenBrowser(string url, BrowserOptions options = null)
        {
            Device.OpenUri(new Uri(url));
            return Task.CompletedTask;
        }

        public Task<bool> Share(ShareMessage message, ShareOptions options = null)
        {
            lock (CrossShare.SharedMessages)
            {
                CrossShare.SharedMessages.Add(message);
            }
            return Task.FromResult(true);
        }

        public Task<bool> SetClipboardText(string text, string label = null)
        {
            CrossShare.ClipboardText = text;
            return Task.FromResult(true);
        }
    }
}
