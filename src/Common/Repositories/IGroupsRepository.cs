/*
 * Reactive access to the groups of a board, where every call needs the owning board's id.
 */
namespace Belnono.UI.Common.Repositories {
    using System;
    using System.Collections.Generic;
    using System.Reactive;
    using Belnono.UI.Common.Models.Sessions;

    public interface IGroupsRepository {
        IObservable<IEnumerable<Group>> GetGroups(string boardId);
        IObservable<Unit> DeleteGroup(string boardId, string groupId);
    }
}
