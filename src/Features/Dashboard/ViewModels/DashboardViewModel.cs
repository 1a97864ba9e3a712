/*
 * Runs the dashboard screen. It wires the file-pick, record, FAQ, paste-URL, sign-in and
 * library/settings toggle commands, and derives read-only properties from auth state and command
 * results. Most actions read the current sign-in state once and either proceed or route to the
 * sign-in page. Picked files and validated pasted URLs both become SessionFile values that lead to
 * the create-session page. At construction it also starts remote config, analytics opt-in,
 * feedback and migration work without awaiting it, and it keeps its subscriptions in the base
 * class's Disposables.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Extensions;
using Belnono.UI.Common.Models.Sessions;
using Belnono.UI.Common.Models.Validation;
using Belnono.UI.Common.Repositories;
using Belnono.UI.Common.Services.Analytics;
using Belnono.UI.Common.Services.Auth;
using Belnono.UI.Common.Services.Config;
using Belnono.UI.Common.Services.Feedback;
using Belnono.UI.Common.Services.FilePicker;
using Belnono.UI.Common.Services.Helper;
using Belnono.UI.Common.Services.Migration;
using Belnono.UI.Common.Services.Navigation;
using Belnono.UI.Common.Services.Preferences;
using Belnono.UI.Common.Services.PushNotification;
using Belnono.UI.Common.Services.UserInteraction;
using Belnono.UI.Features.Dashboard.Models;
using Belnono.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Plugin.FilePicker.Abstractions;
using Plugin.Firebase.Functions;
using Genesis.Logging;
using Belnono.UI.Common.Services.DynamicLink;
using System.Reactive.Threading.Tasks;
using Belnono.UI.Common.Models;
using Belnono.UI.Resources;

namespace Belnono.UI.Features.Dashboard.ViewModels
{
    public sealed class DashboardViewModel : ViewModelBase
    {
        /// <summary>
        /// Dependencies captured by the constructor; the dynamic link service is used only for its
        /// one Register call and is not stored.
        /// </summary>
        readonly IAnalyticsService             _analyticsService;
        readonly IAuthService                  _authService;
        readonly IConfigService                _configService;
        readonly IFeedbackService              _feedbackService;
        readonly IFilePickerService            _filePickerService;
        readonly IMigrationService             _migrationService;
        readonly INavigationService            _navigationService;
        readonly IPreferencesService           _preferencesService;
        readonly IPushNotificationService      _pushNotificationService;
        readonly IUserInteractionService       _userInteractionService;
        readonly IUsersRepository              _usersRepository;
        readonly IAnalyticsTracker             _analyticsTracker;
        readonly IFirebaseFunctions            _firebaseFunctions;
        readonly ILogger                       _logger;

        /// <summary>
        /// Assigned in InitCommands; the default! initializers only silence nullability until then.
        /// The pick and paste commands emit a SessionFile only when the flow succeeds.
        /// </summary>
        public ReactiveCommand<Unit, SessionFile?> PickFileCommand          { get; private set; } = default!;
        public ReactiveCommand<Unit, Unit>         NavigateToRecordPageCommand    { get; private set; } = default!;
        public ReactiveCommand<Unit, Unit>         NavigateToFAQPageCommand { get; private set; } = default!;
        public ReactiveCommand<Unit, SessionFile?> PasteUrlCommand              { get; private set; } = default!;
        public ReactiveCommand<Unit, Unit>         NavigateToSignInCommand      { get; private set; } = default!;
        public ReactiveCommand<Unit, MenuBarItem>  ToggleLibraryCommand         { get; private set; } = default!;
        public ReactiveCommand<Unit, MenuBarItem>  ToggleSettingsCommand        { get; private set; } = default!;

        /// <summary>
        /// Backed by the ToPropertyEx pipelines built in the Init*Property methods.
        /// </summary>
        [ObservableAsProperty] public bool         ShowsProgressIndicator { get; }
        [ObservableAsProperty] public bool         IsSignedIn             { get; }
        [ObservableAsProperty] public string?      UserText               { get; }
        [ObservableAsProperty] public string?      NavigationBarTitle     { get; }
        [ObservableAsProperty] public MenuBarItem  SelectedMenuBarItem    { get; }

        public DashboardViewModel(
            IAnalyticsService analyticsService,
            IAuthService authService,
            IConfigService configService,
            IDynamicLinkService dynamicLinkService,
            IFeedbackService feedbackService,
            IFilePickerService filePickerService,
            IMigrationService migrationService,
            INavigationService navigationService,
            IPreferencesService preferencesService,
            IPushNotificationService pushNotificationService,
            IUserInteractionService userInteractionService,
            IUsersRepository usersRepository,
            IAnalyticsTracker analyticsTracker,
            IFirebaseFunctions firebaseFunctions,
            ILogger logger)
        {
            _analyticsService = analyticsService;
            _authService = authService;
            _configService = configService;
            _feedbackService = feedbackService;
            _filePickerService = filePickerService;
            _migrationService = migrationService;
            _navigationService = navigationService;
            _preferencesService = preferencesService;
            _pushNotificationService = pushNotificationService;
            _userInteractionService = userInteractionService;
            _usersRepository = usersRepository;
            _analyticsTracker = analyticsTracker;
            _firebaseFunctions = firebaseFunctions;
            _logger = logger;

            dynamicLinkService.Register();
            InitPushNotifications();
            // InitCommands must run before InitProperties and InitNavigationToUploadPage, because
            // those pipelines read the command properties, which are plain private-set properties.
            InitCommands();
            InitProperties();
            InitNavigationToUploadPage();
            // Both background flows start here without the constructor awaiting them, so the
            // migration work runs alongside remote config, the opt-in dialog and feedback.
            HandleTasksAsync().Ignore();
            TryHandleMigrationAsync().Ignore();
        }

        void InitPushNotifications()
        {
            // Each step starts only after the previous one emits: first the validity check, then
            // the Silent topic subscription, then the General one.
            Disposables.Add(
                _pushNotificationService.CheckIfValid()
                                        .SelectMany(_ => _pushNotificationService.SubscribeToTopic(FcmTopics.Silent))
                                        .SelectMany(_ => _pushNotificationService.SubscribeToTopic(FcmTopics.General))
                                        .CatchAndLogException()
                                        .SubscribeSafe());
            // DistinctUntilChanged plus the true filter registers the token on each change to
            // signed-in, not on repeated ticks. For example, ticks true, true, false, true
            // register twice.
            Disposables.Add(
                _authService.IsSignedInTicks
                            .DistinctUntilChanged()
                            .WhereIsTrue()
                            .SelectMany(_ => _pushNotificationService.RegisterFcmToken())
                            .CatchAndLogException()
                            .SubscribeSafe());
        }

        void InitCommands()
        {
            PickFileCommand          = ReactiveCommand.CreateFromObservable<Unit, SessionFile?>(_ => HandlePickFile());
            NavigateToRecordPageCommand    = ReactiveCommand.CreateFromObservable<Unit, Unit>(_ => HandleNavigateToRecordPage());
            NavigateToFAQPageCommand = ReactiveCommand.CreateFromTask(_ => NavigateToFAQPageAsync());
            PasteUrlCommand         = ReactiveCommand.CreateFromObservable<Unit, SessionFile?>(_ => HandlePasteUrl());
            NavigateToSignInCommand = ReactiveCommand.CreateFromTask(_ => NavigateToSignInPageAsync());
            ToggleLibraryCommand    = ReactiveCommand.CreateFromObservable<Unit, MenuBarItem>(_ => ToggleMenuBarItem(MenuBarItem.Library));
            ToggleSettingsCommand   = ReactiveCommand.CreateFromObservable<Unit, MenuBarItem>(_ => ToggleMenuBarItem(MenuBarItem.Settings));
            // Only the paste flow surfaces failures here, such as a failing validation call. The
            // pick flow handles its own errors inside PickFile.
            _ = PasteUrlCommand.ThrownExceptions.SubscribeSafe(x => _userInteractionService.ShowErrorDialogAsync(Localization.DialogTitleUnexpectedError, x)).DisposeWith(Disposables);
        }

        /// <summary>
        /// FirstAsync reads the sign-in state once per execution. When signed out it navigates to
        /// sign-in and completes with no value, so no upload navigation follows.
        /// </summary>
        IObservable<SessionFile?> HandlePickFile() =>
            _authService.IsSignedInTicks
                .FirstAsync()
                .SelectMany(x => x ? PickFile() : NavigateToSignInPageAsync().ToObservable().SelectMany(_ => Observable.Empty<SessionFile?>()));

        Task NavigateToSignInPageAsync() => _navigationService.GoToAsync(NavigationPaths.ToSignInPage());

        /// <summary>
        /// On error, shows the dialog chosen by ShowFilePickerErrorAsync, with an empty sequence
        /// given as the fallback. The value returned by PickFileAsync itself is not used.
        /// </summary>
        IObservable<SessionFile?> PickFile()
        {
            _analyticsService.TrackEvent(AnalyticsEvents.DashboardTapUploadFile());
            return _filePickerService
                .PickFileAsync(FilePickerType.AudioWildCard, FilePickerType.VideoWildCard)
                .ToObservable()
                .Select(_ => SessionFile.FromFilePicker())
                .DoOnError(e => ShowFilePickerErrorAsync(e))
                .CatchAndLogException(Observable.Empty<SessionFile?>());
        }

        /// <summary>
        /// A wrong file type shows the localized wrong-type message wrapped in a new exception.
        /// NoFilePickedException shows nothing. Any other error is shown as is.
        /// </summary>
        Task ShowFilePickerErrorAsync(Exception e) =>
            e switch {
                FilePickerTypeException    _ => _userInteractionService.ShowErrorDialogAsync(Localization.DialogTitleWrongFileType, new Exception(Localization.DialogMessageWrongFileType)),
                NoFilePickedException      _ => Task.CompletedTask,
                _                            => _userInteractionService.ShowErrorDialogAsync(Localization.DialogTitleUnexpectedError, e)
            };

        /// <summary>
        /// Signed in goes to the record page, with tracking; otherwise it goes to sign-in. Either
        /// way the command result is reduced to Unit.
        /// </summary>
        IObservable<Unit> HandleNavigateToRecordPage() =>
            _authService.IsSignedInTicks
                .FirstAsync()
                .SelectMany(x => (x ? NavigateToRecordPageAsync() : NavigateToSignInPageAsync()).ToObservable())
                .ToUnit();

        Task NavigateToRecordPageAsync()
        {
            _analyticsService.TrackEvent(AnalyticsEvents.DashboardTapRecord());
            return _navigationService.GoToAsync(NavigationPaths.ToRecordPage());
        }

        Task NavigateToFAQPageAsync()
        {
            _analyticsService.TrackEvent(AnalyticsEvents.DashboardTapFaq());
            // The URL is read from remote config at tap time, so a value fetched by
            // HandleTasksAsync applies to later taps.
            string faqUrl = _configService.GetRemoteString(RemoteConfigKeys.UrlWebViewFAQ);
            return _navigationService.GoToAsync(NavigationPaths.ToWebPage(faqUrl));
        }

        IObservable<SessionFile?> HandlePasteUrl() =>
            _authService.IsSignedInTicks
                .FirstAsync()
                .SelectMany(x => x ? ShowPasteUrlPrompt() : NavigateToSignInPageAsync().ToObservable().SelectMany(_ => Observable.Empty<SessionFile?>()));

        /// <summary>
        /// The prompt's text goes through ValidatePastedUrl. Empty results are dropped, and
        /// anything left becomes a SessionFile via FromFileUrl.
        /// </summary>
        IObservable<SessionFile?> ShowPasteUrlPrompt()
        {
            _analyticsService.TrackEvent(AnalyticsEvents.DashboardTapPasteUrl());
            UserInfo userInfo = new UserInfoBuilder()
                                .WithTitle(Localization.DialogTitlePasteUrl)
                                .WithMessage(Localization.DialogMessagePasteUrl)
                                .WithDefaultButton(Localization.Ok)
                                .WithCancelButton(Localization.ButtonTextCancel)
                                .Build();
            return _userInteractionService.ShowAsPromptAsync(userInfo)
                .ToObservable()
                .SelectMany(ValidatePastedUrl)
                .WhereNotEmpty()
                .Select(SessionFile.FromFileUrl);
        }

        /// <summary>
        /// Null or empty input, as from cancel or a blank entry, maps to an empty string that the
        /// caller filters out, ending the flow quietly. A URL that passes HttpUtility.IsUrlValid is
        /// then checked by the server. Failing either check shows the error dialog and re-prompts.
        /// For example, "abc" fails the format check, so the error dialog shows and then the prompt
        /// opens again.
        /// </summary>
        IObservable<string?> ValidatePastedUrl(string? url)
        {
            if (string.IsNullOrEmpty(url)) return Observable.Return(string.Empty);
            return HttpUtility.IsUrlValid(url)
                ? IsValidUploadUrl(url).SelectMany(x => x ? Observable.Return(url) : ShowPasteUrlErrorDialog())
                : ShowPasteUrlErrorDialog();
        }

        /// <summary>
        /// Sends the URL as JSON request data of type UploadUrl to the ValidateData callable and
        /// keeps only IsValid. A failing call propagates to PasteUrlCommand.ThrownExceptions.
        /// </summary>
        IObservable<bool> IsValidUploadUrl(string url) =>
            _firebaseFunctions.GetHttpsCallable(FirebaseFunctionNames.ValidateData)
                .CallAsync<ValidationResponseData>(new ValidationRequestData(ValidationType.UploadUrl, url).ToJson())
                .ToObservable()
                .Select(x => x.IsValid);

        /// <summary>
        /// After the error dialog, the prompt reopens recursively. Its SessionFile is mapped back
        /// to FileUrl to fit this string pipeline, and the outer Select wraps it again. The command
        /// keeps executing through nested retries until an accepted URL or a cancel.
        /// </summary>
        IObservable<string?> ShowPasteUrlErrorDialog() =>
            _userInteractionService.ShowDefaultDialogAsync(Localization.DialogTitlePasteUrlError, Localization.DialogMessagePasteUrlError)
                .ToObservable()
                .SelectMany(_ => ShowPasteUrlPrompt())
                .Select(x => x.FileUrl);

        /// <summary>
        /// Tapping the item already selected yields None and clears the selection; tapping another
        /// item selects it. For example, with Library selected, tapping Library gives None and
        /// tapping Settings gives Settings.
        /// </summary>
        IObservable<MenuBarItem> ToggleMenuBarItem(MenuBarItem menuBarItem) =>
            menuBarItem != SelectedMenuBarItem
                ? SelectMenuBarItem(menuBarItem)
                : Observable.Return(MenuBarItem.None);

        /// <summary>
        /// Only Library and Settings are handled; the toggle commands pass no other value.
        /// </summary>
        IObservable<MenuBarItem> SelectMenuBarItem(MenuBarItem menuBarItem) =>
            menuBarItem switch {
                MenuBarItem.Library  => SelectMenuBarItemLibrary(),
                MenuBarItem.Settings => SelectMenuBarItemSettings(),
                _                    => throw new Exception($"Couldn't handle {nameof(MenuBarItem)} {menuBarItem}")
            };

        /// <summary>
        /// The library needs sign-in. When signed out it navigates to sign-in and yields None,
        /// which clears the selection instead of showing the library.
        /// </summary>
        IObservable<MenuBarItem> SelectMenuBarItemLibrary() =>
            _authService.IsSignedInTicks
                .FirstAsync()
                .SelectMany(x => x ? Observable.Return(MenuBarItem.Library) : NavigateToSignInPageAsync().ToObservable().Select(_ => MenuBarItem.None));

        IObservable<MenuBarItem> SelectMenuBarItemSettings()
        {
            _analyticsService.TrackEvent(AnalyticsEvents.DashboardTapSettings());
            return Observable.Return(MenuBarItem.Settings);
        }

        void InitProperties()
        {
            InitShowsProgressIndicatorProperty();
            InitIsSignedInProperty();
            InitUserTextProperty();
            InitSelectedMenuBarItemProperty();
            InitNavigationBarTitleProperty();
        }

        /// <summary>
        /// The indicator takes whichever of the two sources emitted last: sign-in running, or the
        /// paste command executing, which includes its server validation.
        /// </summary>
        void InitShowsProgressIndicatorProperty() =>
            Disposables.Add(
                _authService.IsSignInRunningTicks
                    .Merge(this.WhenAnyObservable(x => x.PasteUrlCommand.IsExecuting))
                    .ToPropertyEx(this, x => x.ShowsProgressIndicator));

        void InitIsSignedInProperty() => Disposables.Add(_authService.IsSignedInTicks.ToPropertyEx(this, x => x.IsSignedIn));

        /// <summary>
        /// A null user gives null text. Errors are shown in a dialog and then dropped, so the
        /// property never receives an error.
        /// </summary>
        void InitUserTextProperty() =>
            Disposables.Add(
                _authService.GetSignedInUser()
                    .Select(x => x?.DisplayName)
                    .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Localization.DialogTitleUnexpectedError, e))
                    .CatchAndIgnoreException()
                    .ToPropertyEx(this, x => x.UserText));

        /// <summary>
        /// The selection is simply the latest result of either toggle command, so toggle logic
        /// lives in ToggleMenuBarItem, which compares against this property.
        /// </summary>
        void InitSelectedMenuBarItemProperty() =>
            Disposables.Add(
                this.WhenAnyObservable(x => x.ToggleLibraryCommand)
                    .Merge(this.WhenAnyObservable(x => x.ToggleSettingsCommand))
                    .ToPropertyEx(this, x => x.SelectedMenuBarItem));

        /// <summary>
        /// Recomputed on each selection change; None or any other value gives an empty title.
        /// </summary>
        void InitNavigationBarTitleProperty() =>
            Disposables.Add(
                this.WhenAnyValue(x => x.SelectedMenuBarItem)
                    .Select(GetNavigationBarTitle)
                    .ToPropertyEx(this, x => x.NavigationBarTitle));

        string? GetNavigationBarTitle(MenuBarItem menuBarItem) =>
            menuBarItem switch {
                MenuBarItem.Library  => Localization.NavigationBarTitleLibrary,
                MenuBarItem.Settings => Localization.NavigationBarTitleSettings,
                _                    => string.Empty
            };

        /// <summary>
        /// Non-null results from either command lead to the create-session page. Error handling is
        /// attached to each inner navigation rather than to the merged stream.
        /// </summary>
        void InitNavigationToUploadPage() =>
            Disposables.Add(
                this.WhenAnyObservable(x => x.PickFileCommand)
                    .WhereNotNull()
                    .Merge(this.WhenAnyObservable(x => x.PasteUrlCommand).WhereNotNull())
                    .SelectMany(NavigateToCreateSessionPage)
                    .SubscribeSafe());

        /// <summary>
        /// FromAsync defers the navigation until subscription. A failure shows an error dialog
        /// before being logged and caught.
        /// </summary>
        IObservable<Unit> NavigateToCreateSessionPage(SessionFile file) =>
            Observable.FromAsync(_ => _navigationService.GoToAsync(NavigationPaths.ToCreateSessionPage(file)))
                .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Localization.DialogTitleUnexpectedError, e))
                .CatchAndLogException();

        async Task HandleTasksAsync()
        {
            // DO NOT use try / catch for awaiting Task as it will swallow exceptions
            await _configService.TryFetchAndActivateRemoteConfigAsync();
            // Runs only after the remote config fetch has finished, so the opt-in dialog and its
            // privacy policy page follow the fetch.
            await TryShowAnalyticsOptInDialogIfNeededAsync();
            await _feedbackService.TryShowFeedbackViaTriggerIfNeededAsync();
        }

        /// <summary>
        /// The failure is logged as a warning and not rethrown, so HandleTasksAsync still goes on
        /// to the feedback step.
        /// </summary>
        async Task TryShowAnalyticsOptInDialogIfNeededAsync()
        {
            try {
                await ShowAnalyticsOptInDialogIfNeededAsync();
            } catch (Exception e) {
                _logger.Warn(e, "Showing analytics opt in dialog failed: ");
            }
        }

        async Task ShowAnalyticsOptInDialogIfNeededAsync()
        {
            // Defaults to false when unset, so the dialog appears until the flag is stored.
            bool didShowAnalyticsOptInDialog = _preferencesService.GetBool(PreferenceKeys.DidShowAnalyticsOptInDialog, false);
            if (didShowAnalyticsOptInDialog) return;
            await ShowAnalyticsOptInDialogAsync();
        }

        async Task ShowAnalyticsOptInDialogAsync()
        {
            UserInfo userInfo = new UserInfoBuilder()
                                .WithTitle(Localization.DialogAnalyticsOptInTitle)
                                .WithMessage(Localization.DialogAnalyticsOptInMessage)
                                .WithDefaultButton(Localization.DialogAnalyticsOptInPositiveButton)
                                .WithDefaultButton(Localization.DialogAnalyticsOptInPrivacyPolicyButton)
                                .WithCancelButton(Localization.DialogAnalyticsOptInNegativeButton)
                                .Build();
            // The code treats 0 as the first default button (opt in) and 1 as the second (privacy
            // policy). Any other result, including cancel, opts out. After the policy page closes,
            // the dialog is shown again recursively. For example, policy then accept enables
            // analytics and stores the flag at both levels.
            switch (await _userInteractionService.ShowAsDialogAsync(userInfo)) {
                case 0:
                    SetIsAnalyticsEnabled(true);
                    break;
                case 1:
                    await ShowPrivacyPolicyWebViewAsync();
                    await ShowAnalyticsOptInDialogAsync();
                    break;
                default:
                    SetIsAnalyticsEnabled(false);
                    break;
            }
            // Set only after a choice is handled, so an exception from the dialog leaves the
            // dialog to appear again next time.
            _preferencesService.Set(PreferenceKeys.DidShowAnalyticsOptInDialog, true);
        }

        async Task ShowPrivacyPolicyWebViewAsync()
        {
            TaskCompletionSource<Unit> tcs = new TaskCompletionSource<Unit>();
            // The subscription is made before navigating so the tick for leaving the remote HTML
            // page cannot be missed. The task completes on the first navigation whose previous
            // location ends with "/remote_html".
            _navigationService.NavigatedTicks
                .Where(x => x.Previous.Location.OriginalString.EndsWith("/remote_html"))
                .FirstAsync()
                .SubscribeSafe(_ => tcs.SetResult(Unit.Default));
            await _navigationService.GoToAsync(NavigationPaths.ToRemoteHtmlPage(RemoteConfigKeys.HtmlPrivacyPolicy));
            // Waits until the user leaves the policy page before the opt-in dialog is re-shown.
            await tcs.Task;
        }

        void SetIsAnalyticsEnabled(bool isEnabled)
        {
            // The service, the tracker and the stored preference are updated together so they
            // agree.
            _analyticsService.IsEnabled = isEnabled;
            _analyticsTracker.IsEnabled = isEnabled;
            _preferencesService.Set(PreferenceKeys.IsAnalyticsEnabled, isEnabled);
        }

        async Task TryHandleMigrationAsync()
        {
            try {
                await _migrationService.HandleMigrationAsync();
            } catch (Exception e) {
                // Migration failures are shown to the user rather than rethrown from this
                // background task.
                await ShowMigrationErrorAsync(e);
            }
        }
        
        Task ShowMigrationErrorAsync(Exception e)
        {
            // The stored migration version, 0 if none is stored, and the exception message are
            // both inserted into the dialog text, which offers only an Ok button.
            string migrationVersion = _preferencesService.GetLong(PreferenceKeys.MigrationVersion, 0).ToString();
            return _userInteractionService.ShowAsDialogAsync(new UserInfoBuilder()
                                         .WithTitle(Localization.DialogTitleMigrationError)
                                         .WithMessage(Localization.DialogMessageMigrationError.WithParams(migrationVersion, e.Message))
                                         .WithDefaultButton(Localization.Ok)
                                         .Build());
        }
    }
}
