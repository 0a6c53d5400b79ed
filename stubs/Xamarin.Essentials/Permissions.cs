// Stand-in for Xamarin.Essentials.Permissions: a permission is granted once the app asks for it, and stays granted.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        const string sharedName = "xamarin.essentials.permissions";

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();

        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().ShouldShowRationale();

        internal static IEnumerable<string> Granted() =>
            Preferences.Get("Granted", string.Empty, sharedName).Split(new[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();
            public abstract Task<PermissionStatus> RequestAsync();
            public abstract bool ShouldShowRationale();
        }

        /// <summary>
        /// Grants are stored under the permission's type name, as the device keeps them across
        /// starts; the user of this machine allows every request.
        /// </summary>
        public class BasePlatformPermission : BasePermission
        {
            /// <summary>
            /// This list is empty here and nothing reads it; on Android the status comes from these
            /// manifest permissions.
            /// </summary>
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => new (string, bool)[0];

            string Name => GetType().FullName;

            public override Task<PermissionStatus> CheckStatusAsync() =>
                Task.FromResult(Granted().Contains(Name) ? PermissionStatus.Granted : PermissionStatus.Denied);

            public override Task<PermissionStatus> RequestAsync()
            {
                if (!Granted().Contains(Name))
                    Preferences.Set("Granted", string.Join("|", Granted().Concat(new[] { Name })), sharedName);
                return Task.FromResult(PermissionStatus.Granted);
            }

            /// <summary>
            /// This is always false here because nothing is ever denied; on a device it turns true
            /// after the user has refused a request.
            /// </summary>
            public override bool ShouldShowRationale() => false;
        }

        public class Camera : BasePlatformPermission { }

        public class StorageRead : BasePlatformPermission { }

        public class LocationWhenInUse : BasePlatformPermission { }
    }
}
