/*
 * Reactive session access: list sessions by board and group, fetch or retitle a detail by session
 * id, and delete by passing the detail itself.
 */
namespace Belnono.UI.Common.Repositories {
    using System;
    using System.Collections.Generic;
    using System.Reactive;
    using Belnono.UI.Common.Models.Sessions;

    public interface ISessionsRepository {
        IObservable<IEnumerable<Session>> GetSessions(string boardId, string groupId);
        IObservable<SessionDetail> GetSessionDetail(string sessionId);
        IObservable<Unit> UpdateTitle(string sessionId, string title);
        IObservable<Unit> DeleteSessionDetail(SessionDetail sessionDetail);
    }
}
