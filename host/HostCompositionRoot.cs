/*
 * Supplies the platform pieces that the shared composition root asks for: a file picker set to
 * audio and video types, the build configuration read from the program's Assets folder, the
 * analytics instance, and an interaction service. That service turns a UserInfo into Forms' alert,
 * action sheet or prompt on the main page, and each of its calls runs on the main thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Belnono.UI.Common.Services.Composition;
using Belnono.UI.Common.Services.FilePicker;
using Belnono.UI.Common.Services.UserInteraction;
using Plugin.Firebase.Analytics;
using Xamarin.Forms;

namespace Belnono.Host
{
    /// <summary>
    /// The platform's part of the composition root, as a phone project supplies it.
    /// </summary>
    public sealed class HostCompositionRoot : CompositionRootBase
    {
        protected override FilePickerConfig CreateFilePickerConfig() => new FilePickerConfig("audio/*", "audio/wav", "video/*", "video/mp4");

        /// <summary>
        /// AppContext.BaseDirectory is the folder of the running program, not the data folder, so
        /// this configuration comes with the build. File.OpenRead throws when the file is not
        /// there.
        /// </summary>
        protected override Stream GetBuildConfigFileStream() =>
            File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", "build_config.json"));

        protected override IUserInteractionService CreateUserInteractionService() => new UserInteractionService();

        protected override IFirebaseAnalytics CreateFirebaseAnalytics() => CrossFirebaseAnalytics.Current;
    }

    /// <summary>
    /// Dialogs and prompts through Forms' alert, action sheet and prompt of the shell.
    /// </summary>
    public sealed class UserInteractionService : IUserInteractionService
    {
        /// <summary>
        /// This is read on every call, so it is whatever page Application.Current holds at that
        /// moment.
        /// </summary>
        static Page Page => Application.Current.MainPage;

        public Task<int> ShowAsDialogAsync(UserInfo userInfo) =>
            Device.InvokeOnMainThreadAsync(async () =>
            {
                // A single button with no cancel becomes a plain alert, and its only answer is 0.
                if (userInfo.DefaultButtons.Count == 1 && userInfo.CancelButton == null)
                {
                    await Page.DisplayAlert(userInfo.Title, userInfo.Message, userInfo.DefaultButtons[0]);
                    return 0;
                }
                if (userInfo.DefaultButtons.Count == 1)
                {
                    // A single button with a cancel becomes an accept or cancel alert: accept
                    // gives 0, cancel gives DialogButtonIndex.Cancel.
                    var accepted = await Page.DisplayAlert(userInfo.Title, userInfo.Message, userInfo.DefaultButtons[0], userInfo.CancelButton);
                    return accepted ? 0 : DialogButtonIndex.Cancel;
                }
                // Two or more buttons become an action sheet with no destruction button. The
                // pressed text is mapped back by IndexOf, so with buttons "Copy" and "Share",
                // pressing "Share" returns 1. The cancel text, or no choice, finds no index and
                // returns DialogButtonIndex.Cancel. If two buttons have the same text, both map to
                // the first one.
                var pressed = await Page.DisplayActionSheet(userInfo.Title, userInfo.CancelButton, null, new List<string>(userInfo.DefaultButtons).ToArray());
                var index = new List<string>(userInfo.DefaultButtons).IndexOf(pressed);
                return index < 0 ? DialogButtonIndex.Cancel : index;
            });

        /// <summary>
        /// Only the first default button is used. The buttons fall back to "OK" and "Cancel", and
        /// the starting text falls back to empty.
        /// </summary>
        public Task<string> ShowAsPromptAsync(UserInfo userInfo) =>
            Device.InvokeOnMainThreadAsync(() => Page.DisplayPromptAsync(userInfo.Title,
                                                                        userInfo.Message,
                                                                        userInfo.DefaultButtons.Count > 0 ? userInfo.DefaultButtons[0] : "OK",
                                                                        userInfo.CancelButton ?? "Cancel",
                                                                        initialValue: userInfo.InitialEntryValue ?? ""));

        /// <summary>
        /// Only the exception's message is shown.
        /// </summary>
        public Task ShowErrorDialogAsync(string title, Exception exception) =>
            Device.InvokeOnMainThreadAsync(() => Page.DisplayAlert(title, exception.Message, "OK"));

        public Task ShowDefaultDialogAsync(string title, string message) =>
            Device.InvokeOnMainThreadAsync(() => Page.DisplayAlert(title, message, "OK"));
    }
}
