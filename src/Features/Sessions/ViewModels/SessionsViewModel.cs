/*
 * Loads the sessions of one board and group from the repository and exposes them newest first as
 * cell view models. Fetching, sorting and mapping run on the task pool. Each result then waits 250
 * ms, moves to the main scheduler, hides the progress indicator and is bound into SessionCells. A
 * result equal to the current cells is dropped before binding. Errors are shown in a dialog and
 * then passed to CatchAndLogException.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Repositories;
using Belnono.UI.Common.Services.Scheduler;
using Belnono.UI.Common.Services.UserInteraction;
using Belnono.UI.Resources;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Xamarin.Essentials;

namespace Belnono.UI.Features.Sessions.ViewModels
{
  public sealed class SessionsViewModel : ViewModelBase
  {
    private readonly string _boardId;
    private readonly string _groupId;
    private readonly IUserInteractionService _userInteractionService;
    private readonly ISchedulerService _schedulerService;
    private readonly ISessionsRepository _sessionsRepository;
    private readonly SessionCellViewModel.Factory _sessionCellFactory;
    /// <summary>
    /// Assigned through Bind(ref ...) in InitProperties. SessionCells reads it.
    /// </summary>
    private ReadOnlyObservableCollection<SessionCellViewModel> _sessionCells;
    [Reactive] public bool ShowsProgressIndicator { get; private set; }


    public SessionsViewModel(string boardId, string groupId, ISchedulerService schedulerService,
                             IUserInteractionService userInteractionService, ISessionsRepository sessionsRepository,
                             SessionCellViewModel.Factory sessionCellFactory)
    {
      // Starts as true and is cleared when the first result reaches the main scheduler.
      ShowsProgressIndicator = true;
      _boardId               = boardId;
      _groupId               = groupId;
      _schedulerService      = schedulerService;
      _userInteractionService = userInteractionService;
      _sessionsRepository     = sessionsRepository;
      _sessionCellFactory     = sessionCellFactory;
      InitProperties();
    }


    private void InitProperties()
    {
      // Defer postpones the repository call until subscription, which SubscribeOn places on the
      // task pool. The Where step compares the new cells with the ones currently bound, so an
      // unchanged result skips the delay, the rebind and the indicator update. The sessions are
      // ordered by CreationDate descending before the factory wraps each one in a cell. The
      // subscription is disposed with Disposables.
      Observable.Defer(() => _sessionsRepository.GetSessions(_boardId, _groupId)
                  .ObserveOn(_schedulerService.TaskPool)
                  .Select(sessions =>
                    sessions.OrderByDescending(x => x.CreationDate)
                            .Select(x => _sessionCellFactory(x)))
                  .Where(x => !x.SequenceEqualSafe(_sessionCells)))
        .SubscribeOn(_schedulerService.TaskPool)
        .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Localization.DialogTitleUnexpectedError, e))
        .CatchAndLogException()
        .Delay(TimeSpan.FromMilliseconds(250))
        .ObserveOn(_schedulerService.Main)
        .Do(_ => ShowsProgressIndicator = false)
        .Bind(ref _sessionCells, Disposables)
        .DisposeMany()
        .SubscribeSafe()
        .DisposeWith(Disposables);
    }


    public ReadOnlyObservableCollection<SessionCellViewModel> SessionCells => _sessionCells;
  }
}
