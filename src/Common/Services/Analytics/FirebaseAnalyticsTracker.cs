/*
 * Logs events from the analytics service to Firebase Analytics. Normal events are logged at once.
 * A begin-timed event is kept with its start time until an end-timed event with the same name
 * arrives. Then the elapsed milliseconds are added to the begin event's parameters and the begin
 * event is logged. The subscription starts in the constructor and ends in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Plugin.Firebase.Analytics;

namespace Belnono.UI.Common.Services.Analytics
{
    public sealed class FirebaseAnalyticsTracker : IAnalyticsTracker, IDisposable
    {
        const string ElapsedTime = "elapsedTime";
        readonly CompositeDisposable _disposables;
        readonly IFirebaseAnalytics _firebaseAnalytics;
        /// <summary>
        /// Open timed events waiting for a matching end event, each paired with its start time in
        /// Unix milliseconds.
        /// </summary>
        readonly IList<(AnalyticsEvent analyticsEvent, long beginTimestamp)> _timedEvents;

        public FirebaseAnalyticsTracker(IAnalyticsService analyticsService, IFirebaseAnalytics firebaseAnalytics)
        {
            _disposables = new CompositeDisposable();
            _firebaseAnalytics = firebaseAnalytics;
            _timedEvents = new List<(AnalyticsEvent analyticsEvent, long beginTimestamp)>();
            // Subscribes at construction, so events are handled from the moment the tracker exists
            // until it is disposed.
            analyticsService.Events
                            .SubscribeSafe(HandleLogEvent)
                            .DisposeWith(_disposables);
        }

        void HandleLogEvent(AnalyticsEvent analyticsEvent)
        {
            switch (analyticsEvent.Type)
            {
                case AnalyticsEventType.Normal:
                    LogEvent(analyticsEvent);
                    break;
                case AnalyticsEventType.BeginTimed:
                    TimeEvent(analyticsEvent);
                    break;
                case AnalyticsEventType.EndTimed:
                    LogTimedEvent(analyticsEvent);
                    break;
                default:
                    // An event type outside the three known values throws inside the subscription
                    // handler.
                    throw new ArgumentOutOfRangeException(
                        $"Unknown type {analyticsEvent.Type} of {nameof(AnalyticsEvent)}");
            }
        }

        void LogEvent(AnalyticsEvent analyticsEvent)
        {
            _firebaseAnalytics.LogEvent(analyticsEvent.Name, analyticsEvent.Parameters);
        }

        void TimeEvent(AnalyticsEvent analyticsEvent)
        {
            _timedEvents.Add((analyticsEvent, DateTimeOffset.Now.ToUnixTimeMilliseconds()));
        }

        void LogTimedEvent(AnalyticsEvent analyticsEvent)
        {
            // Matches by Name only. An end event with no open begin event is silently ignored.
            if (_timedEvents.TryRemoveFirst(x => x.analyticsEvent.Name == analyticsEvent.Name,
                                            out var timedEvent))
            {
                // Writes the elapsed time into the begin event's own dictionary, which
                // AsBeginTimed always creates. Example: begin at 1000 ms and end at 3500 ms gives
                // elapsedTime 2500.
                timedEvent.analyticsEvent.Parameters[ElapsedTime] = DateTimeOffset.Now.ToUnixTimeMilliseconds() - timedEvent.beginTimestamp;
                LogEvent(timedEvent.analyticsEvent);
            }
        }

        /// <summary>
        /// Sets only Firebase's collection flag. It is separate from the filtering done by
        /// AnalyticsService.IsEnabled.
        /// </summary>
        public bool IsEnabled
        {
            set => _firebaseAnalytics.IsAnalyticsCollectionEnabled = value;
        }

        public void Dispose()
        {
            _disposables?.Dispose();
            _firebaseAnalytics?.Dispose();
        }
    }
}
