/*
 * Session summary with a Firestore-mapped title and creation date and an id supplied from outside.
 * Update.Title builds a single-field change keyed by the same constant as the Title attribute, so
 * the update key and the stored field name cannot differ.
 */
using System;
using Plugin.Firebase.Common;
using Plugin.Firebase.Firestore;

namespace Belnono.UI.Common.Models.Sessions
{
    public sealed class Session : IFirestoreObject<Session>
    {
        private const string FsKeyTitle = "title";
        
        public static class Update
        {
            /// <summary>
            /// For example, Title("Q3") yields ("title", "Q3"), the pair that SessionsRepository
            /// hands to a batch update.
            /// </summary>
            public static (string, object) Title(string title) => (FsKeyTitle, title);
        }
        
        public Session() {}
        
        public Session(string id = default, string title = default, DateTimeOffset creationDate = default)
        {
            Id = id;
            Title = title;
            CreationDate = creationDate;
        }

        /// <summary>
        /// Id has no Firestore attribute and no setter, so it is never filled from document fields.
        /// It arrives only through the constructor, and WithId is what supplies it.
        /// </summary>
        public string Id { get; }

        [FirestoreProperty(FsKeyTitle)] public string Title { get; private set; }
        
        [FirestoreProperty("creation_date")] public DateTimeOffset CreationDate { get; private set; }

        public Session WithId(string id) => new Session(id, Title, CreationDate);
        
        public override int GetHashCode() => (Id, Title, CreationDate).GetHashCode();

        /// <summary>
        /// The Id is part of equality, so a session read without WithId (Id null) is not equal to
        /// the same session carrying its id.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is Session other && (Id, Title, CreationDate).Equals((other.Id, other.Title, other.CreationDate));

        public override string ToString() =>
            $"[{nameof(Session)}: {nameof(Id)}={Id}, {nameof(Title)}={Title}, {nameof(CreationDate)}={CreationDate}]";
    }
}
