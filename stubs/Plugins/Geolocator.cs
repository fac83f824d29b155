// Stand-in for the Xam.Plugin.Geolocator NuGet package, which is not served here: the device's GPS
// fix is the "DevicePosition" setting (CrossSettings.Current) or else the TALSALIA_POSITION
// environment variable, written "lat,lng" or "lat,lng,accuracyMeters" in invariant culture. With
// neither there is no fix and GetPositionAsync returns null, as the plugin does when none arrives.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Settings;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Accuracy { get; set; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }

        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
    }
}

namespace Plugin.Geolocator
{
    using Plugin.Geolocator.Abstractions;

    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new GeolocatorImplementation();
    }

    class GeolocatorImplementation : IGeolocator
    {
        public const string PositionKey = "DevicePosition";

        public double DesiredAccuracy { get; set; } = 100;
        public bool IsGeolocationAvailable => true;
        public bool IsGeolocationEnabled => true;

        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            token?.ThrowIfCancellationRequested();

            var text = CrossSettings.Current.GetValueOrDefault(PositionKey, (string)null)
                ?? Environment.GetEnvironmentVariable("TALSALIA_POSITION");
            if (string.IsNullOrWhiteSpace(text))
                return Task.FromResult<Position>(null);

            var parts = text.Split(',').Select(p => double.Parse(p.Trim(), CultureInfo.InvariantCulture)).ToArray();
            return Task.FromResult(new Position
            {
                Latitude = parts[0],
                Longitude = parts[1],
                Accuracy = parts.Length > 2 ? parts[2] : 0
            });
        }
    }
}
