/*
 * Holds the values fixed for one app build and can write part of them to JSON. ToJson writes only
 * the three JsonProperty members, under keys such as wp_auth_token and base_url_cloud_functions.
 * The app name, version values, bundle identifier and package name are JsonIgnore'd, though the
 * bundle identifier and package name still reach the output inside DynamicLinkCredentials.
 */
using Newtonsoft.Json;

namespace Belnono.UI.Common.Services.Config
{
    public sealed class BuildConfig
    {
        public BuildConfig(string appName,
                           string versionCode,
                           string versionName,
                           string iOSBundleIdentifier,
                           string androidPackageName,
                           string authTokenCRM,
                           string baseUrlCloudFunctions,
                           string dynamicLinkUrl,
                           string dynamicLinkHost)
        {
            AppName = appName;
            VersionCode = versionCode;
            VersionName = versionName;
            // The this prefix is required because the parameter has the same name as the property;
            // without it the parameter would be assigned to itself and the property would stay
            // null.
            this.iOSBundleIdentifier = iOSBundleIdentifier;
            AndroidPackageName = androidPackageName;
            AuthTokenCRM = authTokenCRM;
            BaseUrlCloudFunctions = baseUrlCloudFunctions;
            DynamicLinkCredentials = new DynamicLinkCredentials(dynamicLinkUrl, iOSBundleIdentifier, androidPackageName, dynamicLinkHost);
        }

        [JsonIgnore] public string AppName { get; private set; }
        [JsonIgnore] public string VersionCode { get; private set; }
        [JsonIgnore] public string VersionName { get; private set; }
        [JsonIgnore] public string iOSBundleIdentifier { get; private set; }
        [JsonIgnore] public string AndroidPackageName { get; private set; }

        [JsonProperty("wp_auth_token")] public string AuthTokenCRM { get; private set; }
        [JsonProperty("base_url_cloud_functions")] public string BaseUrlCloudFunctions { get; private set; }

        [JsonProperty("dynamic_link_credentials")] public DynamicLinkCredentials DynamicLinkCredentials { get; private set; }

        public string ToJson() => JsonConvert.SerializeObject(this);
    }
}
