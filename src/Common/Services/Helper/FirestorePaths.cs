/*
 * Builds slash-separated Firestore paths by nesting each level inside its parent, from workspaces
 * down to sessions, plus the top-level session_details and users collections. Ids are inserted
 * unchanged.
 */
using Belnono.UI.Common.Models.Sessions;

namespace Belnono.UI.Common.Services.Helper
{
    public static class FirestorePaths
    {
        public static string Workspaces() => "workspaces";
        public static string Workspace(string workspaceId) => $"{Workspaces()}/{workspaceId}";

        public static string Boards(string workspaceId) => $"{Workspace(workspaceId)}/boards";
        public static string Board(string workspaceId, string boardId) => $"{Boards(workspaceId)}/{boardId}";

        public static string Groups(string workspaceId, string boardId) => $"{Board(workspaceId, boardId)}/groups";
        public static string Group(string workspaceId, string boardId, string groupId) => $"{Groups(workspaceId, boardId)}/{groupId}";

        public static string Sessions(string workspaceId, string boardId, string groupId) => $"{Group(workspaceId, boardId, groupId)}/sessions";
        /// <summary>
        /// For example, Session("w1", "b1", "g1", "s1") gives
        /// workspaces/w1/boards/b1/groups/g1/sessions/s1.
        /// </summary>
        public static string Session(string workspaceId, string boardId, string groupId, string sessionId) => $"{Sessions(workspaceId, boardId, groupId)}/{sessionId}";
        /// <summary>
        /// Takes the same ids from a SessionDetail, whose Board and Group must not be null or the
        /// member access throws.
        /// </summary>
        public static string Session(SessionDetail sessionDetail) => $"{Sessions(sessionDetail.WorkspaceId, sessionDetail.Board.Id, sessionDetail.Group.Id)}/{sessionDetail.Id}";

        public static string SessionDetails() => "session_details";
        /// <summary>
        /// A session's detail lives in its own top-level collection keyed by the session id, apart
        /// from the nested session path.
        /// </summary>
        public static string SessionDetail(string sessionId) => $"{SessionDetails()}/{sessionId}";

        public static string Users() => "users";
        public static string User(string userId) => $"{Users()}/{userId}";
    }
}
