/*
 * Records audio from the microphone through Plugin.AudioRecorder once microphone permission is
 * granted, and publishes whether recording is running. StartRecording asks for permission if
 * needed, starts the recorder and completes with the file path only when the recording ends.
 * StopRecording ends it. IsRecordingTicks replays the latest recording state to new subscribers.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Belnono.UI.Common.Services.Permission;
using Plugin.AudioRecorder;
using Xamarin.Essentials;

namespace Belnono.UI.Common.Services.Audio
{
    public sealed class AudioService : IAudioService, IDisposable
    {
        readonly AudioRecorderService _recorderService;
        readonly IPermissionService _permissionService;
        readonly ISubject<bool> _isRecordingSubject;

        public AudioService(IPermissionService permissionService)
        {
            _permissionService = permissionService;
            // Silence and timeout stops are off, so a recording runs until StopRecording is
            // called.
            _recorderService = new AudioRecorderService
            {
                StopRecordingOnSilence = false,
                StopRecordingAfterTimeout = false
            };
            // A BehaviorSubject starting at false, so subscribers get "not recording" until a
            // recording starts.
            _isRecordingSubject = new BehaviorSubject<bool>(false);
            _recorderService.AudioInputReceived += HandleAudioInputReceived;
        }

        /// <summary>
        /// Republishes the recorder's own IsRecording flag whenever it reports audio input, which
        /// keeps the ticks in step with the recorder.
        /// </summary>
        void HandleAudioInputReceived(object sender, string e)
        {
            _isRecordingSubject.OnNext(_recorderService.IsRecording);
        }

        public IObservable<string> StartRecording()
        {
            return StartRecordingAsync().ToObservable();
        }

        async Task<string> StartRecordingAsync()
        {
            if (await IsRecordingAudioPermitted())
            {
                // The first await only starts the recorder. The task it returns finishes when the
                // recording ends, so true is published in between.
                var recordTask = await _recorderService.StartRecording();
                _isRecordingSubject.OnNext(true);
                // Falls back to the recorder's FilePath when the finished recording task yields
                // null.
                return await recordTask ?? _recorderService.FilePath;
            }
            throw new PermissionException("Record audio permission was not granted");
        }

        /// <summary>
        /// The short-circuiting || means the user is asked only when the current status is not
        /// already Granted.
        /// </summary>
        async Task<bool> IsRecordingAudioPermitted()
        {
            return await _permissionService.CheckStatusAsync<Permissions.Microphone>() == PermissionStatus.Granted ||
                   await _permissionService.RequestAsync<Permissions.Microphone>() == PermissionStatus.Granted;
        }

        public IObservable<Unit> StopRecording(bool continueProcessing = true)
        {
            return _recorderService.StopRecording(continueProcessing)
                                   .ToObservable();
        }

        /// <summary>
        /// Only detaches the event handler.
        /// </summary>
        public void Dispose()
        {
            _recorderService.AudioInputReceived -= HandleAudioInputReceived;
        }

        public IObservable<bool> IsRecordingTicks => _isRecordingSubject.AsObservable();
    }
}
