/*
 * Workspace with a Firestore-mapped title and list of users, plus an id given from outside that
 * WithId attaches. Equality checks the id and title, then the user lists element by element
 * through SequenceEqualSafe.
 */
using System.Collections.Generic;
using Plugin.Firebase.Common;
using Plugin.Firebase.Firestore;

namespace Belnono.UI.Common.Models
{
    public sealed class Workspace : IFirestoreObject<Workspace>
    {
        public Workspace() {}
        
        public Workspace(
            string id = null,
            string title = null,
            IList<User> users = null)
        {
            Id = id;
            Title = title;
            Users = users;
        }
        
        public string Id { get; }
        
        [FirestoreProperty("title")] public string Title { get; private set; }

        [FirestoreProperty("users")] public IList<User> Users { get; private set; }
        
        /// <summary>
        /// The copy shares the same Users list instance, so changing that list later affects both
        /// workspaces.
        /// </summary>
        public Workspace WithId(string id) => new Workspace(id, Title, Users);
        
        /// <summary>
        /// Only the number of users goes into the hash, not the users themselves. Workspaces whose
        /// lists have the same length can share a hash, and a null list contributes a null count.
        /// </summary>
        public override int GetHashCode() => (Id, Title, Users?.Count).GetHashCode();

        public override bool Equals(object obj) =>
            obj is Workspace other
            && (Id, Title).Equals((other.Id, other.Title))
            && Users.SequenceEqualSafe(other.Users);

        public override string ToString() =>
            $"[{nameof(Workspace)}: {nameof(Id)}={Id}, {nameof(Title)}={Title}, {nameof(Users)}Count={Users?.Count}]";
    }
}
