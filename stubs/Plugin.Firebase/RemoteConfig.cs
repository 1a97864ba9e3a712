// Stand-in for Plugin.Firebase's Remote Config (the service cannot be reached here): defaults
// from the app; a fetch reads the console's values from remote_config.json in the data folder
// (a JSON object of key and value), at most once per minimum fetch interval of an install (data
// folder) while the app runs, and activates them; the activated values are kept in
// remote_config_activated.json, as the SDK keeps them across starts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Plugin.Firebase.Common;

namespace Plugin.Firebase.RemoteConfig
{
    public sealed class RemoteConfigSettings
    {
        /// <summary>
        /// Nothing here takes long enough to time out, so the timeout is not kept.
        /// </summary>
        public RemoteConfigSettings(TimeSpan minimumFetchInterval, TimeSpan? fetchTimeout) => MinimumFetchInterval = minimumFetchInterval;

        public TimeSpan MinimumFetchInterval { get; }
    }

    public interface IFirebaseRemoteConfig
    {
        Task SetDefaultsAsync(params (string, object)[] defaults);
        Task SetRemoteConfigSettingsAsync(RemoteConfigSettings settings);
        Task FetchAndActivateAsync();
        bool GetBoolean(string key);
        string GetString(string key);
        long GetLong(string key);
        double GetDouble(string key);
    }

    public static class CrossFirebaseRemoteConfig
    {
        public static IFirebaseRemoteConfig Current { get; } = new FirebaseRemoteConfigImplementation();
    }

    public sealed class FirebaseRemoteConfigImplementation : IFirebaseRemoteConfig
    {
        readonly Dictionary<string, string> _defaults = new Dictionary<string, string>();
        const string ActivatedFile = "remote_config_activated.json";
        RemoteConfigSettings _settings = new RemoteConfigSettings(TimeSpan.FromHours(12), null);
        DateTimeOffset? _lastFetch;
        string _fetchedFrom;

        public Task SetDefaultsAsync(params (string, object)[] defaults)
        {
            lock (_defaults)
            {
                foreach (var (key, value) in defaults)
                {
                    _defaults[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
                }
            }
            return Task.CompletedTask;
        }

        public Task SetRemoteConfigSettingsAsync(RemoteConfigSettings settings)
        {
            _settings = settings;
            return Task.CompletedTask;
        }

        public Task FetchAndActivateAsync() =>
            Task.Run(() =>
            {
                if (_fetchedFrom == DataFolder.Path && DateTimeOffset.Now - _lastFetch < _settings.MinimumFetchInterval)
                {
                    return;
                }
                var fetched = new JObject();
                foreach (var property in DataFolder.ReadJson("remote_config.json").Properties())
                {
                    fetched[property.Name] = property.Value.Type == JTokenType.String
                        ? (string)property.Value
                        : property.Value.ToString(Newtonsoft.Json.Formatting.None);
                }
                DataFolder.WriteJson(ActivatedFile, fetched);
                _lastFetch = DateTimeOffset.Now;
                _fetchedFrom = DataFolder.Path;
            });

        public string GetString(string key)
        {
            var activated = (string)DataFolder.ReadJson(ActivatedFile)[key];
            if (activated != null)
            {
                return activated;
            }
            lock (_defaults)
            {
                return _defaults.TryGetValue(key, out var value) ? value : "";
            }
        }

        public bool GetBoolean(string key) => bool.TryParse(GetString(key), out var value) && value;

        public long GetLong(string key) => long.TryParse(GetString(key), NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : 0;

        public double GetDouble(string key) => double.TryParse(GetString(key), NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : 0;
    }
}
