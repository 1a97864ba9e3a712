/*
 * Key names for IPreferencesService, storing the workspace id, the sign-in-link email and names,
 * analytics opt-in dialog and enabled state, the remote config refresh flag, first open time,
 * whether triggered feedback was shown, and the migration version.
 */
namespace Belnono.UI.Common.Services.Preferences {
    public static class PreferenceKeys {
        public const string WorkspaceId = "workspace_id";
        public const string SignInLinkEmail = "sign_in_link_email";
        public const string SignInLinkFirstName = "sign_in_link_first_name";
        public const string SignInLinkLastName = "sign_in_link_last_name";
        public const string DidShowAnalyticsOptInDialog = "did_show_analytics_opt_in_dialog";
        public const string IsAnalyticsEnabled = "is_analytics_enabled";
        public const string ShouldRefreshRemoteConfig = "should_refresh_remote_config";
        public const string FirstOpenTime = "first_open_time";
        public const string DidShowFeedbackViaTrigger = "did_show_feedback_via_trigger";
        public const string MigrationVersion = "migration_version";
    }
}
