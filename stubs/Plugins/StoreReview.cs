// Stand-in for the Plugin.StoreReview NuGet package, which is not served here: the store page opens
// through Device.OpenUri as the market://details?id=<appId> address Android's Play Store handles.
using System;
using Xamarin.Forms;

namespace Plugin.StoreReview.Abstractions
{
    public interface IStoreReview
    {
        void OpenStoreReviewPage(string appId);
    }
}

namespace Plugin.StoreReview
{
    using Plugin.StoreReview.Abstractions;

    public static class CrossStoreReview
    {
        public static IStoreReview Current { get; } = new StoreReviewImplementation();
    }

    class StoreReviewImplementation : IStoreReview
    {
        public void OpenStoreReviewPage(string appId) => Device.OpenUri(new Uri("market://details?id=" + Uri.EscapeDataString(appId)));
    }
}
