// Stand-in for Plugin.Firebase's Cloud Messaging (the service cannot be reached here): a token
// per install and the subscribed topics kept in messaging.json in the data folder; a tapped
// notification is raised when the host reports one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Plugin.Firebase.CloudMessaging.EventArgs;
using Plugin.Firebase.Common;

namespace Plugin.Firebase.CloudMessaging
{
    public sealed class FCMNotification
    {
        public FCMNotification(IDictionary<string, string> data) => Data = data;

        public IDictionary<string, string> Data { get; }
    }

    public interface IFirebaseCloudMessaging
    {
        Task CheckIfValidAsync();
        Task<string> GetTokenAsync();
        Task SubscribeToTopicAsync(string topic);
        Task UnsubscribeFromTopicAsync(string topic);
        event EventHandler<FCMTokenChangedEventArgs> TokenChanged;
        event EventHandler<FCMNotificationTappedEventArgs> NotificationTapped;
    }

    public static class CrossFirebaseCloudMessaging
    {
        public static IFirebaseCloudMessaging Current => DataFolder.PerInstall(() => new FirebaseCloudMessagingImplementation());
    }

    public sealed class FirebaseCloudMessagingImplementation : IFirebaseCloudMessaging
    {
        const string FileName = "messaging.json";

        /// <summary>
        /// Messaging works once the install has its token.
        /// </summary>
        public Task CheckIfValidAsync() => GetTokenAsync();

        public Task<string> GetTokenAsync() =>
            Task.Run(() => DataFolder.Change(FileName, x => (string)(x["token"] ??= Guid.NewGuid().ToString("N"))));

        public Task SubscribeToTopicAsync(string topic) => ChangeTopics(x => x.Append(topic));

        public Task UnsubscribeFromTopicAsync(string topic) => ChangeTopics(x => x.Where(y => y != topic));

        Task ChangeTopics(Func<IEnumerable<string>, IEnumerable<string>> change) =>
            Task.Run(() => DataFolder.Change(FileName, x =>
            {
                var topics = change((x["topics"] as JArray)?.Values<string>() ?? Enumerable.Empty<string>());
                return x["topics"] = new JArray(topics.Distinct());
            }));

        public event EventHandler<FCMTokenChangedEventArgs> TokenChanged;

        public event EventHandler<FCMNotificationTappedEventArgs> NotificationTapped;

        /// <summary>
        /// What the phone does when the user taps a notification of this app.
        /// </summary>
        public void OnNotificationTapped(FCMNotification notification) =>
            NotificationTapped?.Invoke(this, new FCMNotificationTappedEventArgs(notification));
    }
}

namespace Plugin.Firebase.CloudMessaging.EventArgs
{
    public sealed class FCMTokenChangedEventArgs : System.EventArgs
    {
        public FCMTokenChangedEventArgs(string token) => Token = token;

        public string Token { get; }
    }

    public sealed class FCMNotificationTappedEventArgs : System.EventArgs
    {
        public FCMNotificationTappedEventArgs(FCMNotification notification) => Notification = notification;

        public FCMNotification Notification { get; }
    }
}
