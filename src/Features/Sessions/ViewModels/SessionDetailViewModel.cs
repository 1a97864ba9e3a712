/*
 * Backs a session detail screen. It streams one session from the repository into SessionDetail and
 * derives a formatted creation date, three visibility flags and a status text from that session's
 * status and from the running commands. When the page was opened with a file and the session is
 * still Created, it uploads the file (or reuses a known URL) and reports the outcome to a Firebase
 * callable function. The constructor builds the commands before the properties, because several
 * property pipelines read the commands' IsExecuting streams. Every subscription is added to
 * Disposables.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Belnono.UI.Common.Base;
using Belnono.UI.Common.Extensions;
using Belnono.UI.Common.Models.Sessions;
using Belnono.UI.Common.Repositories;
using Belnono.UI.Common.Services.Analytics;
using Belnono.UI.Common.Services.Config;
using Belnono.UI.Common.Services.FilePicker;
using Belnono.UI.Common.Services.Helper;
using Belnono.UI.Common.Services.Navigation;
using Belnono.UI.Common.Services.Scheduler;
using Belnono.UI.Common.Services.Sharing;
using Belnono.UI.Common.Services.Upload;
using Belnono.UI.Common.Services.UserInteraction;
using Belnono.UI.Features.Sessions.Models;
using Belnono.UI.Resources;
using Genesis.Observables;
using Plugin.Firebase.Functions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;

namespace Belnono.UI.Features.Sessions.ViewModels {
  public sealed class SessionDetailViewModel : ViewModelBase {
    readonly SessionDetailPageParams _pageParams;
    readonly IAnalyticsService _analyticsService;
    readonly IConfigService _configService;
    readonly IFilePickerService _filePickerService;
    readonly INavigationService _navigationService;
    readonly ISchedulerService _schedulerService;
    readonly ISharingService _sharingService;
    readonly IUploadService _uploadService;
    readonly IUserInteractionService _userInteractionService;
    readonly ISessionsRepository _sessionsRepository;
    readonly IFirebaseFunctions _firebaseFunctions;

    public SessionDetailViewModel(SessionDetailPageParams pageParams, IAnalyticsService analyticsService,
      IConfigService configService, IFilePickerService filePickerService, INavigationService navigationService,
      ISchedulerService schedulerService, ISharingService sharingService, IUploadService uploadService,
      IUserInteractionService userInteractionService, ISessionsRepository sessionsRepository,
      IFirebaseFunctions firebaseFunctions) {
      _pageParams = pageParams;
      _analyticsService = analyticsService;
      _configService = configService;
      _filePickerService = filePickerService;
      _navigationService = navigationService;
      _schedulerService = schedulerService;
      _sharingService = sharingService;
      _uploadService = uploadService;
      _userInteractionService = userInteractionService;
      _sessionsRepository = sessionsRepository;
      _firebaseFunctions = firebaseFunctions;

      // Commands must exist first: InitSessionDetailProperty dereferences
      // DeleteCommand.IsExecuting directly, and UploadSessionFileIfNeeded invokes
      // HandleUploadSessionFileCommand.
      InitCommands();
      InitProperties();
      UploadSessionFileIfNeeded();

      _analyticsService.TrackEvent(AnalyticsEvents.ShowSession());
    }

    void InitCommands() {
      HandleUploadSessionFileCommand =
        ReactiveCommand.CreateFromObservable((Unit _) => HandleUploadSessionFile());

      GoBackCommand = ReactiveCommand.CreateFromTask(async _ => await _navigationService.GoToAsync(".."));
      ShareCommand = ReactiveCommand.CreateFromTask(async _ => await ShareAsync());
      DeleteCommand = ReactiveCommand.CreateFromObservable((Unit _) => Delete());

      // Exceptions from all four commands are routed to one logged error dialog, so a failing
      // command is reported to the user.
      Observable
        .Merge(
          HandleUploadSessionFileCommand.ThrownExceptions,
          GoBackCommand.ThrownExceptions,
          ShareCommand.ThrownExceptions,
          DeleteCommand.ThrownExceptions)
        .LogThrownException()
        .SubscribeSafe(e => _userInteractionService.ShowErrorDialogAsync(Localization.DialogTitleUnexpectedError, e))
        .DisposeWith(Disposables);
    }

    /// <summary>
    /// GetSessionFileUploadResult turns an upload failure into a failure result instead of an
    /// error, so the callable function is called for failed uploads as well as successful ones.
    /// </summary>
    IObservable<Unit> HandleUploadSessionFile() =>
      GetSessionFileUploadResult(_pageParams.SessionId) //
        .SelectMany(UpdateSessionsFileUrlInFirestore);

    /// <summary>
    /// If the page parameters already carry a FileUrl, nothing is uploaded and that URL is reported
    /// as a success. Otherwise it uploads, fetches the download URL for the session id and wraps it
    /// as a success; any error becomes AsFailure(sessionId).
    /// </summary>
    IObservable<SessionFileUploadResult> GetSessionFileUploadResult(string sessionId) {
      if (_pageParams.File.FileUrl != null) {
        return Observable.Return(SessionFileUploadResult.AsSuccess(sessionId, _pageParams.File.FileUrl));
      }
      return UploadSessionFile(sessionId) //
        .SelectMany(_ => _uploadService.GetDownloadUrl(sessionId)) //
        .Select(x => SessionFileUploadResult.AsSuccess(sessionId, x)) //
        .CatchAndLogException(SessionFileUploadResult.AsFailure(sessionId));
    }

    /// <summary>
    /// Picked files are uploaded as a stream with the picked name's extension, so "talk.m4a" is
    /// stored with ".m4a"; other files are uploaded from their FilePath.
    /// </summary>
    IObservable<Unit> UploadSessionFile(string sessionId) {
      var fileData = _filePickerService.PickedFileData;
      return _pageParams.File.IsFromFilePicker
        ? _uploadService.StartUpload(sessionId, fileData.GetStream(), Path.GetExtension(fileData.FileName))
        : _uploadService.StartUpload(sessionId, _pageParams.File.FilePath);
    }

    /// <summary>
    /// Sends the serialized upload result to the HandleSessionFileUploadResult callable and exposes
    /// the returned task as an observable.
    /// </summary>
    IObservable<Unit> UpdateSessionsFileUrlInFirestore(SessionFileUploadResult uploadResult) =>
      _firebaseFunctions //
        .GetHttpsCallable(FirebaseFunctionNames.HandleSessionFileUploadResult)
        .CallAsync(uploadResult.ToJson())
        .ToObservable();

    /// <summary>
    /// Shares a link that points the GenerateSessionPdf cloud function at this session, built from
    /// the remote-config base URL as "{base}/{function}?session_id={id}".
    /// </summary>
    Task ShareAsync() {
      var subject = Localization.ShareSubjectSessionDetail;
      var text = Localization.ShareTextSessionDetail;
      var urlCloudFunctions = _configService.GetRemoteString(RemoteConfigKeys.BaseUrlCloudFunctions);
      var url = $"{urlCloudFunctions}/{FirebaseFunctionNames.GenerateSessionPdf}?session_id={_pageParams.SessionId}";
      return _sharingService.ShareText(subject, text, url);
    }

    /// <summary>
    /// Defer runs the repository delete on each execution instead of once when the command is
    /// built. The delete event is tracked only after the repository emits, and navigation back
    /// follows. Errors are shown in a dialog and then handed to CatchAndLogException.
    /// </summary>
    IObservable<Unit> Delete() =>
      Observable //
        .Defer(
          () => _sessionsRepository
            .DeleteSessionDetail(SessionDetail)
            .Do(_ => _analyticsService.TrackEvent(AnalyticsEvents.DeleteSession()))) //
        .SelectMany(_ => _navigationService.GoToAsync("..").ToObservable()) //
        .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Localization.DialogTitleUnexpectedError, e))
        .CatchAndLogException();

    void InitProperties() {
      InitSessionDetailProperty();
      InitCreationDateStringProperty();
      InitShowsProgressIndicatorProperty();
      InitShowsContentViewProperty();
      InitShowsErrorViewProperty();
      InitUserInfoTextProperty();
    }

    void InitSessionDetailProperty() {
      // TakeUntil stops listening to the session once deletion starts, so updates pushed while the
      // document is being removed no longer reach SessionDetail. A load error is shown in a dialog
      // before CatchAndLogException handles it.
      Observable //
        .Defer(() => _sessionsRepository.GetSessionDetail(_pageParams.SessionId))
        .TakeUntil(DeleteCommand.IsExecuting.WhereIsTrue())
        .DoOnError(e => _userInteractionService.ShowErrorDialogAsync(Localization.DialogTitleUnexpectedError, e))
        .CatchAndLogException()
        .ObserveOn(_schedulerService.Main)
        .ToPropertyEx(this, x => x.SessionDetail)
        .DisposeWith(Disposables);
    }

    void InitCreationDateStringProperty() {
      // Formats as a two-digit day, a dot, the full month name and a four-digit year.
      this.WhenAnyValue(x => x.SessionDetail.CreationDate) //
        .Select(x => x.ToString("dd. MMMM yyyy"))
        .ObserveOn(_schedulerService.Main)
        .ToPropertyEx(this, x => x.CreationDateString)
        .DisposeWith(Disposables);
    }

    void InitShowsProgressIndicatorProperty() {
      // Status-based visibility is merged with DeleteCommand.IsExecuting, so the latest emission
      // wins: status Ready yields false, then a delete starting yields true.
      IObservable<bool> progressIndicatorObservable = this
        .WhenAnyValue(x => x.SessionDetail.Status) //
        .Select(ShouldShowProgressIndicator);

      Observable
        .Merge(
          progressIndicatorObservable,
          this.WhenAnyObservable(x => x.DeleteCommand.IsExecuting))
        .ToPropertyEx(this, x => x.ShowsProgressIndicator)
        .DisposeWith(Disposables);
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so Transcribing always shows progress, while Created or
    /// Uploaded show it only when the page was opened with a file.
    /// </summary>
    bool ShouldShowProgressIndicator(SessionStatus status) =>
      status == SessionStatus.Transcribing ||
      (status == SessionStatus.Created || status == SessionStatus.Uploaded) && _pageParams.File != null;

    void InitShowsContentViewProperty() {
      // Content is shown only for a Ready session while no progress indicator is visible.
      this
        .WhenAnyValue(x => x.SessionDetail.Status, x => x.ShowsProgressIndicator) //
        .Select(x => x.Item1 == SessionStatus.Ready && !x.Item2)
        .ToPropertyEx(this, x => x.ShowsContentView)
        .DisposeWith(Disposables);
    }

    void InitShowsErrorViewProperty() {
      this
        .WhenAnyValue(x => x.SessionDetail.Status, x => x.ShowsProgressIndicator) //
        .Select(x => ShouldShowErrorView(x.Item1, x.Item2))
        .ToPropertyEx(this, x => x.ShowsErrorView)
        .DisposeWith(Disposables);
    }

    /// <summary>
    /// Progress hides the error view. A Created session without a file counts as an error, because
    /// no upload will be started for it.
    /// </summary>
    bool ShouldShowErrorView(SessionStatus status, bool showsProgressIndicator) {
      if (showsProgressIndicator) return false;
      switch (status) {
      case SessionStatus.UploadFailed:
      case SessionStatus.TranscriptionFailed:
        return true;
      default:
        return status == SessionStatus.Created && _pageParams.File == null;
      }
    }

    void InitUserInfoTextProperty() {
      // Deletion, status and upload progress texts are merged, so UserInfoText holds whichever of
      // the three emitted last.
      var deleteProgress = this
        .WhenAnyObservable(x => x.DeleteCommand.IsExecuting) //
        .WhereIsTrue()
        .Select(x => Localization.LabelSessionDetailProgressDeletion);

      Observable
        .Merge(deleteProgress, GetUserInfoTextByStatus(), GetUserInfoTextByUploadProgress()) //
        .ToPropertyEx(this, x => x.UserInfoText)
        .DisposeWith(Disposables);
    }

    /// <summary>
    /// Each time the upload command starts, progress fractions become a percentage text; Math.Round
    /// uses banker's rounding, so 0.437 gives 44 and 0.125 gives 12.
    /// </summary>
    IObservable<string> GetUserInfoTextByUploadProgress() =>
      this
        .WhenAnyObservable(x => x.HandleUploadSessionFileCommand.IsExecuting) //
        .WhereIsTrue()
        .SelectMany(_ => GetUploadProgressFractions())
        .Select(x => Localization.LabelSessionDetailProgressUploading.WithParams(Math.Round(x * 100)));

    /// <summary>
    /// When no upload job is running for the session, a single 1 is emitted, which the caller shows
    /// as 100.
    /// </summary>
    IObservable<double> GetUploadProgressFractions() {
      return _uploadService.IsJobRunning(_pageParams.SessionId)
        ? _uploadService.GetProgressFractions(_pageParams.SessionId)
        : Observable.Return(1d);
    }

    IObservable<string> GetUserInfoTextByStatus() =>
      this
        .WhenAnyValue(x => x.SessionDetail.Status) //
        .Select(GetUserInfoTextByStatus)
        .DebugWriteLine();

    /// <summary>
    /// Created shows 0 percent uploading when a file was given and the upload-failed text when not.
    /// Ready and any other status give an empty string.
    /// </summary>
    string GetUserInfoTextByStatus(SessionStatus status) {
      switch (status) {
      case SessionStatus.Created:
        return _pageParams.File is null
          ? Localization.LabelSessionDetailUploadFailed
          : Localization.LabelSessionDetailProgressUploading.WithParams(0);
      case SessionStatus.Transcribing:
        return Localization.LabelSessionDetailProgressTranscribing;
      case SessionStatus.Uploaded:
        return Localization.LabelSessionDetailProgressUploaded;
      case SessionStatus.UploadFailed:
        return Localization.LabelSessionDetailUploadFailed;
      case SessionStatus.TranscriptionFailed:
        return Localization.LabelSessionDetailTranscriptionFailed;
      default:
        return string.Empty;
      }
    }

    void UploadSessionFileIfNeeded() {
      // Without a file there is nothing to upload.
      if (_pageParams.File is null) return;

      // FirstAsync checks only the first status value, so a later change back to Created does not
      // start another upload.
      this
        .WhenAnyValue(x => x.SessionDetail.Status)
        .FirstAsync()
        .Where(x => x == SessionStatus.Created)
        .ToUnit()
        .InvokeCommand(HandleUploadSessionFileCommand)
        .DisposeWith(Disposables);
    }

    /// <summary>
    /// The navigation task is not awaited, and true is returned in every case.
    /// </summary>
    public bool OnBackButtonPressed() {
      _navigationService.GoToAsync("..");
      return true;
    }

    /// <summary>
    /// Private because it is invoked only by UploadSessionFileIfNeeded; its IsExecuting drives the
    /// upload progress text.
    /// </summary>
    ReactiveCommand<Unit, Unit> HandleUploadSessionFileCommand { get; set; }
    public ReactiveCommand<Unit, Unit> GoBackCommand { get; private set; }
    public ReactiveCommand<Unit, Unit> ShareCommand { get; private set; }
    public ReactiveCommand<Unit, Unit> DeleteCommand { get; private set; }
    /// <summary>
    /// Getters marked ObservableAsProperty are filled by the ToPropertyEx calls in the Init
    /// methods.
    /// </summary>
    public SessionDetail SessionDetail { [ObservableAsProperty] get; }
    public bool ShowsProgressIndicator { [ObservableAsProperty] get; }
    public bool ShowsContentView { [ObservableAsProperty] get; }
    public bool ShowsErrorView { [ObservableAsProperty] get; }
    public string UserInfoText { [ObservableAsProperty] get; }
    public string CreationDateString { [ObservableAsProperty] get; }

  }
}
