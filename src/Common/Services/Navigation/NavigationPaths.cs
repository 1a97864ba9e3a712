/*
 * Defines route names and query parameter names for navigation, and helpers that build route
 * strings with one query parameter each. Objects are passed as JSON, escaped with
 * Uri.EscapeDataString so characters such as &, = and ? inside the JSON do not split the query.
 */
using Belnono.UI.Common.Models.Sessions;
using Belnono.UI.Features.Sessions.Models;
using static System.Uri;

namespace Belnono.UI.Common.Services.Navigation
{
    public static class NavigationPaths
    {
        public const string PageSignIn = "signin";
        public const string PageSimpleSignIn = "simple_signin";
        public const string PageRecord = "record";
        public const string PageCreateSession = "create_session";
        public const string PageSessionDetail = "session_detail";

        public const string PageWeb = "web";
        public const string PageRemoteHtml = "remote_html";

        public const string ParamSessionFile = "session_file";
        public const string ParamSessionId = "session_id";
        public const string ParamSessionDetailPageParams = "session_detail_page_params";
        public const string ParamUrl = "url";
        public const string ParamHtmlRemoteConfigKey = "html_remote_config_key";

        /// <summary>
        /// Returns the simple sign-in route, not PageSignIn.
        /// </summary>
        public static string ToSignInPage() => PageSimpleSignIn;
        public static string ToRecordPage() => PageRecord;

        public static string ToCreateSessionPage(SessionFile file) =>
            $"{PageCreateSession}?{ParamSessionFile}={EscapeDataString(file.ToJson())}";

        /// <summary>
        /// For example, an id of abc gives session_detail?session_id=abc; the id is not escaped.
        /// </summary>
        public static string ToSessionDetailPage(string id) =>
            $"{PageSessionDetail}?{ParamSessionId}={id}";

        public static string ToSessionDetailPage(SessionDetailPageParams pageParams) =>
            $"{PageSessionDetail}?{ParamSessionDetailPageParams}={EscapeDataString(pageParams.ToJson())}";

        /// <summary>
        /// FeedbackService uses this route for its remote feedback URL, which is appended as given.
        /// </summary>
        public static string ToWebPage(string url) => $"{PageWeb}?{ParamUrl}={url}";
        public static string ToRemoteHtmlPage(string htmlRemoteConfigKey) => $"{PageRemoteHtml}?{ParamHtmlRemoteConfigKey}={htmlRemoteConfigKey}";
    }
}
