/*
 * Runs the recording screen's logic. A start command asks the audio service to begin recording and
 * emits a file path, and a stop command asks it to stop. IsRecording mirrors the service's
 * IsRecordingTicks stream. Every path the start command emits becomes a SessionFile and triggers
 * navigation to the create-session page. Errors from starting are first shown to the user and then
 * passed to CatchAndLogException. The constructor creates the commands first, so the navigation
 * subscription finds StartRecordingCommand already set.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Models.Sessions;
using Belnono.UI.Common.Services.Audio;
using Belnono.UI.Common.Services.Navigation;
using Belnono.UI.Common.Services.UserInteraction;
using Belnono.UI.Resources;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Xamarin.Essentials;

namespace Belnono.UI.Features.Record.ViewModels
{
  public sealed class RecordViewModel : ViewModelBase
  {
    private readonly IAudioService _audioService;
    private readonly INavigationService _navigationService;
    private readonly IUserInteractionService _userInteractionService;
    /// <summary>
    /// Emits the path string produced by the audio service. InitNavigationToCreateSessionPage
    /// consumes it.
    /// </summary>
    public ReactiveCommand<Unit, string> StartRecordingCommand { get; private set; }
    public ReactiveCommand<Unit, Unit>   StopRecordingCommand  { get; private set; }
    /// <summary>
    /// The Fody helper generates the backing field. Values arrive only through the ToPropertyEx
    /// call in InitProperties.
    /// </summary>
    [ObservableAsProperty] public bool IsRecording { get; }


    public RecordViewModel(IAudioService audioService, INavigationService navigationService,
                           IUserInteractionService userInteractionService)
    {
      _audioService           = audioService;
      _navigationService      = navigationService;
      _userInteractionService = userInteractionService;
      InitCommands();
      InitProperties();
      InitNavigationToCreateSessionPage();
    }


    private void InitCommands()
    {
      StartRecordingCommand = ReactiveCommand.CreateFromObservable(StartRecording);
      StopRecordingCommand = ReactiveCommand.CreateFromObservable<Unit, Unit>(_ => 
        _audioService.StopRecording());
    }
    

    /// <summary>
    /// Runs once per execution of StartRecordingCommand. ShowErrorToUser sees a failure before
    /// CatchAndLogException handles it.
    /// </summary>
    private IObservable<string> StartRecording()
    {
      return _audioService
        .StartRecording()
        .DoOnError(ShowErrorToUser) // e.g. permission rejected
        .CatchAndLogException();
    }


    /// <summary>
    /// A PermissionException gets its own dialog with a single default button, and its message is
    /// not shown. Any other exception goes to the generic error dialog together with the exception.
    /// Neither dialog task is awaited, so the method returns at once.
    /// </summary>
    private void ShowErrorToUser(Exception e)
    {
      switch (e)
      {
        case PermissionException _:
          _userInteractionService.ShowAsDialogAsync(new UserInfoBuilder()
                                                      .WithTitle(Localization.DialogTitleRecordAudioPermission)
                                                      .WithMessage(Localization.DialogMessageRecordAudioPermission)
                                                      .WithDefaultButton(Localization.Ok)
                                                      .Build());
          break;
        default:
          _userInteractionService.ShowErrorDialogAsync(Localization.DialogTitleUnexpectedError, e);
          break;
      }
    }


    private void InitProperties()
    {
      // The subscription is tied to Disposables, so the property stops updating when the view
      // model's disposables are released.
      _audioService.IsRecordingTicks
        .ToPropertyEx(this, x => x.IsRecording)
        .DisposeWith(Disposables);
    }


    private void InitNavigationToCreateSessionPage()
    {
      // WhenAnyObservable follows the command's output. Each path is wrapped with
      // SessionFile.FromFilePath, and the navigation task becomes an observable via SelectMany.
      // Navigation failures are logged rather than ending the app.
      this.WhenAnyObservable(x => x.StartRecordingCommand)
        .Select(SessionFile.FromFilePath)
        .SelectMany(x => _navigationService
          .GoToAsync(NavigationPaths.ToCreateSessionPage(x))
          .ToObservable())
        .CatchAndLogException()
        .SubscribeSafe()
        .DisposeWith(Disposables);
    }
  }
}
