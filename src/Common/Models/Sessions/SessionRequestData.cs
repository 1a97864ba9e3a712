/*
 * Builds the JSON request body for creating a session in a workspace, with snake_case keys and a
 * nested input description. The paired response type reads back the new session id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Belnono.UI.Common.Models.Sessions
{
    public sealed class SessionRequestData
    {
        public SessionRequestData(string workspaceId, string title, Board board, Group group, SessionInput input)
        {
            WorkspaceId = workspaceId;
            Title = title;
            Board = board;
            Group = group;
            Input = input;
        }

        [JsonProperty("workspace_id")]
        public string WorkspaceId { get; private set; }

        [JsonProperty("title")]
        public string Title { get; private set; }

        [JsonProperty("board")]
        public Board Board { get; private set; }

        [JsonProperty("group")]
        public Group Group { get; private set; }

        [JsonProperty("input")]
        public SessionInput Input { get; private set; }

        /// <summary>
        /// Input is serialized as a nested object using its own property names and enum converters.
        /// </summary>
        public string ToJson() => JsonConvert.SerializeObject(this);
    }

    /// <summary>
    /// No constructor sets SessionId, and its setter is private, so its value comes from JSON
    /// deserialization.
    /// </summary>
    public sealed class SessionResponseData
    {
        [JsonProperty("session_id")]
        public string SessionId { get; private set; }
    }
}
