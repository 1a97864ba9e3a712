/*
 * Builds the app's analytics events from fixed event names, with one factory method for each user
 * action. Every factory returns a normal event. CreateSession is the only one with a parameter:
 * the upload source, which it works out from the session file. Renaming a constant changes the
 * event name that is logged.
 */
using System;
using System.Collections.Generic;
using Belnono.UI.Common.Models.Sessions;

namespace Belnono.UI.Common.Services.Analytics
{
    public static class AnalyticsEvents
    {
        /// <summary>
        /// These strings become AnalyticsEvent.Name and are passed unchanged to the analytics
        /// backend by the tracker.
        /// </summary>
        const string NameDashboardTapUploadFile = "dashboard_tap_upload_file";
        const string NameDashboardTapRecord = "dashboard_tap_record";
        const string NameDashboardTapPasteUrl = "dashboard_tap_paste_url";
        const string NameDashboardTapSettings = "dashboard_tap_settings";
        const string NameDashboardTapFaq = "dashboard_tap_faq";
        const string NameCreateSession = "create_session";
        const string NameShowSession = "show_session";
        const string NameDeleteSession = "delete_session";
        const string NameShowSignIn = "show_sign_in";
        const string NameSendSignInEmailLink = "send_sign_in_email_link";
        const string NameUserSignedIn = "user_signed_in";
        const string NameUserSignedOut = "user_signed_out";
        const string NameUserRegistered = "user_registered";

        /// <summary>
        /// Parameter key and its three allowed values for the create_session event.
        /// </summary>
        const string ParamSessionUploadSource = "sessionUploadSource";
        const string ValueSessionUploadFromFile = "file";
        const string ValueSessionUploadFromRecording = "recording";
        const string ValueSessionUploadFromUrl = "url";

        public static AnalyticsEvent DashboardTapUploadFile() => AnalyticsEvent.AsNormal(NameDashboardTapUploadFile);

        public static AnalyticsEvent DashboardTapRecord() => AnalyticsEvent.AsNormal(NameDashboardTapRecord);

        public static AnalyticsEvent DashboardTapPasteUrl() => AnalyticsEvent.AsNormal(NameDashboardTapPasteUrl);

        public static AnalyticsEvent DashboardTapSettings() => AnalyticsEvent.AsNormal(NameDashboardTapSettings);

        public static AnalyticsEvent DashboardTapFaq() => AnalyticsEvent.AsNormal(NameDashboardTapFaq);

        /// <summary>
        /// Throws if the session file matches no known source, so callers must pass a file that
        /// came from the picker, a recording or a URL.
        /// </summary>
        public static AnalyticsEvent CreateSession(SessionFile sessionFile)
        {
            var parameters = new Dictionary<string, object>
            {
                [ParamSessionUploadSource] = GetSessionUploadSourceValue(sessionFile)
            };
            return AnalyticsEvent.AsNormal(NameCreateSession, parameters);
        }

        /// <summary>
        /// Order matters: a file-picker file that also has a FilePath is reported as "file", and a
        /// file with both a FilePath and a FileUrl is reported as "recording".
        /// </summary>
        static string GetSessionUploadSourceValue(SessionFile sessionFile)
        {
            if (sessionFile.IsFromFilePicker)
            {
                return ValueSessionUploadFromFile;
            }
            if (!string.IsNullOrEmpty(sessionFile.FilePath))
            {
                return ValueSessionUploadFromRecording;
            }
            if (!string.IsNullOrEmpty(sessionFile.FileUrl))
            {
                return ValueSessionUploadFromUrl;
            }
            // Reached only when the file is not from the picker and has neither a FilePath nor a
            // FileUrl.
            throw new Exception($"The session upload source is unknown: {sessionFile}");
        }

        public static AnalyticsEvent ShowSession() => AnalyticsEvent.AsNormal(NameShowSession);

        public static AnalyticsEvent DeleteSession() => AnalyticsEvent.AsNormal(NameDeleteSession);

        public static AnalyticsEvent SendSignInEmailLink() => AnalyticsEvent.AsNormal(NameSendSignInEmailLink);

        public static AnalyticsEvent ShowSignIn() => AnalyticsEvent.AsNormal(NameShowSignIn);

        public static AnalyticsEvent UserSignedIn() => AnalyticsEvent.AsNormal(NameUserSignedIn);

        public static AnalyticsEvent UserSignedOut() => AnalyticsEvent.AsNormal(NameUserSignedOut);

        public static AnalyticsEvent UserRegistered() => AnalyticsEvent.AsNormal(NameUserRegistered);
    }
}
