/*
 * Checks or requests a Xamarin.Essentials permission chosen by type argument, and the new()
 * constraint lets the implementation create the permission instance.
 */
namespace Belnono.UI.Common.Services.Permission {
    using System.Threading.Tasks;
    using Xamarin.Essentials;

    public interface IPermissionService {
        Task<PermissionStatus> CheckStatusAsync<TPermission>()
            where TPermission : Permissions.BasePermission, new();
        Task<PermissionStatus> RequestAsync<TPermission>()
            where TPermission : Permissions.BasePermission, new();
    }
}
