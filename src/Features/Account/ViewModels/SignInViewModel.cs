/*
 * Drives a step-by-step sign-in screen: first find a workspace by its URL prefix, then look up the
 * sign-in method for an email, then sign in with a password or send a sign-in link. Each step's
 * command output feeds a read-only property. Workspace and SignInMethod then move CarouselPosition
 * from 0 to 1 to 2, and that position decides what ContinueCommand runs next. Each service failure
 * is shown in a dialog and then passed to CatchAndLogException. Every subscription is tied to
 * Disposables so it ends with the view model.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Models;
using Belnono.UI.Common.Repositories;
using Belnono.UI.Common.Repositories.Exceptions;
using Belnono.UI.Common.Services.Auth;
using Belnono.UI.Common.Services.Navigation;
using Belnono.UI.Common.Services.Preferences;
using Belnono.UI.Common.Services.UserInteraction;
using Belnono.UI.Resources;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Unit = System.Reactive.Unit;

namespace Belnono.UI.Features.Account.ViewModels {
    public sealed class SignInViewModel : ViewModelBase {
        private readonly IAuthService _authService;
        private readonly INavigationService _navigationService;
        private readonly IPreferencesService _preferencesService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IWorkspacesRepository _workspacesRepository;

        public SignInViewModel(IAuthService authService, INavigationService navigationService,
            IPreferencesService preferencesService, IUserInteractionService userInteractionService,
            IWorkspacesRepository workspacesRepository) {
            _authService = authService;
            _navigationService = navigationService;
            _preferencesService = preferencesService;
            _userInteractionService = userInteractionService;
            _workspacesRepository = workspacesRepository;

            // Commands must exist before the later steps run, because InitSendSignInLinkInvocation
            // passes the SendSignInLinkCommand instance directly to InvokeCommand.
            InitCommands();
            InitProperties();
            InitWorkspaceIdPersistence();
            InitSendSignInLinkInvocation();
        }

        private void InitCommands() {
            InitCloseCommand();
            InitContinueCommand();
            InitSignInCommands();
            InitGetWorkspaceCommand();
            InitFetchSignInMethodCommand();
        }

        private void InitCloseCommand() {
            CloseCommand = ReactiveCommand.CreateFromTask(_ => _navigationService.GoToAsync(".."));
        }

        private void InitContinueCommand() {
            // At position 0 Continue needs a non-empty prefix, and at position 1 it needs a valid
            // email. Any other position, including 2, disables it.
            IObservable<bool> continueCanExecute = this.WhenAnyValue(x => x.CarouselPosition,
                x => x.WorkspaceUrlPrefix,
                x => x.Email,
                (position, workspaceUrlPrefix, email) =>
                    (position == 0 && !string.IsNullOrEmpty(workspaceUrlPrefix)) ||
                    (position == 1 && email.IsValidEmailAddress()));

            ContinueCommand = ReactiveCommand.CreateFromObservable(Continue, continueCanExecute);
        }

        /// <summary>
        /// Any non-zero position leads to the method lookup, but the canExecute rule above only
        /// allows this at position 1.
        /// </summary>
        private IObservable<Unit> Continue() {
            if (CarouselPosition != 0) {
                return FetchSignInMethodCommand.Execute().ToUnit();
            }

            return GetWorkspaceCommand.Execute().ToUnit();
        }

        private void InitSignInCommands() {
            // An empty email produces no value here, so the last verdict for a non-empty email
            // stays in effect until a new non-empty value arrives.
            IObservable<bool> emailCanExecute = this.WhenAnyValue(x => x.Email)
                .WhereNotEmpty()
                .Select(x => x.IsValidEmailAddress());

            // Password sign-in needs a non-empty password combined with the same email check that
            // gates the sign-in link command.
            IObservable<bool> canExecute = this.WhenAnyValue(x => x.Password).Select(x => !string.IsNullOrEmpty(x))
                .CombineLatestAsAnd(emailCanExecute);

            SignInCommand = ReactiveCommand.CreateFromObservable(SignInWithEmailAndPassword, canExecute);
            SendSignInLinkCommand = ReactiveCommand.CreateFromObservable(SendSignInLink, emailCanExecute);
        }

        private IObservable<Unit> SignInWithEmailAndPassword() {
            // The error dialog is raised before CatchAndLogException, and only values that pass
            // the catch lead to closing the modal.
            return _authService.SignInWithEmailAndPassword(Email, Password)
                .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Localization.DialogTitleUnexpectedError, e))
                .CatchAndLogException()
                .SelectMany(_ => _navigationService.PopModalAsync().ToObservable());
        }

        private IObservable<Unit> SendSignInLink() {
            return _authService.SendSignInLink(Email, "", "")
                .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Localization.DialogTitleUnexpectedError, e))
                .CatchAndLogException();
        }

        private void InitGetWorkspaceCommand() {
            // Results from this command feed the Workspace property and are also stored as the
            // workspace id preference.
            GetWorkspaceCommand = ReactiveCommand.CreateFromObservable<Unit, Workspace>(_ => GetWorkspace());
        }

        private IObservable<Workspace> GetWorkspace() {
            return _workspacesRepository.GetWorkspaceByUrlPrefix(WorkspaceUrlPrefix)
                .DoOnError(ShowWorkspaceError)
                .CatchAndLogException();
        }

        private void ShowWorkspaceError(Exception error) {
            // A missing workspace gets its own dialog, while any other failure shows the generic
            // error dialog with the exception.
            if (error is WorkspaceNotFoundException) {
                _userInteractionService.ShowDefaultDialogAsync(Localization.DialogTitleWorkspaceNotFound,
                    Localization.DialogMessageWorkspaceNotFound);
            } else {
                _userInteractionService.ShowErrorDialogAsync(Localization.DialogTitleUnexpectedError, error);
            }
        }

        private void InitFetchSignInMethodCommand() {
            // Results from this command become SignInMethod, which advances the carousel to
            // position 2.
            FetchSignInMethodCommand = ReactiveCommand.CreateFromObservable<Unit, SignInMethod>(_ => FetchSignInMethod());
        }

        private IObservable<SignInMethod> FetchSignInMethod() {
            return _authService.FetchSignInMethod(Email)
                .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Localization.DialogTitleUnexpectedError, e))
                .CatchAndLogException();
        }

        private void InitProperties() {
            InitCarouselPositionProperty();
            InitShowsProgressIndicatorProperty();
            InitShowsContinueButtonProperty();
            InitWorkspaceProperty();
            InitSignInMethodProperty();
        }

        private void InitCarouselPositionProperty() {
            // A non-null workspace maps to 1 and any defined method maps to 2. The merge keeps the
            // most recent of these. Until either emits, CarouselPosition keeps its default of 0.
            IObservable<int> workspaceObservable = this.WhenAnyValue(x => x.Workspace).WhereNotNull().Select(_ => 1);
            IObservable<int> signInMethodObservable = this.WhenAnyValue(x => x.SignInMethod)
                .Where(x => x != SignInMethod.Undefined).Select(_ => 2);

            Observable.Merge(workspaceObservable, signInMethodObservable)
                .ToPropertyEx(this, x => x.CarouselPosition)
                .DisposeWith(Disposables);
        }

        private void InitShowsProgressIndicatorProperty() {
            // The most recent IsExecuting value from any of the four commands sets the flag, so
            // the indicator follows whichever command changed state last.
            Observable.Merge(
                    this.WhenAnyObservable(x => x.GetWorkspaceCommand.IsExecuting),
                    this.WhenAnyObservable(x => x.FetchSignInMethodCommand.IsExecuting),
                    this.WhenAnyObservable(x => x.SignInCommand.IsExecuting),
                    this.WhenAnyObservable(x => x.SendSignInLinkCommand.IsExecuting)
                )
                .ToPropertyEx(this, x => x.ShowsProgressIndicator)
                .DisposeWith(Disposables);
        }

        private void InitShowsContinueButtonProperty() {
            // The button shows only while nothing is running and no method is known yet. For
            // example, once the lookup yields a method, the button stays hidden even after loading
            // ends.
            this.WhenAnyValue(x => x.ShowsProgressIndicator, x => x.SignInMethod,
                    (showsProgressIndicator, method) => !showsProgressIndicator && method == SignInMethod.Undefined)
                .ToPropertyEx(this, x => x.ShowsContinueButton)
                .DisposeWith(Disposables);
        }

        private void InitWorkspaceProperty() {
            // WhenAnyObservable on a command yields its execution results, so each found workspace
            // replaces the property.
            this.WhenAnyObservable(x => x.GetWorkspaceCommand)
                .ToPropertyEx(this, x => x.Workspace)
                .DisposeWith(Disposables);
        }

        private void InitSignInMethodProperty() {
            IObservable<SignInMethod> fetchSignInMethodObservable = this.WhenAnyObservable(x => x.FetchSignInMethodCommand);
            // Each completed send-link execution sets the method to MagicLink, whatever the
            // earlier lookup returned.
            IObservable<SignInMethod> sendSignInLinkObservable = this.WhenAnyObservable(x => x.SendSignInLinkCommand).Select(_ => SignInMethod.MagicLink);

            Observable.Merge(fetchSignInMethodObservable, sendSignInLinkObservable)
                .ToPropertyEx(this, x => x.SignInMethod).DisposeWith(Disposables);
        }

        private void InitWorkspaceIdPersistence() {
            this.WhenAnyObservable(x => x.GetWorkspaceCommand)
                .SubscribeSafe(x => { _preferencesService.Set(PreferenceKeys.WorkspaceId, x.Id); }).DisposeWith(Disposables);

            this.WhenAnyObservable(x => x.CloseCommand)
                .Where(_ => SignInMethod != SignInMethod.MagicLink)
                .SubscribeSafe(x => { _preferencesService.Remove(PreferenceKeys.WorkspaceId); }).DisposeWith(Disposables);
        }

        private void InitSendSignInLinkInvocation() {
            // FirstAsync limits this to the first time the method becomes MagicLink. Without it,
            // each send would set MagicLink again and trigger another send.
            this.WhenAnyValue(x => x.SignInMethod)
                .Where(x => x == SignInMethod.MagicLink).FirstAsync().ToUnit()
                .InvokeCommand(SendSignInLinkCommand)
                .DisposeWith(Disposables);
        }

        /// <summary>
        /// Navigates up one level and returns true so the caller treats the press as handled.
        /// </summary>
        public bool OnBackButtonPressed() {
            _navigationService.GoToAsync("..");
            return true;
        }

        public ReactiveCommand<Unit, Unit> CloseCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> ContinueCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> SignInCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> SendSignInLinkCommand { get; private set; }
        /// <summary>
        /// These two commands are private and run only through ContinueCommand's Continue dispatch.
        /// </summary>
        private ReactiveCommand<Unit, Workspace> GetWorkspaceCommand { get; set; }
        private ReactiveCommand<Unit, SignInMethod> FetchSignInMethodCommand { get; set; }

        [Reactive] public string WorkspaceUrlPrefix { get; set; }
        [Reactive] public string Email { get; set; }
        [Reactive] public string Password { get; set; }
        /// <summary>
        /// 0 is the workspace step, 1 the email step, and 2 the step for the chosen sign-in method.
        /// </summary>
        [ObservableAsProperty] public int CarouselPosition { get; }
        /// <summary>
        /// Stays Undefined until the lookup or a sent link supplies a value, and this state gates
        /// the Continue button and the close-time cleanup.
        /// </summary>
        [ObservableAsProperty] public SignInMethod SignInMethod { get; }
        [ObservableAsProperty] public bool ShowsProgressIndicator { get; }
        [ObservableAsProperty] public bool ShowsContinueButton { get; }
        [ObservableAsProperty] public Workspace Workspace { get; }
    }
}
