/*
 * Asks the platform for one permission only when a check shows it is not already granted, and
 * returns the resulting status.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace AmbientiConfinati.Funcs
{
    public class DeviceFuncs
    {
        public static async Task<PermissionStatus> GetPermission(Permission perm)
        {
            var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(perm);
            if (status != PermissionStatus.Granted)
                status = (await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(perm))[perm];
            return status;
        }
    }
}
