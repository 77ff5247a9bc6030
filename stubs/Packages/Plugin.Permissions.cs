// Stand-in: Plugin.Permissions (the person allows or denies on the device).
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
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
                        {
                            lock (DeviceSeam.GrantedPermissions)
                            {
                                DeviceSeam.GrantedPermissions.Add(permission.ToString());
                            }
                        }
                    }
                    result[permission] = Status(permission);
                }
                return result;
            }

            static PermissionStatus Status(Permission permission)
            {
                lock (DeviceSeam.GrantedPermissions)
                {
                    return DeviceSeam.GrantedPermissions.Contains(permission.ToString()) ? PermissionStatus.Granted : PermissionStatus.Denied;
                }
            }
        }
    }
}
