/*
 * Group record with the same shape as Board: id, title and creation date under matching Firestore
 * and JSON names, private setters and tuple-based equality. Default() builds a group with the
 * shared DefaultId and the current local time. WithId copies the record under a new id.
 */
using System;
using Newtonsoft.Json;
using Plugin.Firebase.Common;
using Plugin.Firebase.Firestore;

namespace Belnono.UI.Common.Models.Sessions
{
    public sealed class Group : IFirestoreObject<Group>
    {
        public const string DefaultId = "default";
        
        /// <summary>
        /// Because DateTimeOffset.Now is read on every call, two default groups are only Equal if
        /// they were created at the same instant.
        /// </summary>
        public static Group Default() => new Group(DefaultId, "Default", DateTimeOffset.Now);

        public Group() {}

        public Group(string id = default, string title = default, DateTimeOffset creationDate = default)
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
        
        public Group WithId(string id) => new Group(id, Title, CreationDate);

        /// <summary>
        /// The hash is built from the same three fields that Equals compares, so equal groups
        /// always hash alike.
        /// </summary>
        public override int GetHashCode() => (Id, Title, CreationDate).GetHashCode();

        public override bool Equals(object obj) =>
            obj is Group other &&
            (Id, Title, CreationDate)
            .Equals((other.Id, other.Title, other.CreationDate));

        public override string ToString() =>
            $"[{nameof(Group)}: {nameof(Id)}={Id}, {nameof(Title)}={Title}, {nameof(CreationDate)}={CreationDate}]";
    }
}
