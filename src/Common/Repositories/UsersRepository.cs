/*
 * Wraps the users collection, which is resolved once at construction, and offers a live stream of
 * one user plus a partial update of a user document.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Belnono.UI.Common.Models;
using Belnono.UI.Common.Services.Helper;
using Plugin.Firebase.Firestore;
using Plugin.Firebase.Rx;

namespace Belnono.UI.Common.Repositories
{
    public sealed class UsersRepository : IUsersRepository
    {
        private readonly ICollectionReference _collection;

        public UsersRepository(IFirebaseFirestore firestore)
        {
            _collection = firestore.GetCollection(FirestorePaths.Users());
        }

        /// <summary>
        /// Emits every time the document changes, drops snapshots without data and sets Id from the
        /// document reference.
        /// </summary>
        public IObservable<User> GetUser(string id) =>
            _collection.GetDocument(id)
                .AsSnapshotObservable<User>()
                .Where(x => x.Data != null)
                .Select(x => x.Data.WithId(x.Reference.Id));

        /// <summary>
        /// Only the keys present in data change, for example the four fields built by
        /// User.Update.WpCustomer. The observable completes once the write has finished.
        /// </summary>
        public IObservable<Unit> UpdateUser(string id, Dictionary<object, object> data) =>
            _collection.GetDocument(id).UpdateDataAsync(data).ToObservable();
    }
}
