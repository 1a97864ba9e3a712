// Stand-in for Plugin.Firebase's Analytics (the service cannot be reached here): events are
// appended to analytics.log in the data folder while collection is enabled; the setting is kept
// in analytics.json, as the SDK keeps it across starts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Plugin.Firebase.Common;

namespace Plugin.Firebase.Analytics
{
    public interface IFirebaseAnalytics : IDisposable
    {
        void LogEvent(string eventName, IDictionary<string, object> parameters);
        bool IsAnalyticsCollectionEnabled { set; }
    }

    public static class CrossFirebaseAnalytics
    {
        public static IFirebaseAnalytics Current { get; } = new FirebaseAnalyticsImplementation();
    }

    public sealed class FirebaseAnalyticsImplementation : IFirebaseAnalytics
    {
        const string SettingsFile = "analytics.json";

        public void LogEvent(string eventName, IDictionary<string, object> parameters)
        {
            if ((bool?)DataFolder.ReadJson(SettingsFile)["collection_enabled"] ?? true)
            {
                var text = string.Join(", ", (parameters ?? new Dictionary<string, object>()).Select(x => $"{x.Key}={x.Value}"));
                lock (DataFolder.Lock)
                {
                    File.AppendAllText(DataFolder.Combine("analytics.log"), $"{DateTimeOffset.Now:O} {eventName} {text}\n");
                }
            }
        }

        public bool IsAnalyticsCollectionEnabled
        {
            set => DataFolder.Change(SettingsFile, x => x["collection_enabled"] = value);
        }

        public void Dispose()
        {
        }
    }
}
