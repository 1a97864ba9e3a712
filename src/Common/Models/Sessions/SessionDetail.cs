/*
 * Full record of one session: title, workspace id, status, creation date, and the nested board,
 * group, creator user and output, each stored under a snake_case Firestore field. Status is kept
 * as an enum in code, but it reaches Firestore only through the string property Status_. Like
 * Session, Id comes only from the constructor via WithId. Update.Title builds the title change
 * that SessionsRepository writes together with Session.Update.Title in one batch.
 */
using System;
using Plugin.Firebase.Common;
using Plugin.Firebase.Firestore;

namespace Belnono.UI.Common.Models.Sessions
{
    public sealed class SessionDetail : IFirestoreObject<SessionDetail>
    {
        private const string FsKeyTitle = "title";

        public static class Update
        {
            public static (string, object) Title(string title) => (FsKeyTitle, title);
        }

        public SessionDetail() {}
        
        public SessionDetail(
            string id = default,
            string title = default,
            string workspaceId = default,
            SessionStatus status = default,
            DateTimeOffset creationDate = default,
            Board board = default,
            Group group = default,
            User creator = default,
            SessionOutput output = default)
        {
            Id = id;
            Title = title;
            WorkspaceId = workspaceId;
            Status = status;
            CreationDate = creationDate;
            Board = board;
            Group = group;
            Creator = creator;
            Output = output;
        }
        
        public string Id { get; }

        [FirestoreProperty(FsKeyTitle)] public string Title { get; private set; }
        
        [FirestoreProperty("workspace_id")] public string WorkspaceId { get; private set; }

        /// <summary>
        /// Status carries no Firestore attribute, so this string property is the only path by which
        /// status is stored or loaded. Its setter is what assigns Status during deserialization.
        /// </summary>
        [FirestoreProperty("firebase_status")]
        public string Status_
        {
            // When writing, the enum member name comes out exactly as declared, through ToString.
            get => Status.ToString();
            // When reading, the stored text is first passed through FromUnderscoreToCamelCase and
            // only then resolved with ToEnum.
            set => Status = EnumExtensions.ToEnum(
                StringExtensions.FromUnderscoreToCamelCase(value),
                SessionStatus.Created,
                true);
        }

        public SessionStatus Status { get; private set; }

        [FirestoreProperty("creation_date")] public DateTimeOffset CreationDate { get; private set; }

        [FirestoreProperty("board")] public Board Board { get; private set; }

        [FirestoreProperty("group")] public Group Group { get; private set; }

        [FirestoreProperty("creator")] public User Creator { get; private set; }

        [FirestoreProperty("output")] public SessionOutput Output { get; private set; }

        /// <summary>
        /// Joins the board, group and session titles with arrows. A missing board or group adds an
        /// empty string instead of throwing: a null board, a group titled "Team" and a title
        /// "Kickoff" give " -&gt; Team -&gt; Kickoff".
        /// </summary>
        public string Breadcrumbs => Board?.Title + " -> " + Group?.Title + " -> " + Title;
        
        /// <summary>
        /// Passes every field through unchanged, so the copy shares the same Board, Group, Creator
        /// and Output instances.
        /// </summary>
        public SessionDetail WithId(string id) => new SessionDetail(id, Title, WorkspaceId, Status, CreationDate, Board, Group, Creator, Output);

        /// <summary>
        /// Creator and Output sit in a nested tuple inside the outer one. Both must still match for
        /// two details to be equal.
        /// </summary>
        public override int GetHashCode() =>
            (Id, Title, Status, WorkspaceId, CreationDate, Board, Group, (Creator, Output))
            .GetHashCode();

        /// <summary>
        /// Board, Group and Creator are compared through their own Equals overrides, so nested
        /// records loaded separately with identical values still compare equal.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is SessionDetail other &&
            (Id, Title, WorkspaceId, Status, CreationDate, Board, Group, (Creator, Output))
            .Equals((other.Id, other.Title, other.WorkspaceId, other.Status,
                other.CreationDate, other.Board, other.Group, (other.Creator, other.Output)));
        
        public override string ToString() =>
            $"[{nameof(SessionDetail)}: {nameof(Id)}={Id}, {nameof(Title)}={Title}, {nameof(Status)}={Status}, {nameof(CreationDate)}={CreationDate}]";
    }
}
