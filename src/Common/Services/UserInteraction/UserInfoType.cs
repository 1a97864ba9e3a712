/*
 * Ways to present information to the user: dialog, snackbar, action sheet or prompt.
 */
namespace Belnono.UI.Common.Services.UserInteraction {
    public enum UserInfoType {
        Dialog,
        Snackbar,
        ActionSheet,
        Prompt
    }
}
