/*
 * Loads boards from the repository into a UI-bound read-only collection, newest first, and exposes
 * a command that clears the selected board. The constructor wires the command first and then
 * starts the load, whose subscription lives as long as the base class's Disposables. The view
 * writes a tapped board into SelectedBoard and then runs SelectBoardCommand, so a selection lasts
 * only until the command resets it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Models.Sessions;
using Belnono.UI.Common.Repositories;
using Belnono.UI.Common.Services.Scheduler;
using Belnono.UI.Common.Services.UserInteraction;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Xamarin.Forms;
using static Belnono.UI.Resources.Localization;

namespace Belnono.UI.Features.Boards.ViewModels
{
    public sealed class BoardsViewModel : ViewModelBase
    {
        private readonly ISchedulerService _schedulerService;
        private readonly IUserInteractionService _userInteractionService;
        private readonly IBoardsRepository _boardsRepository;

        /// <summary>
        /// Filled through Bind's out parameter in InitProperties, which runs in the constructor, so
        /// Boards is set once construction finishes.
        /// </summary>
        private ReadOnlyObservableCollection<Board> _boards;

        public BoardsViewModel(ISchedulerService schedulerService, IUserInteractionService userInteractionService, IBoardsRepository boardsRepository)
        {
            _schedulerService = schedulerService;
            _userInteractionService = userInteractionService;
            _boardsRepository = boardsRepository;

            InitCommands();
            InitProperties();
        }

        private void InitCommands()
        {
            SelectBoardCommand = ReactiveCommand.CreateFromObservable((Unit _) => SelectBoard());
        }

        /// <summary>
        /// Runs after the view has written SelectedBoard. Resetting it to null lets a later tap on
        /// the same board change the value again.
        /// </summary>
        private IObservable<Unit> SelectBoard()
        {
            SelectedBoard = null!;
            return Observables.Unit;
        }

        private void InitProperties()
        {
            // Defer postpones the repository call until subscription. ObserveOn moves results to
            // the main scheduler before Bind changes the UI-bound collection. On error a dialog is
            // shown first, then CatchAndLogException handles it.
            Observable
                .Defer(() => _boardsRepository
                    .GetBoards()
                    .Select(x => x.OrderByDescending(y => y.CreationDate)))
                .ObserveOn(_schedulerService.Main)
                .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(DialogTitleUnexpectedError, e))
                .CatchAndLogException()
                .Bind(out _boards, Disposables)
                .DisposeMany()
                .SubscribeSafe()
                .DisposeWith(Disposables);
        }

        public ReactiveCommand<Unit, Unit> SelectBoardCommand { get; private set; }

        public ReadOnlyObservableCollection<Board> Boards => _boards;

        [Reactive] public Board SelectedBoard { get; set; }
    }
}
