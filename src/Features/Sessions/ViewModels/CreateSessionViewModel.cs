/*
 * Creates a new session from a session file by calling a callable Firebase function, then replaces
 * the current screens with the new session's detail page. The constructor stores its services and
 * then wires, in this order, the commands, the progress property and the navigation subscription.
 * The last two observe CreateSessionCommand, so the command must exist before them. Running the
 * command records an analytics event and builds a JSON request from the chosen category, the
 * chosen speaker count, the stored workspace id and default board and group. Exceptions from both
 * commands share one error dialog, and every subscription is tied to Disposables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Models.Sessions;
using Belnono.UI.Common.Repositories;
using Belnono.UI.Common.Services.Analytics;
using Belnono.UI.Common.Services.FilePicker;
using Belnono.UI.Common.Services.Helper;
using Belnono.UI.Common.Services.Navigation;
using Belnono.UI.Common.Services.Preferences;
using Belnono.UI.Common.Services.Scheduler;
using Belnono.UI.Common.Services.UserInteraction;
using Belnono.UI.Features.Sessions.Models;
using Belnono.UI.Resources;
using Plugin.Firebase.Functions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using static Belnono.UI.Common.Services.Analytics.AnalyticsEvents;
using static Belnono.UI.Common.Services.Navigation.NavigationPaths;
using static Belnono.UI.Resources.Localization;

namespace Belnono.UI.Features.Sessions.ViewModels
{
    public sealed class CreateSessionViewModel : ViewModelBase
    {
        private readonly SessionFile _sessionFile;
        private readonly IAnalyticsService _analyticsService;
        private readonly INavigationService _navigationService;
        private readonly IPreferencesService _preferencesService;
        private readonly ISchedulerService _schedulerService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IBoardsRepository _boardsRepository;
        private readonly IGroupsRepository _groupsRepository;
        private readonly IFirebaseFunctions _firebaseFunctions;

        public ReactiveCommand<Unit, Unit> GoBackCommand { get; private set; }
        public ReactiveCommand<Unit, SessionResponseData> CreateSessionCommand { get; private set; }
        
        [ObservableAsProperty]
        public bool ShowsProgressIndicator { get; }
        
        /// <summary>
        /// The order of these entries must match the index switch in SelectedInputCategory, because
        /// the picker reports only a position from 0 to 4.
        /// </summary>
        public IEnumerable<string> InputCategories => new[]
        {
            InputCategoryPhoneCall,
            InputCategoryMeeting,
            InputCategoryGoogleMeet,
            InputCategoryVideo,
            InputCategoryPodcast
        };

        /// <summary>
        /// Yields the strings "1" through "20", so the selected index is one less than the speaker
        /// count; index 0 means one speaker.
        /// </summary>
        public IEnumerable<string> NumberOfSpeakerItems => Enumerable.Range(1, 20).Select(x => x.ToString());

        [Reactive]
        public int SelectedInputCategoryIndex { get; set; }
        
        [Reactive]
        public long SelectedNumberOfSpeakersIndex { get; set; }
        
        private InputCategory SelectedInputCategory
        {
            // Several entries share a category: phone call (0) and meeting (1) both become
            // Meeting, and video (3) and podcast (4) both become Article. Any other index, such as
            // -1 or 5, throws. That happens inside CreateSessionAsync, so it reaches the user
            // through the merged ThrownExceptions error dialog.
            get => SelectedInputCategoryIndex switch
            {
                0 or 1 => InputCategory.Meeting,
                2 => InputCategory.GoogleMeet,
                3 or 4 => InputCategory.Article,
                _ => throw new Exception("There is no InputCategory for this index defined")
            };
        }

        public CreateSessionViewModel(SessionFile sessionFile,
                                      IAnalyticsService analyticsService,
                                      IFilePickerService filePickerService,
                                      INavigationService navigationService,
                                      IPreferencesService preferencesService,
                                      ISchedulerService schedulerService,
                                      IUserInteractionService userInteractionService,
                                      IBoardsRepository boardsRepository,
                                      IGroupsRepository groupsRepository,
                                      IFirebaseFunctions firebaseFunctions)
        {
            _sessionFile = sessionFile;
            _analyticsService = analyticsService;
            _navigationService = navigationService;
            _preferencesService = preferencesService;
            _schedulerService = schedulerService;
            _userInteractionService = userInteractionService;
            _boardsRepository = boardsRepository;
            _groupsRepository = groupsRepository;
            _firebaseFunctions = firebaseFunctions;
            // InitProperties and InitNavigationToSessionDetail read CreateSessionCommand, so
            // InitCommands has to run first.
            InitCommands();
            InitProperties();
            InitNavigationToSessionDetail();
        }

        private void InitCommands()
        {
            GoBackCommand = ReactiveCommand
               .CreateFromTask(_ => _navigationService.GoToAsync(".."));
            
            CreateSessionCommand = CreateCreateSessionCommand();

            // Subscribing to ThrownExceptions keeps failures of either command away from
            // ReactiveUI's default exception handler, which would otherwise receive them. Each
            // failure is logged and then shown as an unexpected-error dialog.
            Observable
                .Merge(
                    GoBackCommand.ThrownExceptions,
                    CreateSessionCommand.ThrownExceptions
                )
                .LogThrownException()
                .SubscribeSafe(
                    e => _userInteractionService.ShowErrorDialogAsync(DialogTitleUnexpectedError, e)
                )
                .DisposeWith(Disposables);
        }

        private ReactiveCommand<Unit, SessionResponseData> CreateCreateSessionCommand() =>
            ReactiveCommand.CreateFromTask(_ => CreateSessionAsync());

        private Task<SessionResponseData> CreateSessionAsync()
        {
            // The event is tracked before the call is made, so it is recorded even when the
            // function call fails.
            _analyticsService.TrackEvent(CreateSession(_sessionFile));
            return _firebaseFunctions.GetHttpsCallable(FirebaseFunctionNames.CreateSessionDetail)
                                     .CallAsync<SessionResponseData>(CreateSessionRequestData());
        }

        private string CreateSessionRequestData()
        {
            // Returns null when no workspace id has been stored, and the null is passed into the
            // request unchanged.
            var workspaceId = _preferencesService.GetString(PreferenceKeys.WorkspaceId, null);
            var board = Board.Default();
            var group = Group.Default();
            // The speaker count is the picker index plus one; for example, index 2 sends 3
            // speakers.
            var input = new SessionInput(
                SelectedInputCategory,
                InputFileType.Undefined,
                null,
                SelectedNumberOfSpeakersIndex + 1,
                true,
                true, 
                true
            );
            // Local time on a 24-hour clock followed by " h", for example "14:05 h".
            var date = $"{System.DateTime.Now:HH:mm} h";
            return new SessionRequestData(workspaceId, date, board, group, input).ToJson();
        }
        
        private void InitProperties()
        {
            InitShowsProgressIndicatorProperty();
        }
        
        /// <summary>
        /// IsExecuting is true while the function call is in flight, which shows the progress
        /// indicator for exactly that period.
        /// </summary>
        private void InitShowsProgressIndicatorProperty() =>
            this.WhenAnyObservable(x => x.CreateSessionCommand.IsExecuting)
                .ToPropertyEx(this, x => x.ShowsProgressIndicator)
                .DisposeWith(Disposables);
        
        /// <summary>
        /// WhenAnyObservable on the command emits each successful SessionResponseData. A failed
        /// call emits nothing, so navigation happens only after a session has been created.
        /// </summary>
        private void InitNavigationToSessionDetail() =>
            this.WhenAnyObservable(x => x.CreateSessionCommand)
                .SubscribeSafe(x => NavigateToSessionDetail(x.SessionId).Ignore())
                .DisposeWith(Disposables);

        /// <summary>
        /// Goes up two levels before opening the detail page for the new session id, so that back
        /// navigation from the detail page skips the create screen. The awaits keep the three steps
        /// in sequence.
        /// </summary>
        private async Task NavigateToSessionDetail(string sessionId)
        {
            await _navigationService.GoToAsync("..");
            await _navigationService.GoToAsync("..");
            await _navigationService.GoToAsync(ToSessionDetailPage(
                new SessionDetailPageParams(sessionId, _sessionFile)
            ));
        }

        /// <summary>
        /// Returning true marks the back press as handled; the upward navigation is started but not
        /// awaited.
        /// </summary>
        public bool OnBackButtonPressed()
        {
            _navigationService.GoToAsync("..");
            return true;
        }
    }
}
