/*
 * Firebase Cloud Messaging operations as observables: a validity check, topic subscribe and
 * unsubscribe, registering or unregistering the FCM token, and a stream of tapped notifications.
 */
namespace Belnono.UI.Common.Services.PushNotification {
    using System;
    using System.Reactive;
    using Plugin.Firebase.CloudMessaging;

    public interface IPushNotificationService {
        IObservable<Unit> CheckIfValid();
        IObservable<Unit> SubscribeToTopic(string topic);
        IObservable<Unit> UnsubscribeFromTopic(string topic);
        IObservable<Unit> RegisterFcmToken();
        IObservable<Unit> UnregisterFcmToken();
        IObservable<FCMNotification> NotificationTapped { get; }
    }
}
