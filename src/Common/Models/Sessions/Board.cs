/*
 * Board record whose id, title and creation date map to the same snake_case names for both
 * Firestore and JSON. Outside code cannot change it after construction because the setters are
 * private. The empty constructor lets the libraries create an instance and then fill the private
 * setters. Equality and hashing compare all three fields as one tuple.
 */
using System;
using Newtonsoft.Json;
using Plugin.Firebase.Common;
using Plugin.Firebase.Firestore;

namespace Belnono.UI.Common.Models.Sessions
{
    public sealed class Board : IFirestoreObject<Board>
    { 
        public const string DefaultId = "default";
        
        /// <summary>
        /// The creation date is the local time at the moment of the call, so two Default() boards
        /// made at different instants are not Equal even though their id and title match.
        /// </summary>
        public static Board Default() => new Board(DefaultId, "Default", DateTimeOffset.Now);

        public Board() {}

        public Board(string id = default, string title = default, DateTimeOffset creationDate = default)
        {
            Id = id;
            Title = title;
            CreationDate = creationDate;
        }

        [JsonProperty("id")]
        [FirestoreProperty("id")] public string Id { get; private set; }
        
        [JsonProperty("title")]
        [FirestoreProperty("title")] public string Title { get; private set; }
        
        [JsonProperty("creation_date")]
        [FirestoreProperty("creation_date")] public DateTimeOffset CreationDate { get; private set; }
        
        /// <summary>
        /// Leaves this instance untouched and returns a copy that differs only in Id.
        /// </summary>
        public Board WithId(string id) => new Board(id, Title, CreationDate);

        public override int GetHashCode() => (Id, Title, CreationDate).GetHashCode();

        /// <summary>
        /// Each field is compared with its own default equality, so boards with identical values
        /// are equal even when they are separate instances.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is Board other
            && (Id, Title, CreationDate).Equals((other.Id, other.Title, other.CreationDate));

        public override string ToString() =>
            $"[{nameof(Board)}: {nameof(Id)}={Id}, {nameof(Title)}={Title}, {nameof(CreationDate)}={CreationDate}]";
    }
}
