/*
 * Marks an analytics event as plain, or as starting or ending a timed span.
 */
namespace Belnono.UI.Common.Services.Analytics {
    public enum AnalyticsEventType {
        Normal,
        BeginTimed,
        EndTimed
    }
}
