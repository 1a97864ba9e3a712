/*
 * Reactive network checks for any connection, cellular or WiFi, a VerifyNetwork step, and the
 * current ConnectionType as a synchronous property.
 */
namespace Belnono.UI.Common.Services.NetworkState {
    using System;
    using System.Reactive;

    public interface INetworkStateService {
        IObservable<bool> IsConnectedToNetwork();
        IObservable<bool> IsConnectedToCellular();
        IObservable<bool> IsConnectedToWifi();
        IObservable<Unit> VerifyNetwork();
        ConnectionType CurrentConnectionType { get; }
    }
}
