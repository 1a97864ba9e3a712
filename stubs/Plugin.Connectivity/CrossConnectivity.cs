// Stand-in for the Xam.Plugin.Connectivity package (not served by any registry): connected as
// WiFi while a network interface of this machine other than loopback is up.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType
    {
        Cellular,
        WiFi
    }

    public class ConnectivityTypeChangedEventArgs : EventArgs
    {
        public ConnectivityTypeChangedEventArgs(IEnumerable<ConnectionType> connectionTypes) => ConnectionTypes = connectionTypes;

        public IEnumerable<ConnectionType> ConnectionTypes { get; }
    }

    public interface IConnectivity
    {
        IEnumerable<ConnectionType> ConnectionTypes { get; }

        event EventHandler<ConnectivityTypeChangedEventArgs> ConnectivityTypeChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new MachineConnectivity();

        sealed class MachineConnectivity : IConnectivity
        {
            public MachineConnectivity() =>
                NetworkChange.NetworkAddressChanged += (_, __) => ConnectivityTypeChanged?.Invoke(this, new ConnectivityTypeChangedEventArgs(ConnectionTypes));

            /// <summary>
            /// Any interface that is up and not loopback, wired ones included, is reported as WiFi
            /// here; the plugin reports the actual kind of connection.
            /// </summary>
            public IEnumerable<ConnectionType> ConnectionTypes =>
                NetworkInterface.GetAllNetworkInterfaces()
                                .Any(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    ? new[] { ConnectionType.WiFi }
                    : Array.Empty<ConnectionType>();

            public event EventHandler<ConnectivityTypeChangedEventArgs> ConnectivityTypeChanged;
        }
    }
}
