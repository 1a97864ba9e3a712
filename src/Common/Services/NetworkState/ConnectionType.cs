/*
 * Current network link: none, cellular or WiFi.
 */
namespace Belnono.UI.Common.Services.NetworkState {
    public enum ConnectionType {
        Offline,
        Cellular,
        WiFi
    }
}
