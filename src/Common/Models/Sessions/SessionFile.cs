/*
 * Records where a session file comes from: a remote URL, a local path, or the file picker. The
 * private constructor means only the three factories build instances, and each sets one source.
 * The object round-trips through JSON with snake_case keys.
 */
using Newtonsoft.Json;

namespace Belnono.UI.Common.Models.Sessions
{
    public class SessionFile
    {
        /// <summary>
        /// The raw URL is serialized through this private field, while the public FileUrl is
        /// excluded from JSON.
        /// </summary>
        [JsonProperty("file_url")]
        private string _fileUrl;

        public static SessionFile FromFileUrl(string fileUrl)
        {
            return new SessionFile { _fileUrl = fileUrl };
        }

        public static SessionFile FromFilePath(string filePath)
        {
            return new SessionFile { FilePath = filePath };
        }

        public static SessionFile FromFilePicker()
        {
            return new SessionFile { IsFromFilePicker = true };
        }

        private SessionFile() { }

        public override string ToString()
        {
            return string.Format(
                "[{0}: {1}={2}, {3}={4}, {5}={6}]",
                nameof(SessionFile),
                nameof(IsFromFilePicker), IsFromFilePicker,
                nameof(FilePath), FilePath,
                nameof(FileUrl), FileUrl
            );
        }

        [JsonIgnore]
        public string FileUrl => _fileUrl?.FixBrokenUrl();

        [JsonProperty("file_path")]
        public string FilePath { get; private set; }

        [JsonProperty("is_from_file_picker")]
        public bool IsFromFilePicker { get; private set; }

        public string ToJson() => JsonConvert.SerializeObject(this);
        public static SessionFile FromJson(string json) => JsonConvert.DeserializeObject<SessionFile>(json);
    }
}
