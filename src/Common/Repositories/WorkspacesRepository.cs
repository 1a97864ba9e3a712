/*
 * Looks up workspaces by url prefix and adds users to a workspace's user_ids array, using a
 * collection reference resolved once at construction. Lookups that find nothing fail the stream
 * with WorkspaceNotFoundException rather than emitting null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Belnono.UI.Common.Models;
using Belnono.UI.Common.Repositories.Exceptions;
using Belnono.UI.Common.Services.Helper;
using Plugin.Firebase.Firestore;

namespace Belnono.UI.Common.Repositories
{
    public sealed class WorkspacesRepository : IWorkspacesRepository
    {
        private readonly ICollectionReference _collection;

        public WorkspacesRepository(IFirebaseFirestore firestore)
        {
            _collection = firestore.GetCollection(FirestorePaths.Workspaces());
        }

        /// <summary>
        /// Runs the query once, not as a live stream. If several documents share the prefix, the
        /// first is taken. An empty result, or no document list at all, ends in an error, and a
        /// found workspace carries its document id.
        /// </summary>
        public IObservable<Workspace> GetWorkspaceByUrlPrefix(string urlPrefix) =>
            _collection.WhereEqualsTo("url_prefix", urlPrefix)
                .GetDocumentsAsync<Workspace>()
                .ToObservable()
                .Select(x => x.Documents?.FirstOrDefault())
                .SelectMany(
                    x => x is null
                        ? Observable.Throw<Workspace>(new WorkspaceNotFoundException())
                        : Observable.Return(x.Data.WithId(x.Reference.Id)));

        public IObservable<Unit> AddUserToWorkspace(string workspaceId, User user)
        {
            var doc = _collection.GetDocument(workspaceId);

            // ArrayUnion adds the user map to user_ids only when an identical map is not already
            // there. Repeating the call for the same user leaves the array unchanged, but a user
            // whose fields differ in any value is added as a separate entry.
            return doc.UpdateDataAsync(
                    new Dictionary<object, object>
                    {
                        ["user_ids"] = FieldValue.ArrayUnion(new object[] {user.ToDictionary()})
                    })
                .ToObservable();
        }
    }
}
