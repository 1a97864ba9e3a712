/*
 * Begin returns a disposable handle, and EventSignals emits the event types the timer produces.
 */
namespace Belnono.UI.Common.Services.Analytics {
    using System;

    public interface IAnalyticsEventTimer {
        IDisposable Begin();
        IObservable<AnalyticsEventType> EventSignals { get; }
    }
}
