/*
 * Topic name constants for Firebase Cloud Messaging subscriptions.
 */
namespace Belnono.UI.Common.Services.Helper {
    public static class FcmTopics {
        public const string Silent = "silent";
        public const string General = "general";
    }
}
