/*
 * Button index constants, with Cancel fixed at -1.
 */
namespace Belnono.UI.Common.Services.UserInteraction {
    public static class DialogButtonIndex {
        public const int Cancel = -1;
    }
}
