/*
 * Analytics tracker exposing only a write-only IsEnabled switch.
 */
namespace Belnono.UI.Common.Services.Analytics {
    public interface IAnalyticsTracker {
        bool IsEnabled { set; }
    }
}
