// Stand-in for the Xam.Plugin.ExternalMaps NuGet package, which is not served here: NavigateTo hands
// the device a geo: address (geo:lat,lng?q=name, invariant culture) through Device.OpenUri, which is
// what the Android plugin's intent amounts to.
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Plugin.ExternalMaps.Abstractions
{
    public enum NavigationType
    {
        Default
    }

    public interface IExternalMaps
    {
        Task<bool> NavigateTo(string name, double latitude, double longitude, NavigationType navigationType = NavigationType.Default);
    }
}

namespace Plugin.ExternalMaps
{
    using Plugin.ExternalMaps.Abstractions;

    public static class CrossExternalMaps
    {
        public static IExternalMaps Current { get; } = new ExternalMapsImplementation();
    }

    class ExternalMapsImplementation : IExternalMaps
    {
        public Task<bool> NavigateTo(string name, double latitude, double longitude, NavigationType navigationType = NavigationType.Default)
        {
            var address = string.Format(CultureInfo.InvariantCulture, "geo:{0},{1}?q={2}", latitude, longitude, Uri.EscapeDataString(name ?? string.Empty));
            Device.OpenUri(new Uri(address));
            return Task.FromResult(true);
        }
    }
}
