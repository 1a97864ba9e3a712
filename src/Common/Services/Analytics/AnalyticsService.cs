/*
 * Sends tracked analytics events through one Rx subject to subscribers such as trackers, filtering
 * them by IsEnabled at the moment each event is emitted.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Belnono.UI.Common.Services.Analytics
{
    public sealed class AnalyticsService : IAnalyticsService
    {
        readonly ISubject<AnalyticsEvent> _eventsSubject;

        public AnalyticsService(bool isEnabled)
        {
            IsEnabled = isEnabled;
            _eventsSubject = new Subject<AnalyticsEvent>();
        }
        
        public void TrackEvent(AnalyticsEvent analyticsEvent)
        {
            _eventsSubject.OnNext(analyticsEvent);
        }

        public bool IsEnabled { private get; set; }

        /// <summary>
        /// A plain Subject keeps nothing, so events tracked while disabled are dropped, not held
        /// back for later.
        /// </summary>
        public IObservable<AnalyticsEvent> Events => _eventsSubject.Where(_ => IsEnabled);
    }
}
