using System;

namespace Belnono.Utility
{
    public static class HttpUtility
    {
        /// <summary>
        /// True for an absolute http or https URL with a host.
        /// </summary>
        public static bool IsUrlValid(string url) =>
            Uri.TryCreate(url, UriKind.Absolute, out var uri) &&
            (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) &&
            !string.IsNullOrEmpty(uri.Host);
    }
}
