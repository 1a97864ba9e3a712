/*
 * Session states, including separate failure states for upload and transcription.
 */
namespace Belnono.UI.Common.Models.Sessions {
    public enum SessionStatus {
        Created,
        Uploaded,
        UploadFailed,
        Transcribing,
        TranscriptionFailed,
        Ready
    }
}
