// Stand-in for Xamarin.Essentials' Permissions (off a phone the served package throws): every
// permission is granted unless BELNONO_DENIED_PERMISSIONS names it (e.g. "Microphone").
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Denied,
        Granted
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message)
        {
        }
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync()
            {
                var denied = (Environment.GetEnvironmentVariable("BELNONO_DENIED_PERMISSIONS") ?? "").Split(',').Select(x => x.Trim());
                return Task.FromResult(denied.Contains(GetType().Name) ? PermissionStatus.Denied : PermissionStatus.Granted);
            }

            /// <summary>
            /// No one is asked here: the answer is the setting's.
            /// </summary>
            public virtual Task<PermissionStatus> RequestAsync() => CheckStatusAsync();
        }

        public class Microphone : BasePermission
        {
        }
    }
}
