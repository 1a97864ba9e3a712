/*
 * Reactive access to boards: a check for the default board, listing all boards, and deleting one
 * by id.
 */
namespace Belnono.UI.Common.Repositories {
    using System;
    using System.Collections.Generic;
    using System.Reactive;
    using Belnono.UI.Common.Models.Sessions;

    public interface IBoardsRepository {
        IObservable<bool> DoesDefaultBoardExist();
        IObservable<IEnumerable<Board>> GetBoards();
        IObservable<Unit> DeleteBoard(string boardId);
    }
}
