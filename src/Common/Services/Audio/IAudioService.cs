/*
 * Audio recording control: StartRecording emits a string, StopRecording can skip further
 * processing, and IsRecordingTicks streams recording state.
 */
namespace Belnono.UI.Common.Services.Audio {
    using System;
    using System.Reactive;

    public interface IAudioService {
        IObservable<string> StartRecording();
        IObservable<Unit> StopRecording(bool continueProcessing = true);
        IObservable<bool> IsRecordingTicks { get; }
    }
}
