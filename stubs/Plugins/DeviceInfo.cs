// Stand-in for the Xam.Plugin.DeviceInfo NuGet package, which is not served here: the stand-in phone
// reports the operating-system version of an Android 13 device.
namespace Plugin.DeviceInfo.Abstractions
{
    public interface IDeviceInfo
    {
        string Version { get; }
    }
}

namespace Plugin.DeviceInfo
{
    using Plugin.DeviceInfo.Abstractions;

    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new DeviceInfoImplementation();
    }

    class DeviceInfoImplementation : IDeviceInfo
    {
        public string Version => "13";
    }
}
