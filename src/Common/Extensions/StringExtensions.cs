using System;
using System.Globalization;
using System.Linq;
using System.Net.Mail;

namespace Belnono.UI
{
    public static class StringExtensions
    {
        /// <summary>
        /// Fills the numbered placeholders, e.g. "Version {0} ({1})" with "1.2", "7" gives
        /// "Version 1.2 (7)".
        /// </summary>
        public static string WithParams(this string @this, params object[] args) =>
            string.Format(CultureInfo.CurrentCulture, @this, args);

        public static bool IsValidEmailAddress(this string @this) =>
            !string.IsNullOrWhiteSpace(@this) &&
            MailAddress.TryCreate(@this, out var address) &&
            address.Address == @this &&
            address.Host.Contains('.');

        /// <summary>
        /// "upload_failed" becomes "uploadFailed".
        /// </summary>
        public static string FromUnderscoreToCamelCase(string value) =>
            value == null
                ? null
                : string.Concat(value.Split('_').Select((x, i) => i == 0 || x.Length == 0 ? x : char.ToUpperInvariant(x[0]) + x.Substring(1)));

        /// <summary>
        /// Trims a pasted URL and gives it the https scheme when it has none.
        /// </summary>
        public static string FixBrokenUrl(this string @this)
        {
            var url = @this.Trim();
            return url.Contains("://") ? url : $"https://{url}";
        }

        public static bool EqualsSafe(this string @this, string other) => string.Equals(@this, other);

        /// <summary>
        /// Whole days and their fraction from a Unix time in milliseconds to now.
        /// </summary>
        public static double DaysUntilNow(this long @this) =>
            (DateTimeOffset.Now - DateTimeOffset.FromUnixTimeMilliseconds(@this)).TotalDays;
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// The member named by the text, or the default when none is.
        /// </summary>
        public static T ToEnum<T>(string value, T defaultValue, bool ignoreCase) where T : struct, Enum =>
            Enum.TryParse<T>(value, ignoreCase, out var result) && Enum.IsDefined(typeof(T), result) ? result : defaultValue;
    }
}
