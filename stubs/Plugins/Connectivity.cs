// Stand-in for the Xam.Plugin.Connectivity NuGet package, which is not served here: the device's
// network state is a flag that starts connected; SetConnected flips it and raises ConnectivityChanged
// as the phone's radio would.
using System;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    public interface IConnectivity
    {
        bool IsConnected { get; }

        event ConnectivityChangedEventHandler ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    using Plugin.Connectivity.Abstractions;

    public static class CrossConnectivity
    {
        static readonly ConnectivityImplementation implementation = new ConnectivityImplementation();

        public static IConnectivity Current => implementation;

        /// <summary>Turns the device's network on or off; raises ConnectivityChanged when it changes.</summary>
        public static void SetConnected(bool connected) => implementation.SetConnected(connected);
    }

    class ConnectivityImplementation : IConnectivity
    {
        public bool IsConnected { get; private set; } = true;

        public event ConnectivityChangedEventHandler ConnectivityChanged;

        public void SetConnected(bool connected)
        {
            if (IsConnected == connected)
                return;

            IsConnected = connected;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = connected });
        }
    }
}
