// Stand-in for the Plugin.Permissions package (not served here): every permission is granted and
// opening the app's settings is written to standard output.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Camera, Location, Storage }

    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);

        bool OpenAppSettings();
    }
}

namespace Plugin.Permissions
{
    public class CrossPermissions : IPermissions
    {
        public static IPermissions Current { get; } = new CrossPermissions();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            // Always Granted here; the real plugin returns the status the platform reports.
            return Task.FromResult(PermissionStatus.Granted);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            // Grants each permission without asking, where the real plugin shows the system
            // prompt.
            var result = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
                result[permission] = PermissionStatus.Granted;
            return Task.FromResult(result);
        }

        public bool OpenAppSettings()
        {
            // Only writes a line; the real plugin opens the device's settings screen.
            Console.WriteLine("[settings] the app's settings were opened");
            return true;
        }
    }
}
