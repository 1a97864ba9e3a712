// Stand-in for Plugin.Firebase's Dynamic Links (the service cannot be reached here): the link the
// app was opened with, and links received while it runs, both handed over by the host.
using System;
using Plugin.Firebase.Common;
using Plugin.Firebase.DynamicLinks.EventArgs;

namespace Plugin.Firebase.DynamicLinks
{
    public interface IFirebaseDynamicLinks
    {
        string GetDynamicLink();
        event EventHandler<DynamicLinkReceivedEventArgs> DynamicLinkReceived;
    }

    public static class CrossFirebaseDynamicLinks
    {
        public static IFirebaseDynamicLinks Current => DataFolder.PerInstall(() => new FirebaseDynamicLinksImplementation());
    }

    public sealed class FirebaseDynamicLinksImplementation : IFirebaseDynamicLinks
    {
        string _openedWith;

        public string GetDynamicLink() => _openedWith;

        public event EventHandler<DynamicLinkReceivedEventArgs> DynamicLinkReceived;

        /// <summary>
        /// What the phone does when it starts the app for a link.
        /// </summary>
        public void OpenWith(string link) => _openedWith = link;

        /// <summary>
        /// What the phone does when a link reaches the running app.
        /// </summary>
        public void Receive(string link) => DynamicLinkReceived?.Invoke(this, new DynamicLinkReceivedEventArgs(link));
    }
}

namespace Plugin.Firebase.DynamicLinks.EventArgs
{
    public sealed class DynamicLinkReceivedEventArgs : System.EventArgs
    {
        public DynamicLinkReceivedEventArgs(string link) => Link = link;

        public string Link { get; }
    }
}
