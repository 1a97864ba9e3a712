/*
 * Exception with a fixed message, thrown into the stream when a workspace lookup by url prefix
 * matches no document.
 */
using System;

namespace Belnono.UI.Common.Repositories.Exceptions
{
    public sealed class WorkspaceNotFoundException : Exception
    {
        public WorkspaceNotFoundException() : base("Workspace not found") {}
    }
}
