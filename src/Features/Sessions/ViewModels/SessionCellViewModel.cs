/*
 * Backs one row in a list of sessions, showing its title and a two-line creation date and offering
 * commands to rename the session or open its detail page. Renaming asks the user for a new title,
 * shows it immediately and writes it through the sessions repository, putting the old title back
 * if the write fails. Errors from either command end up in one shared error dialog. Equality uses
 * the displayed values rather than the session's identity.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Belnono.UI.Common.Models.Sessions;
using Belnono.UI.Common.Repositories;
using Belnono.UI.Common.Services.Navigation;
using Belnono.UI.Common.Services.UserInteraction;
using Belnono.UI.Resources;
using Genesis.Logging;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Belnono.UI.Features.Sessions.ViewModels
{
    public sealed class SessionCellViewModel : Common.Base.ViewModelBase
    {
        private readonly Session _session;
        private readonly INavigationService _navigationService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly ISessionsRepository _sessionsRepository;

        public delegate SessionCellViewModel Factory(Session session);

        [Reactive]
        public string Title { get; private set; }

        /// <summary>
        /// The format puts day and month on one line and the year on the next, so a date of 5 March
        /// 2021 yields "05.03\n2021".
        /// </summary>
        public string CreationDateString => string.Format("{0:dd.MM\nyyyy}", _session?.CreationDate);

        public ReactiveCommand<Unit, Unit> EditTitleCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> NavigateToDetailsCommand { get; private set; }

        public SessionCellViewModel(Session session, INavigationService navigationService, IUserInteractionService userInteractionService, ISessionsRepository sessionsRepository)
        {
            _session = session;
            _navigationService = navigationService;
            _userInteractionService = userInteractionService;
            _sessionsRepository = sessionsRepository;
            // Title is copied once here, so later renames change only this view model's Title and
            // not the Session object.
            Title = session.Title;
            InitCommands();
        }

        private void InitCommands()
        {
            EditTitleCommand = ReactiveCommand.CreateFromTask(EditTitleAsync);
            NavigateToDetailsCommand = ReactiveCommand.CreateFromTask(() => _navigationService.GoToAsync(NavigationPaths.ToSessionDetailPage(_session.Id)));

            // Both commands' ThrownExceptions are merged into one subscription, so either failure
            // opens the same dialog; the subscription is tied to Disposables.
            EditTitleCommand.ThrownExceptions.Merge(NavigateToDetailsCommand.ThrownExceptions)
                            .SubscribeSafe(e => _userInteractionService.ShowErrorDialogAsync(Localization.DialogTitleUnexpectedError, e))
                            .DisposeWith(Disposables);
        }

        private async Task EditTitleAsync()
        {
            var userInput = await AskForTitleAsync();
            // A null or empty answer from the prompt leaves the title and repository untouched.
            if (!string.IsNullOrEmpty(userInput))
            {
                await HandleUpdateTitle(userInput);
            }
        }

        /// <summary>
        /// The prompt is pre-filled with the current Title.
        /// </summary>
        private Task<string> AskForTitleAsync() =>
            _userInteractionService.ShowAsPromptAsync(new UserInfoBuilder()
                                                      .WithTitle(Localization.DialogTitleUpdateSessionTitle)
                                                      .WithMessage(Localization.DialogMessageUpdateSessionTitle)
                                                      .WithInitialEntryValue(Title)
                                                      .WithDefaultButton(Localization.ButtonTextSave)
                                                      .WithCancelButton(Localization.ButtonTextCancel)
                                                      .Build());

        private async Task HandleUpdateTitle(string title)
        {
            var previousTitle = Title;
            // Title is set before the repository call so the cell shows the new value right away.
            Title = title;
            try
            {
                await _sessionsRepository.UpdateTitle(_session.Id, title);
            }
            catch (Exception)
            {
                // On failure the old title is restored and the exception rethrown, which lets
                // EditTitleCommand.ThrownExceptions show the error dialog.
                Title = previousTitle;
                throw;
            }
        }

        /// <summary>
        /// The hash follows the current Title, so it changes after a successful rename; two cells
        /// with the same title and creation day compare equal even for different sessions.
        /// </summary>
        public override int GetHashCode() => (Title, CreationDateString).GetHashCode();

        public override bool Equals(object obj)
        {
            if (obj is SessionCellViewModel viewModel)
            {
                return (Title, CreationDateString).Equals((viewModel.Title, viewModel.CreationDateString));
            }
            return false;
        }
    }
}
