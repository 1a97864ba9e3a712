/*
 * Holds the URL, iOS bundle id, Android package name and host used for dynamic links, and maps the
 * first three to snake_case JSON names for Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Belnono.UI.Common.Services.Config
{
    public sealed class DynamicLinkCredentials
    {
        public DynamicLinkCredentials(string url, string iOsBundleId, string androidPackageName, string host)
        {
            Url = url;
            iOSBundleId = iOsBundleId;
            AndroidPackageName = androidPackageName;
            Host = host;
        }

        [JsonProperty("url")]
        public string Url { get; private set; }

        [JsonProperty("ios_bundle_id")]
        public string iOSBundleId { get; private set; }

        [JsonProperty("android_package_name")]
        public string AndroidPackageName { get; private set; }

        /// <summary>
        /// Excluded from JSON, so the host is neither written nor read as a JSON property.
        /// </summary>
        [JsonIgnore]
        public string Host { get; private set; }
    }
}
