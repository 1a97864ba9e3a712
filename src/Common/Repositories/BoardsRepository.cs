/*
 * Reads, lists and deletes board documents in Firestore under the current workspace. The workspace
 * id comes from preferences through the WorkspaceId property, so every query path is built from
 * whatever id is stored at call time. The methods return Rx observables that wrap the Firestore
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Belnono.UI.Common.Models.Sessions;
using Belnono.UI.Common.Services.Helper;
using Belnono.UI.Common.Services.Preferences;
using Plugin.Firebase.Firestore;
using static System.Reactive.Threading.Tasks.TaskObservableExtensions;
using static Plugin.Firebase.Rx.RxExtensions;

namespace Belnono.UI.Common.Repositories
{
    public sealed class BoardsRepository : IBoardsRepository
    {
        readonly IFirebaseFirestore _firestore;
        readonly IPreferencesService _preferencesService;

        public BoardsRepository(IFirebaseFirestore firestore, IPreferencesService preferencesService)
        {
            _firestore = firestore;
            _preferencesService = preferencesService;
        }

        /// <summary>
        /// Reads the whole boards collection from the server (Source.Server skips the local cache)
        /// and reports whether any board's Data.Id is exactly "default".
        /// </summary>
        public IObservable<bool> DoesDefaultBoardExist()
        {
            return _firestore.GetCollection(FirestorePaths.Boards(WorkspaceId))
                             .GetDocumentsAsync<Board>(Source.Server)
                             .ToObservable()
                             .Select(x => x.Documents.Any(y => y.Data.Id == "default"));
        }

        /// <summary>
        /// The collection path is built when this method is called, not when the result is
        /// subscribed to, so the workspace id is captured at call time.
        /// </summary>
        public IObservable<IEnumerable<Board>> GetBoards()
        {
            return _firestore.GetCollection(FirestorePaths.Boards(WorkspaceId))
                             .AsObservable<Board>();
        }

        /// <summary>
        /// The returned observable emits Unit once the Firestore delete task completes, or errors
        /// if the delete fails.
        /// </summary>
        public IObservable<Unit> DeleteBoard(string boardId)
        {
            return _firestore.GetDocument(FirestorePaths.Board(WorkspaceId, boardId))
                             .DeleteDocumentAsync()
                             .ToObservable();
        }

        /// <summary>
        /// Read fresh from preferences on each access; yields null when no workspace id has been
        /// stored.
        /// </summary>
        string WorkspaceId => _preferencesService.GetString(PreferenceKeys.WorkspaceId, null);
    }
}
