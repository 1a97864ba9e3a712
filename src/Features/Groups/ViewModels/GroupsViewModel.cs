/*
 * Loads the groups of one board from the repository into a read-only collection for display,
 * sorted newest first, and holds the currently selected group. The constructor stores its
 * services, creates the command, then starts the subscription that fills the collection. That
 * subscription is tied to the base class disposables. Running the command clears the selection
 * again right away.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using System.Linq;
using System.Reactive;
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Extensions;
using Belnono.UI.Common.Models.Sessions;
using Belnono.UI.Common.Repositories;
using Belnono.UI.Common.Services.Scheduler;
using Belnono.UI.Common.Services.UserInteraction;
using DynamicData;
using DynamicData.Binding;
using Belnono.UI.Resources;
using ReactiveUI.Fody.Helpers;

namespace Belnono.UI.Features.Groups.ViewModels
{
    public sealed class GroupsViewModel : ViewModelBase
    {
        private readonly string                   _boardId;
        private readonly ISchedulerService        _schedulerService;
        private readonly IUserInteractionService  _userInteractionService;
        private readonly IGroupsRepository        _groupsRepository;
        
        /// <summary>
        /// Bind in InitProperties assigns this field during construction, and that subscription
        /// keeps it up to date, so Groups returns this same instance from then on.
        /// </summary>
        private ReadOnlyObservableCollection<Group> _groups;
        
        public GroupsViewModel(
            string boardId,
            ISchedulerService schedulerService,
            IUserInteractionService userInteractionService,
            IGroupsRepository groupsRepository)
        {
            _boardId = boardId;
            _schedulerService = schedulerService;
            _userInteractionService = userInteractionService;
            _groupsRepository = groupsRepository;
            
            InitCommands();
            InitProperties();
        }

        private void InitCommands() => 
            SelectGroupCommand = ReactiveCommand.CreateFromObservable<Unit, Unit>(_ => SelectGroup());

        /// <summary>
        /// Resets SelectedGroup to null so that choosing the same group again counts as a new
        /// selection.
        /// </summary>
        private IObservable<Unit> SelectGroup()
        {
            SelectedGroup = null; 
            return Observables.Unit;
        }

        private void InitProperties()
        {
            // Each emitted list is ordered by CreationDate descending, newest first. An error
            // shows the unexpected-error dialog and is then caught and logged. Results move to the
            // main scheduler because Bind changes the collection the view is bound to.
            _groupsRepository
                .GetGroups(_boardId)
                .Select(x => x.OrderByDescending(y => y.CreationDate))
                .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Localization.DialogTitleUnexpectedError, e))
                .CatchAndLogException()
                .ObserveOn(_schedulerService.Main)
                .Bind(out _groups)
                .DisposeMany()
                .SubscribeSafe()
                .DisposeWith(Disposables);
        }
        
        public ReactiveCommand<Unit, Unit> SelectGroupCommand { get; private set; }
        
        public ReadOnlyObservableCollection<Group> Groups => _groups;
        
        [Reactive] public Group SelectedGroup { get; set; }
    }
}
