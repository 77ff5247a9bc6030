// Stand-in: Plugin.Connectivity (the machine's real network state and the device's network switch).
using System;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;
using Stubs;

namespace Plugin.Connectivity.Abstractions
{
    /// <summary>
    /// Only IsConnected and this event exist here, while Plugin.Connectivity also offers
    /// ConnectivityChanged, connection types and reachability checks.
    /// </summary>
    public interface IConnectivity
    {
        bool IsConnected { get; }
        event EventHandler<ConnectivityTypeChangedEventArgs> ConnectivityTypeChanged;
    }

    public class ConnectivityTypeChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new DeviceConnectivity();

        class DeviceConnectivity : IConnectivity
        {
            public DeviceConnectivity()
            {
                DeviceSeam.NetworkChanged += Raise;
                try
                {
                    // Where the platform throws here, only the device switch raises the event.
                    NetworkChange.NetworkAvailabilityChanged += (sender, e) => Raise();
                }
                catch (PlatformNotSupportedException)
                {
                }
            }

            public bool IsConnected => DeviceSeam.NetworkOn && NetworkInterface.GetIsNetworkAvailable();

            public event EventHandler<ConnectivityTypeChangedEventArgs> ConnectivityTypeChanged;

            void Raise()
            {
                ConnectivityTypeChanged?.Invoke(this, new ConnectivityTypeChangedEventArgs { IsConnected = IsConnected });
            }
        }
    }
}
