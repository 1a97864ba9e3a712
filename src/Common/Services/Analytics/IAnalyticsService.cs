/*
 * Records analytics events, exposes them as a stream, and has a write-only enabled switch.
 */
namespace Belnono.UI.Common.Services.Analytics {
    using System;

    public interface IAnalyticsService {
        void TrackEvent(AnalyticsEvent analyticsEvent);
        bool IsEnabled { set; }
        IObservable<AnalyticsEvent> Events { get; }
    }
}
