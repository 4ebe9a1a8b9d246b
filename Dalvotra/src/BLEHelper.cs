using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Dalvotra
{
    /// <summary>
    /// Bluetooth help for the pages (App.bleHelper). Finding and connecting a Bluetooth device
    /// needs the location permission; GetPermissions asks for it as the Bluetooth scan of
    /// AddDevicePage does.
    /// </summary>
    public class BLEHelper
    {
        /// <summary>
        /// True when the location permission is granted, asking the user first if it is not.
        /// </summary>
        public async Task<bool> GetPermissions()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);

            if (status != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);

                if (results.ContainsKey(Permission.Location))
                    status = results[Permission.Location];
            }

            return status == PermissionStatus.Granted;
        }
    }
}
