/*
 * Lists and deletes group documents that sit under a board in the current workspace in Firestore.
 * The workspace id is read from preferences on every call through GetWorkspaceId, and each
 * Firestore result is wrapped as an Rx observable.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using Belnono.UI.Common.Models.Sessions;
using Belnono.UI.Common.Services.Helper;
using Belnono.UI.Common.Services.Preferences;
using Plugin.Firebase.Firestore;
using static System.Reactive.Threading.Tasks.TaskObservableExtensions;
using static System.Reactive.Unit;
using static Plugin.Firebase.Rx.RxExtensions;

namespace Belnono.UI.Common.Repositories
{
    public sealed class GroupsRepository : IGroupsRepository
    {
        readonly IFirebaseFirestore _firestore;
        readonly IPreferencesService _preferencesService;

        public GroupsRepository(IFirebaseFirestore firestore, IPreferencesService preferencesService)
        {
            _firestore = firestore;
            _preferencesService = preferencesService;
        }

        /// <summary>
        /// Both the workspace id and the boardId go into the collection path, so a wrong or null
        /// workspace id yields a different path.
        /// </summary>
        public IObservable<IEnumerable<Group>> GetGroups(string boardId)
        {
            return _firestore.GetCollection(FirestorePaths.Groups(GetWorkspaceId(), boardId))
                             .AsObservable<Group>();
        }

        /// <summary>
        /// Returns null when no workspace id has been stored yet.
        /// </summary>
        string GetWorkspaceId()
        {
            return _preferencesService.GetString(PreferenceKeys.WorkspaceId, null);
        }

        /// <summary>
        /// Emits Unit once the Firestore delete task finishes.
        /// </summary>
        public IObservable<Unit> DeleteGroup(string boardId, string groupId)
        {
            return _firestore.GetDocument(FirestorePaths.Group(GetWorkspaceId(), boardId, groupId))
                             .DeleteDocumentAsync()
                             .ToObservable();
        }
    }
}
