/*
 * Register returns a disposable registration, and OnDynamicLinkReceived passes in an incoming
 * link.
 */
namespace Belnono.UI.Common.Services.DynamicLink {
    using System;

    public interface IDynamicLinkService {
        IDisposable Register();
        void OnDynamicLinkReceived(string link);
    }
}
