/*
 * Passes permission checks and requests straight to Xamarin.Essentials Permissions, with the type
 * argument choosing which permission.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Belnono.UI.Common.Services.Permission
{
    public sealed class PermissionService : IPermissionService
    {
        public Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : Permissions.BasePermission, new()
        {
            return Permissions.CheckStatusAsync<TPermission>();
        }

        /// <summary>
        /// Unlike CheckStatusAsync, this call may bring up a system prompt.
        /// </summary>
        public Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : Permissions.BasePermission, new()
        {
            return Permissions.RequestAsync<TPermission>();
        }
    }
}
