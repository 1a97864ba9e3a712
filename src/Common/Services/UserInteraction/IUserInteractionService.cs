namespace Belnono.UI.Common.Services.UserInteraction {
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Shown by the platform; every call completes when the user has answered.
    /// </summary>
    public interface IUserInteractionService {
        /// <summary>
        /// The index of the pressed default button, or DialogButtonIndex.Cancel.
        /// </summary>
        Task<int> ShowAsDialogAsync(UserInfo userInfo);
        /// <summary>
        /// The text entered, or null when cancelled.
        /// </summary>
        Task<string> ShowAsPromptAsync(UserInfo userInfo);
        Task ShowErrorDialogAsync(string title, Exception exception);
        Task ShowDefaultDialogAsync(string title, string message);
    }
}
