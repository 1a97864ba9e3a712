/*
 * Names of Firebase cloud functions, covering FCM token registration, session detail creation, PDF
 * generation, upload result handling, data validation and copying sessions to the default board.
 */
namespace Belnono.UI.Common.Services.Helper {
    public static class FirebaseFunctionNames {
        public const string RegisterFcmToken = "registerFcmToken";
        public const string UnregisterFcmToken = "unregisterFcmToken";
        public const string CreateSessionDetail = "createSessionDetail";
        public const string GenerateSessionPdf = "generateSessionPdf";
        public const string HandleSessionFileUploadResult = "handleSessionFileUploadResult";
        public const string ValidateData = "validateData";
        public const string CopySessionsToDefaultBoard = "copySessionsToDefaultBoard";
    }
}
