/*
 * Backs the settings screen: it exposes commands that open the privacy policy, sign out, and
 * compose feedback or log emails. It also provides read-only state that tracks the auth service,
 * along with an analytics switch that is stored in preferences. The constructor stores the
 * injected services, creates the commands and then wires the reactive properties, one of which
 * watches the sign-out command. Errors from the navigation and email commands are shown in a
 * shared error dialog. Subscriptions and helper properties are added to the base class's
 * Disposables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Extensions;
using Belnono.UI.Common.Services.Analytics;
using Belnono.UI.Common.Services.Auth;
using Belnono.UI.Common.Services.Config;
using Belnono.UI.Common.Services.Email;
using Belnono.UI.Common.Services.Logging;
using Belnono.UI.Common.Services.Navigation;
using Belnono.UI.Common.Services.NetworkState;
using Belnono.UI.Common.Services.Preferences;
using Belnono.UI.Common.Services.PushNotification;
using Belnono.UI.Common.Services.UserInteraction;
using Belnono.UI.Resources;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Xamarin.Essentials;

namespace Belnono.UI.Features.Settings.ViewModels
{
    public sealed class SettingsViewModel : ViewModelBase
    {
        #region General

        private readonly IAnalyticsService _analyticsService;
        private readonly IAuthService _authService;
        private readonly IEmailService _emailService;
        private readonly INavigationService _navigationService;
        private readonly INetworkStateService _networkStateService;
        private readonly IPreferencesService _preferencesService;
        private readonly IPushNotificationService _pushNotificationService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IAnalyticsTracker _analyticsTracker;

        public SettingsViewModel(
            IAnalyticsService analyticsService,
            IAuthService authService,
            IEmailService emailService,
            INavigationService navigationService,
            INetworkStateService networkStateService,
            IPreferencesService preferencesService,
            IPushNotificationService pushNotificationService,
            IUserInteractionService userInteractionService, 
            IAnalyticsTracker analyticsTracker)
        {
            _analyticsService = analyticsService;
            _authService = authService;
            _emailService = emailService;
            _navigationService = navigationService;
            _networkStateService = networkStateService;
            _preferencesService = preferencesService;
            _pushNotificationService = pushNotificationService;
            _userInteractionService = userInteractionService;
            _analyticsTracker = analyticsTracker;

            // InitCommands must run first, because InitShowsProgressIndicatorProperty observes
            // SignOutCommand.IsExecuting.
            InitCommands();
            InitProperties();
        }

        private void InitCommands()
        {
            NavigateToPrivacyPolicyPageCommand = ReactiveCommand.CreateFromTask(() => _navigationService.GoToAsync(NavigationPaths.ToRemoteHtmlPage(RemoteConfigKeys.HtmlPrivacyPolicy)));
            SignOutCommand = ReactiveCommand.CreateFromObservable((Unit _) => SignOut());
            SendFeedbackCommand = ReactiveCommand.CreateFromTask(() => _emailService.ComposePlainAsync(Localization.MailSubjectFeedback, GetFeedbackMailBody(), Localization.MailRecipientFeedback));
            SendLogOutputCommand = ReactiveCommand.CreateFromTask(() => _emailService.ComposeAsync(GetLogOutputMessage()));

            // Errors from the privacy-policy, feedback and log-output commands are merged into one
            // subscription that opens the unexpected-error dialog with the exception.
            Observable.Merge(
                          NavigateToPrivacyPolicyPageCommand.ThrownExceptions,
                          SendFeedbackCommand.ThrownExceptions,
                          SendLogOutputCommand.ThrownExceptions)
                      .SubscribeSafe(x => _userInteractionService.ShowErrorDialogAsync(Localization.DialogTitleUnexpectedError, x))
                      .DisposeWith(Disposables);
        }

        /// <summary>
        /// The FCM token is unregistered first; sign-out starts for each value that unregistration
        /// emits. If unregistration fails, sign-out does not run and the error reaches the command;
        /// if it completes without emitting, sign-out is never called.
        /// </summary>
        private IObservable<Unit> SignOut() => _pushNotificationService.UnregisterFcmToken()
                                                                       .SelectMany(_ => _authService.SignOut());

        private string GetFeedbackMailBody()
            => Localization.MailBodyFeedback.WithParams(VersionText, DeviceInfo.Model, DeviceInfo.VersionString, DeviceInfo.Manufacturer, _networkStateService.CurrentConnectionType.ToString());

        private EmailMessage GetLogOutputMessage()
        {
            // The body and recipient match the feedback mail; this message also carries the log
            // files as attachments.
            var message = new EmailMessage
            {
                To = Localization.MailRecipientFeedback.ToSingleArray().ToList(),
                Subject = "Belnono Log Output",
                Body = GetFeedbackMailBody()
            };
            message.Attachments.AddRange(GetLogOutputAttachments());
            return message;
        }

        /// <summary>
        /// Sorts the log paths by file name and keeps the last five in that order; for example,
        /// seven files named a.log to g.log give e.log, f.log and g.log. With fewer files, all of
        /// them are attached.
        /// </summary>
        private static IEnumerable<EmailAttachment> GetLogOutputAttachments()
            => LogOutputService.GetLogOutputFilePaths()
                               .OrderBy(System.IO.Path.GetFileName)
                               .TakeLast(5)
                               .Select(x => new EmailAttachment(x));

        private void InitProperties()
        {
            InitShowsProgressIndicatorProperty();
            InitIsSignedInProperty();
            InitUserNameProperty();

            // ObservableAsPropertyHelper properties
            #region Local Methods

            void InitShowsProgressIndicatorProperty()
                => this.WhenAnyObservable(x => x.SignOutCommand.IsExecuting)
                       .ToPropertyEx(this, x => x.ShowsProgressIndicator)
                       .DisposeWith(Disposables);

            void InitIsSignedInProperty()
                => _authService.IsSignedInTicks
                               .ToPropertyEx(this, x => x.IsSignedIn)
                               .DisposeWith(Disposables);

            void InitUserNameProperty()
                => _authService.GetSignedInUser()
                               .Select(x => x?.DisplayName)
                               .ToPropertyEx(this, x => x.UserName)
                               .DisposeWith(Disposables);

            #endregion
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reads the stored preference on every access and returns false when nothing has been
        /// saved. Changing it through SetIsAnalyticsEnabled raises no property-change notification.
        /// </summary>
        public bool IsAnalyticsEnabled => _preferencesService.GetBool(PreferenceKeys.IsAnalyticsEnabled, false);

        public string VersionText => Localization.Version.WithParams(VersionTracking.CurrentVersion, VersionTracking.CurrentBuild);

        #endregion

        #region Methods

        /// <summary>
        /// Applies the choice to both the analytics service and the tracker, then saves it, so
        /// later reads of IsAnalyticsEnabled return the new value.
        /// </summary>
        public void SetIsAnalyticsEnabled(bool isEnabled)
        {
            _analyticsService.IsEnabled = isEnabled;
            _analyticsTracker.IsEnabled = isEnabled;
            _preferencesService.Set(PreferenceKeys.IsAnalyticsEnabled, isEnabled);
        }

        #endregion

        #region ObservableAsProperty Properties

        /// <summary>
        /// The ReactiveUI Fody helper supplies the backing for these get-only properties; they are
        /// filled by the ToPropertyEx calls in InitProperties.
        /// </summary>
        [ObservableAsProperty] public bool ShowsProgressIndicator { get; }

        [ObservableAsProperty] public bool IsSignedIn { get; }
        
        [ObservableAsProperty] public string UserName { get; }

        #endregion

        #region Commands

        /// <summary>
        /// The private setters are assigned once, in InitCommands, during construction.
        /// </summary>
        public ReactiveCommand<Unit, Unit> NavigateToPrivacyPolicyPageCommand { get; private set; }
        
        public ReactiveCommand<Unit, Unit> SignOutCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> SendFeedbackCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> SendLogOutputCommand { get; private set; }

        #endregion
    }
}
