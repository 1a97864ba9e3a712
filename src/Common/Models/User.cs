/*
 * User document whose field names are kept in private constants. Those constants are shared by the
 * Firestore attributes, by the partial update from Update.WpCustomer and by the full map from
 * ToDictionary, so all three write the same keys. Firestore fills instances through the public
 * empty constructor and the private setters. The private full constructor is reached only through
 * WithId. Equality covers all six fields, while ToString shows only the id, customer id and email.
 */
using System;
using System.Collections.Generic;
using Plugin.Firebase.Common;
using Plugin.Firebase.Firestore;

namespace Belnono.UI.Common.Models
{
    public sealed class User : IFirestoreObject<User>
    {
        private const string FsKeyId = "id";
        private const string FsKeyEmail = "email";
        private const string FsKeyFirstName = "first_name";
        private const string FsKeyLastName = "last_name";
        private const string FsKeyPhotoUrl = "photo_url";
        private const string FsKeyWpCustomerId = "wp_customer_id";

        public static class Update
        {
            /// <summary>
            /// Copies a customer's id, first and last name and photo url into an update map for a
            /// user document, leaving the stored id and email untouched. Its object-keyed type
            /// matches what UsersRepository.UpdateUser accepts.
            /// </summary>
            public static Dictionary<object, object> WpCustomer(
                WpCustomer wpCustomer)
            {
                return new Dictionary<object, object>
                {
                    [FsKeyWpCustomerId] = wpCustomer.Id,
                    [FsKeyFirstName] = wpCustomer.FirstName,
                    [FsKeyLastName] = wpCustomer.LastName,
                    [FsKeyPhotoUrl] = wpCustomer.PhotoUrl
                };
            }
        }

        public User() {}

        /// <summary>
        /// Private, so outside code cannot build a populated User directly; it gets one either from
        /// Firestore deserialization or from WithId.
        /// </summary>
        private User(
            string id = default,
            string email = default,
            string firstName = default,
            string lastName = default,
            string photoUrl = default,
            long wpCustomerId = default)
        {
            Id = id;
            Email = email;
            FirstName = firstName;
            LastName = lastName;
            PhotoUrl = photoUrl;
            WpCustomerId = wpCustomerId;
        }

        /// <summary>
        /// Unlike Session, the id is also a stored field here. WithId replaces whatever value was
        /// read with the id it is given.
        /// </summary>
        [FirestoreProperty(FsKeyId)] public string Id { get; private set; }

        [FirestoreProperty(FsKeyEmail)] public string Email { get; private set; }

        [FirestoreProperty(FsKeyFirstName)] public string FirstName { get; private set; }

        [FirestoreProperty(FsKeyLastName)] public string LastName { get; private set; }

        [FirestoreProperty(FsKeyPhotoUrl)] public string PhotoUrl { get; private set; }

        [FirestoreProperty(FsKeyWpCustomerId)] public long WpCustomerId { get; private set; }

        /// <summary>
        /// Joins the names with a single space, and a null name turns into an empty string.
        /// FirstName "A" with a null LastName therefore gives "A ", with a trailing space.
        /// </summary>
        public string DisplayName => FirstName + " " + LastName;
        
        /// <summary>
        /// Returns a new user; every field except Id is carried over unchanged.
        /// </summary>
        public User WithId(string id) =>
            new User(id, Email, FirstName, LastName, PhotoUrl, WpCustomerId);

        public override int GetHashCode() =>
            (Id, Email, FirstName, LastName, PhotoUrl, WpCustomerId)
            .GetHashCode();

        public override bool Equals(object obj) =>
            obj is User other &&
            (Id, Email, FirstName, LastName, PhotoUrl, WpCustomerId)
            .Equals((other.Id, other.Email, other.FirstName, other.LastName, other.PhotoUrl, other.WpCustomerId));

        public override string ToString() =>
            $"[{nameof(User)}: {nameof(Id)}={Id}, {nameof(WpCustomerId)}={WpCustomerId}, {nameof(Email)}={Email}]";

        /// <summary>
        /// Builds the plain map that WorkspacesRepository puts into a workspace's user_ids array.
        /// WpCustomerId is stored as a boxed long, and null strings stay null entries.
        /// </summary>
        public IDictionary<string, object> ToDictionary() =>
            new Dictionary<string, object>
            {
                [FsKeyId] = Id,
                [FsKeyEmail] = Email,
                [FsKeyFirstName] = FirstName,
                [FsKeyLastName] = LastName,
                [FsKeyPhotoUrl] = PhotoUrl,
                [FsKeyWpCustomerId] = WpCustomerId
            };
    }
}
