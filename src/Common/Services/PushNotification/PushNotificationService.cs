/*
 * Exposes Firebase Cloud Messaging as reactive streams and reports the device token to backend
 * callable functions. Notification taps come out as an observable. Validity checks and topic calls
 * each become a single-result observable. RegisterFcmToken watches token changes merged with the
 * current token and calls the register function for each new one. It keeps re-registering after
 * refreshes for as long as it is subscribed. UnregisterFcmToken reads the token once and calls the
 * unregister function.
 */
using Belnono.UI.Common.Models;
using Belnono.UI.Common.Services.Helper;
using Genesis.Logging;
using Plugin.Firebase.CloudMessaging;
using Plugin.Firebase.CloudMessaging.EventArgs;
using Plugin.Firebase.Functions;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace Belnono.UI.Common.Services.PushNotification
{
    public sealed class PushNotificationService : IPushNotificationService
    {
        private readonly IFirebaseCloudMessaging _firebaseCloudMessaging;

        private readonly IFirebaseFunctions _firebaseFunctions;

        private readonly ILogger _logger;

        public PushNotificationService(IFirebaseCloudMessaging firebaseCloudMessaging,
            IFirebaseFunctions firebaseFunctions, ILogger logger)
        {
            _firebaseCloudMessaging = firebaseCloudMessaging;
            _firebaseFunctions = firebaseFunctions;
            _logger = logger;

            // Built once here; each subscriber adds its own handler, so taps that happen while
            // nothing is subscribed are not delivered.
            NotificationTapped = GetNotificationTappedTicks();
        }

        private IObservable<FCMNotification> GetNotificationTappedTicks()
        {
            return Observable.FromEventPattern<FCMNotificationTappedEventArgs>(_firebaseCloudMessaging, nameof(_firebaseCloudMessaging.NotificationTapped))
                .Select(x => x.EventArgs.Notification);
        }

        public IObservable<Unit> CheckIfValid()
        {
            // The async call starts when this method runs, not on subscription. The same holds for
            // the topic methods below.
            return _firebaseCloudMessaging.CheckIfValidAsync().ToObservable();
        }

        public IObservable<Unit> SubscribeToTopic(string topic)
        {
            return _firebaseCloudMessaging.SubscribeToTopicAsync(topic).ToObservable();
        }

        public IObservable<Unit> UnsubscribeFromTopic(string topic)
        {
            return _firebaseCloudMessaging.UnsubscribeFromTopicAsync(topic).ToObservable();
        }

        public IObservable<Unit> RegisterFcmToken()
        {
            // The event source never completes, so the stream runs until disposed. Example:
            // GetTokenAsync yields token A, then a TokenChanged event also carrying A is dropped
            // as a repeat. A later token B triggers a second registration.
            var tokenObservable = Observable
                .FromEventPattern<FCMTokenChangedEventArgs>(_firebaseCloudMessaging, nameof(_firebaseCloudMessaging.TokenChanged))
                .Select(x => x.EventArgs.Token)
                .Merge(_firebaseCloudMessaging.GetTokenAsync().ToObservable())
                .WhereNotEmpty()
                .DistinctUntilChanged();

            // SelectMany can run overlapping calls. A failed call errors the whole stream, which
            // ends all later registrations.
            return tokenObservable
                .SelectMany(x =>
                    _firebaseFunctions.GetHttpsCallable(FirebaseFunctionNames.RegisterFcmToken)
                        .CallAsync(new RegisterFcmTokenRequestData(x).ToJson()).ToObservable())
                .Do(_ => { _logger.Info("FCM token was registered successfully"); });
        }
        
        public IObservable<Unit> UnregisterFcmToken()
        {
            // Fetches the current token once. The request sends it in the same request-data shape
            // used for registration.
            var tokenObservable = _firebaseCloudMessaging.GetTokenAsync().ToObservable().WhereNotEmpty();

            return tokenObservable
                .SelectMany(x =>
                    _firebaseFunctions.GetHttpsCallable(FirebaseFunctionNames.UnregisterFcmToken)
                        .CallAsync(new RegisterFcmTokenRequestData(x).ToJson()).ToObservable())
                .Do(_ => { _logger.Info("FCM token was unregistered successfully"); });
        }

        public IObservable<FCMNotification> NotificationTapped { get; }
    }
}
