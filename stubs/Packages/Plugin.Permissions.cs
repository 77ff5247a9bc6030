// Stand-in: Plugin.Permissions (the person allows or denies on the device; a grant is kept in the phone's preferences).
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using Plugin.Settings;
using Stubs;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Calendar,
    }

    public enum PermissionStatus
    {
        Denied,
        Granted,
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new DevicePermissions();

        class DevicePermissions : IPermissions
        {
            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
            {
                return Task.FromResult(Status(permission));
            }

            /// <summary>Asks the device for each permission not yet granted; the first option allows.</summary>
            public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
            {
                var result = new Dictionary<Permission, PermissionStatus>();
                foreach (var permission in permissions)
                {
                    if (Status(permission) != PermissionStatus.Granted)
                    {
                        var options = new[] { "Allow", "Deny" };
                        var answer = await DeviceSeam.Ask(new DeviceRequest { Kind = DeviceRequestKind.Permission, Text = permission.ToString(), Options = options });
                        if (answer == options[0])
                            CrossSettings.Current.AddOrUpdateValue(Key(permission), true);
                    }
                    result[permission] = Status(permission);
                }
                return result;
            }

            /// <summary>A granted permission is kept in the phone's preferences, as a phone keeps it across starts.</summary>
            static PermissionStatus Status(Permission permission) =>
                CrossSettings.Current.GetValueOrDefault(Key(permission), false) ? PermissionStatus.Granted : PermissionStatus.Denied;

            static string Key(Permission permission) => "PermissionGranted." + permission;
        }
    }
}
