/*
 * Loads build settings from a JSON stream and wraps Firebase Remote Config. It registers in-app
 * defaults at construction, fetches and activates server values either with a 12-hour cache or
 * forcibly, and exposes typed getters. A persisted preference flag makes a forced refresh that
 * fails carry over to the next fetch.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Belnono.UI.Common.Services.Preferences;
using Belnono.UI.Resources;
using Genesis.Logging;
using Newtonsoft.Json;
using Plugin.Firebase.RemoteConfig;

namespace Belnono.UI.Common.Services.Config
{
    public sealed class ConfigService : IConfigService
    {
        readonly IPreferencesService _preferencesService;
        readonly IFirebaseRemoteConfig _remoteConfig;
        readonly ILogger _logger;

        public ConfigService(Stream buildConfigFileStream, IPreferencesService preferencesService, IFirebaseRemoteConfig remoteConfig, ILogger logger)
        {
            // BuildConfig must be assigned before the defaults are set below, because they read
            // its AuthTokenCRM and BaseUrlCloudFunctions.
            BuildConfig = JsonConvert.DeserializeObject<BuildConfig>(new StreamReader(buildConfigFileStream).ReadToEnd());
            _preferencesService = preferencesService;
            _remoteConfig = remoteConfig;
            _logger = logger;

            // The task is not awaited, so construction can return before the defaults are in
            // place.
            SetRemoteConfigDefaultsAsync().Ignore();
        }

        public BuildConfig BuildConfig { get; }

        Task SetRemoteConfigDefaultsAsync()
        {
            return _remoteConfig.SetDefaultsAsync((RemoteConfigKeys.AuthTokenCRM, BuildConfig.AuthTokenCRM),
                                                  (RemoteConfigKeys.BaseUrlCRM, "https://app.example/wp-json/wc/v3/customers"),
                                                  (RemoteConfigKeys.BaseUrlCloudFunctions, BuildConfig.BaseUrlCloudFunctions),
                                                  (RemoteConfigKeys.UrlWebViewFAQ, "https://app.example/wf-menue"),
                                                  (RemoteConfigKeys.HtmlPrivacyPolicy, Localization.HtmlPrivacyPolicy),
                                                  (RemoteConfigKeys.FeedbackTriggerThreshold, 2),
                                                  (RemoteConfigKeys.UrlWebViewFeedbackViaTrigger, "https://app.example/wf-feedback1"));
        }

        public async Task TryFetchAndActivateRemoteConfigAsync()
        {
            try
            {
                // If the flag is true the expiration is 0 seconds, so cached values are bypassed;
                // if it is false or unset, cached values count as fresh for 43200 seconds (12
                // hours). Any failure is logged, not thrown.
                await FetchAndActivateRemoteConfigAsync(_preferencesService.GetBool(PreferenceKeys.ShouldRefreshRemoteConfig, false) ? 0 : 43200);
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Fetching and activating remote config failed: ");
            }
        }

        async Task FetchAndActivateRemoteConfigAsync(double expirationDuration)
        {
            await _remoteConfig.SetRemoteConfigSettingsAsync(new RemoteConfigSettings(TimeSpan.FromSeconds(expirationDuration), null));
            await _remoteConfig.FetchAndActivateAsync();
            // The flag is cleared only after both awaits succeed; if the fetch throws, the flag
            // stays true and the next TryFetch uses 0.
            _preferencesService.Set(PreferenceKeys.ShouldRefreshRemoteConfig, false);
        }

        public async Task TryRefreshRemoteConfigAsync()
        {
            try
            {
                await RefreshRemoteConfigAsync();
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Refreshing remote config failed: ");
            }
        }

        Task RefreshRemoteConfigAsync()
        {
            // The flag is set before fetching, so a refresh that fails still forces the next fetch
            // to bypass the cache.
            _preferencesService.Set(PreferenceKeys.ShouldRefreshRemoteConfig, true);
            return FetchAndActivateRemoteConfigAsync(0);
        }

        /// <summary>
        /// The getters return the activated server values, or the registered defaults when no
        /// fetched value is active.
        /// </summary>
        public bool GetRemoteBoolean(string key)
        {
            return _remoteConfig.GetBoolean(key);
        }

        public string GetRemoteString(string key)
        {
            return _remoteConfig.GetString(key);
        }

        public long GetRemoteLong(string key)
        {
            return _remoteConfig.GetLong(key);
        }

        public double GetRemoteDouble(string key)
        {
            return _remoteConfig.GetDouble(key);
        }
    }
}
