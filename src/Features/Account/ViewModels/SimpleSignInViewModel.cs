/*
 * Drives a sign-in page. The user enters an email, and Continue asks the auth service whether it
 * belongs to a Wp customer. A found customer is sent a sign-in link right away, which closes the
 * page and shows a check-inbox dialog. When no such customer exists, the email fields give way to
 * name fields and a send-link button. The visibility flags are derived from the commands' results
 * and their execution state.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Reactive;
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Services.Analytics;
using Belnono.UI.Common.Services.Auth;
using Belnono.UI.Common.Services.Navigation;
using Belnono.UI.Common.Services.UserInteraction;
using Belnono.UI.Common.Services.Web;
using Belnono.UI.Resources;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Xamarin.Forms;

namespace Belnono.UI.Features.Account.ViewModels
{
    public sealed class SimpleSignInViewModel : ViewModelBase
    {
        private readonly IAuthService _authService;
        private readonly INavigationService _navigationService;
        private readonly IUserInteractionService _userInteractionService;

        public SimpleSignInViewModel(IAnalyticsService analyticsService,
                                     IAuthService authService,
                                     INavigationService navigationService,
                                     IUserInteractionService userInteractionService)
        {
            _authService = authService;
            _navigationService = navigationService;
            _userInteractionService = userInteractionService;

            // Commands are created first because the property pipelines in InitProperties
            // subscribe to their results and IsExecuting streams.
            InitCommands();
            InitProperties();

            analyticsService.TrackEvent(AnalyticsEvents.ShowSignIn());
        }

        private void InitCommands()
        {
            CloseCommand = ReactiveCommand.CreateFromTask(_ => _navigationService.GoToAsync(".."));
            IsWpCustomerCommand = ReactiveCommand.CreateFromObservable<Unit, bool>(_ => IsWpCustomer());
            ContinueCommand = CreateContinueCommand();
            SendSignInLinkCommand = CreateSendSignInLinkCommand();
        }

        /// <summary>
        /// Maps the lookup to true when a customer is found and to false only on
        /// WpCustomerNotFoundException. Any other error shows the unexpected-error dialog before
        /// being handed to CatchAndLogException.
        /// </summary>
        private IObservable<bool> IsWpCustomer()
            => _authService.FetchWpCustomer(Email)
                           .ToTrue()
                           .Catch((WpCustomerNotFoundException _) => Observables.False)
                           .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Localization.DialogTitleUnexpectedError, e))
                           .CatchAndLogException();

        private ReactiveCommand<Unit, Unit> CreateContinueCommand()
        {
            // Empty emails are filtered out before validation, so clearing the field keeps the
            // last enabled state rather than disabling the button.
            var canExecute = this.WhenAnyValue(x => x.Email).WhereNotEmpty().Select(x => x.IsValidEmailAddress());
            return ReactiveCommand.CreateFromObservable<Unit, Unit>(_ => Continue(), canExecute);
        }

        /// <summary>
        /// Chains the link send only for a found customer. For a new one it just completes, and the
        /// false result switches the view to the name fields through ShowsNameViews.
        /// </summary>
        private IObservable<Unit> Continue()
            => IsWpCustomerCommand.Execute()
                                  .SelectMany(x => x ? SendSignInLinkCommand.Execute() : Observables.Unit);

        private ReactiveCommand<Unit, Unit> CreateSendSignInLinkCommand()
        {
            // Both names must be non-empty; whitespace-only names still pass.
            var canExecute = this.WhenAnyValue(x => x.FirstName, x => x.LastName)
                                 .Select(x => !string.IsNullOrEmpty(x.Item1) && !string.IsNullOrEmpty(x.Item2));
            return ReactiveCommand.CreateFromObservable<Unit, Unit>(_ => SendSignInLink(), canExecute);
        }

        private IObservable<Unit> SendSignInLink()
            => _authService.SendSignInLink(Email, FirstName, LastName)
                           .Do(_ => ShowCheckInboxDialogAsync().Ignore())
                           .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Localization.DialogTitleUnexpectedError, e))
                           .CatchAndLogException();

        private async Task ShowCheckInboxDialogAsync()
        {
            // The page is closed before the dialog, so the dialog appears after navigating back.
            await CloseCommand.Execute();
            await _userInteractionService.ShowDefaultDialogAsync(
                Localization.DialogTitleMagicLinkSent,
                Localization.DialogMessageMagicLinkSent
            );
        }

        private void InitProperties()
        {
            InitShowsProgressIndicatorProperty();
            InitShowsEmailViewsProperty();
            InitShowsNameViewsProperty();
            InitShowsContinueButtonProperty();
            InitShowsSendSignInLinkButtonProperty();
        }

        private void InitShowsProgressIndicatorProperty()
            => Observable.Merge(
                                  this.WhenAnyObservable(x => x.SendSignInLinkCommand.IsExecuting),
                                  this.WhenAnyObservable(x => x.ContinueCommand.IsExecuting))
                         .ToPropertyEx(this, x => x.ShowsProgressIndicator)
                         .DisposeWith(Disposables);

        private void InitShowsEmailViewsProperty()
            => this.WhenAnyValue(x => x.ShowsNameViews)
                   .Negate()
                   .ToPropertyEx(this, x => x.ShowsEmailViews, initialValue: true)
                   .DisposeWith(Disposables);

        private void InitShowsNameViewsProperty()
            => this.WhenAnyObservable(x => x.IsWpCustomerCommand)
                   .Negate()
                   .ToPropertyEx(this, x => x.ShowsNameViews)
                   .DisposeWith(Disposables);

        private void InitShowsContinueButtonProperty()
            => this.WhenAnyValue(x => x.ShowsEmailViews)
                   .CombineLatestAsAnd(this.WhenAnyValue(x => x.ShowsProgressIndicator).Negate().Skip(1))
                   .ToPropertyEx(this, x => x.ShowsContinueButton, initialValue: true)
                   .DisposeWith(Disposables);

        private void InitShowsSendSignInLinkButtonProperty()
            => this.WhenAnyValue(x => x.ShowsNameViews)
                   .CombineLatestAsAnd(this.WhenAnyValue(x => x.ShowsProgressIndicator).Negate().Skip(1))
                   .ToPropertyEx(this, x => x.ShowsSendSignInLinkButton)
                   .DisposeWith(Disposables);

        public bool OnBackButtonPressed()
        {
            // Navigation is started but not awaited; returning true reports the back press as
            // handled.
            _navigationService.GoToAsync("..");
            return true;
        }

        /// <summary>
        /// Produces the found or not-found flag that ShowsNameViews is derived from.
        /// </summary>
        private ReactiveCommand<Unit, bool> IsWpCustomerCommand { get; set; }

        public ReactiveCommand<Unit, Unit> CloseCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> ContinueCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> SendSignInLinkCommand { get; private set; }

        [Reactive] public string Email { get; set; }
        [Reactive] public string FirstName { get; set; }
        [Reactive] public string LastName { get; set; }

        [ObservableAsProperty] public bool ShowsProgressIndicator { get; }
        [ObservableAsProperty] public bool ShowsEmailViews { get; }
        [ObservableAsProperty] public bool ShowsNameViews { get; }
        [ObservableAsProperty] public bool ShowsContinueButton { get; }
        [ObservableAsProperty] public bool ShowsSendSignInLinkButton { get; }
    }
}
