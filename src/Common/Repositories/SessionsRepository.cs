/*
 * Reads and writes session data in Firestore as Rx observables. Each session is kept in two
 * documents: a summary under a workspace, board and group path, and a detail addressed by session
 * id alone. Title changes and deletions write both documents in one batch commit so they change
 * together. The workspace id is read from preferences on every call rather than held in a field,
 * so a changed preference applies to the next query.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Belnono.UI.Common.Models.Sessions;
using Belnono.UI.Common.Services.Helper;
using Belnono.UI.Common.Services.Preferences;
using Plugin.Firebase.Firestore;
using Plugin.Firebase.Rx;

namespace Belnono.UI.Common.Repositories
{
    public sealed class SessionsRepository : ISessionsRepository
    {
        private readonly IFirebaseFirestore _firestore;
        private readonly IPreferencesService _preferencesService;

        public SessionsRepository(
            IFirebaseFirestore firestore,
            IPreferencesService preferencesService)
        {
            _firestore = firestore;
            _preferencesService = preferencesService;
        }

        /// <summary>
        /// Lists the sessions of one board and group inside whatever workspace id preferences hold
        /// at call time. If no workspace id is stored, null is used.
        /// </summary>
        public IObservable<IEnumerable<Session>> GetSessions(string boardId, string groupId) =>
            _firestore.GetCollection(FirestorePaths.Sessions(WorkspaceId, boardId, groupId))
                .AsObservable<Session>();

        /// <summary>
        /// Emits again on every snapshot of the document and skips snapshots with no data, such as
        /// one for a missing document. Each result is stamped with the document reference id,
        /// because Id is not a stored field.
        /// </summary>
        public IObservable<SessionDetail> GetSessionDetail(string sessionId) =>
            _firestore.GetDocument(FirestorePaths.SessionDetail(sessionId))
                .AsSnapshotObservable<SessionDetail>()
                .Where(x => x.Data != null)
                .Select(x => x.Data.WithId(x.Reference.Id));

        /// <summary>
        /// FirstAsync takes only the current detail, so the update runs once rather than on every
        /// later snapshot. The detail is needed because the summary document's path is built from
        /// it.
        /// </summary>
        public IObservable<Unit> UpdateTitle(string sessionId, string title) =>
            GetSessionDetail(sessionId)
                .FirstAsync()
                .SelectMany(x => UpdateTitle(x, title));

        private IObservable<Unit> UpdateTitle(SessionDetail sessionDetail, string title)
        {
            // Both title writes go into one batch, so either both documents change or neither
            // does.
            var batch = _firestore.CreateBatch();
            batch.UpdateData(
                _firestore.GetDocument(FirestorePaths.SessionDetail(sessionDetail.Id)),
                SessionDetail.Update.Title(title));
            batch.UpdateData(
                _firestore.GetDocument(FirestorePaths.Session(sessionDetail)),
                Session.Update.Title(title));
            return batch.CommitAsync().ToObservable();
        }

        /// <summary>
        /// The detail must already carry its Id, as it does when it comes from GetSessionDetail,
        /// because both document paths are derived from it.
        /// </summary>
        public IObservable<Unit> DeleteSessionDetail(SessionDetail sessionDetail)
        {
            var batch = _firestore.CreateBatch();
            batch.DeleteDocument(
                _firestore.GetDocument(FirestorePaths.SessionDetail(sessionDetail.Id)));
            batch.DeleteDocument(
                _firestore.GetDocument(FirestorePaths.Session(sessionDetail)));
            return batch.CommitAsync().ToObservable();
        }

        // PRIVATE 

        private string WorkspaceId => _preferencesService.GetString(PreferenceKeys.WorkspaceId, null);
    }
}
