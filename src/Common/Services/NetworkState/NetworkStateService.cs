/*
 * Turns the connectivity plugin's connection-type events into observables of whether cellular,
 * Wi-Fi or either link is up. Each per-type stream is seeded with the state read from
 * CrossConnectivity.Current, so subscribers get a value at once and then one per change event.
 * IsConnectedToNetwork merges the two per-type streams and drops repeats. VerifyNetwork takes a
 * single combined value and either completes or fails with NoNetworkException.
 */
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using PluginConnectionType = Plugin.Connectivity.Abstractions.ConnectionType;

namespace Belnono.UI.Common.Services.NetworkState
{
    public class NetworkStateService : INetworkStateService
    {
        public IObservable<bool> IsConnectedToNetwork()
        {
            // CombineLatest waits until both inputs have emitted, which the StartWith seeds make
            // immediate. Example: cellular true and Wi-Fi false emit true; Wi-Fi then turning on
            // gives true again, which DistinctUntilChanged drops.
            return IsConnectedToCellular().CombineLatest(
                IsConnectedToWifi(),
                (isConnectedToCellular, isConnectedToWifi) => isConnectedToCellular || isConnectedToWifi
            ).DistinctUntilChanged();
        }

        public IObservable<bool> IsConnectedToCellular()
        {
            return GetConnectionTypes()
                .Select(types => types.Contains(PluginConnectionType.Cellular))
                .StartWith(IsConnectedToType(PluginConnectionType.Cellular));
        }

        private static IObservable<System.Collections.Generic.IEnumerable<PluginConnectionType>> GetConnectionTypes()
        {
            // Each subscription attaches its own handler to the event, and disposing the
            // subscription detaches it.
            return Observable
                .FromEventPattern<ConnectivityTypeChangedEventArgs>(CrossConnectivity.Current, nameof(IConnectivity.ConnectivityTypeChanged))
                .Select(e => e.EventArgs.ConnectionTypes);
        }

        private static bool IsConnectedToType(PluginConnectionType type)
        {
            var crossConnectivity = CrossConnectivity.Current;
            // A null ConnectionTypes list counts as not connected.
            return crossConnectivity.ConnectionTypes != null && crossConnectivity.ConnectionTypes.Contains(type);
        }

        public IObservable<bool> IsConnectedToWifi()
        {
            return GetConnectionTypes()
                .Select(types => types.Contains(PluginConnectionType.WiFi))
                .StartWith(IsConnectedToType(PluginConnectionType.WiFi));
        }

        public IObservable<Unit> VerifyNetwork()
        {
            // FirstAsync takes the seeded current value, so the result emits or fails right away
            // instead of waiting for a change.
            return IsConnectedToNetwork()
                .FirstAsync()
                .SelectMany(x => x ? Observables.Unit : Observable.Throw<Unit>(new NoNetworkException()));
        }

        /// <summary>
        /// Only Cellular and WiFi entries are considered, and the first one in the plugin's list
        /// wins. With neither present, FirstOrDefault yields the enum's zero value.
        /// </summary>
        public ConnectionType CurrentConnectionType => CrossConnectivity.Current.ConnectionTypes
            .Where(x => x == PluginConnectionType.Cellular || x == PluginConnectionType.WiFi)
            .Select(x => x == PluginConnectionType.Cellular ? ConnectionType.Cellular : ConnectionType.WiFi)
            .FirstOrDefault();
    }
}
