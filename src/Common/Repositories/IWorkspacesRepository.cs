/*
 * Looks up a workspace by its URL prefix and adds a user to a workspace by id.
 */
namespace Belnono.UI.Common.Repositories {
    using System;
    using System.Reactive;
    using Belnono.UI.Common.Models;

    public interface IWorkspacesRepository {
        IObservable<Workspace> GetWorkspaceByUrlPrefix(string urlPrefix);
        IObservable<Unit> AddUserToWorkspace(string workspaceId, User user);
    }
}
