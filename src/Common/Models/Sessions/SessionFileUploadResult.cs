/*
 * Holds the outcome of an upload for a session and serializes it to JSON. A success carries the
 * download URL under file_url, and a failure leaves it null.
 */
using Newtonsoft.Json;

namespace Belnono.UI.Common.Models.Sessions
{
    public class SessionFileUploadResult
    {
        public static SessionFileUploadResult AsSuccess(string sessionId, string downloadUrl)
        {
            return new SessionFileUploadResult(sessionId, downloadUrl);
        }

        public static SessionFileUploadResult AsFailure(string sessionId)
        {
            return new SessionFileUploadResult(sessionId, null);
        }

        /// <summary>
        /// Private, so the two factories are the only way to create a result.
        /// </summary>
        private SessionFileUploadResult(string sessionId, string fileUrl)
        {
            SessionId = sessionId;
            FileUrl = fileUrl;
        }

        [JsonProperty("session_id")]
        public string SessionId { get; }

        [JsonProperty("file_url")]
        public string FileUrl { get; }

        public string ToJson() => JsonConvert.SerializeObject(this);
    }
}
