/*
 * Key names for IConfigService remote reads, covering CRM access, base URLs, web view and privacy
 * content, and the feedback trigger threshold and its web view URL.
 */
namespace Belnono.UI.Common.Services.Config {
    public static class RemoteConfigKeys {
        public const string AuthTokenCRM = "auth_token_crm";
        public const string BaseUrlCRM = "base_url_crm";
        public const string BaseUrlCloudFunctions = "base_url_cloud_functions";
        public const string UrlWebViewFAQ = "url_webview_faq";
        public const string HtmlPrivacyPolicy = "html_privacy_policy";
        public const string FeedbackTriggerThreshold = "feedback_trigger_threshold";
        public const string UrlWebViewFeedbackViaTrigger = "url_webview_feedback_via_trigger";
    }
}
