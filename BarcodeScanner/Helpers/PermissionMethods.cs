/*
 * Checks and requests runtime permissions through Xamarin.Essentials, reducing every outcome to
 * true or false. Exceptions are swallowed and count as not granted, and on iOS an earlier denial
 * returns false without asking again.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;


namespace BarcodeScanner.Helpers
{
    public class PermissionMethods
    {
        /// <summary>
        /// Returns true only when the camera permission status is Granted, either already or after
        /// a request and a fresh check.
        /// </summary>
        public static async Task<bool> AskForRequiredCameraPermission()
        {
            try
            {
                PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();

                // Check whether user already has given permission to use the camera
                if (status == PermissionStatus.Granted)
                    return true;

                // If user denied permission, iOS has its own permission system
                if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    // This skips RequestAsync, so the caller must lead the user to settings
                    // itself.
                    return false;
                }
                else
                {
                    // Ask for permission
                    await Permissions.RequestAsync<Permissions.Camera>();

                    // Check camera permission status
                    status = await Permissions.CheckStatusAsync<Permissions.Camera>();

                    // If permission has been granted, continue
                    if (status == PermissionStatus.Granted)
                        return true;
                }
            }
            catch (Exception)
            {
                //Something went wrong
            }

            // Reached when a request left the permission ungranted or when any step threw.
            return false;
        }

        /// <summary>
        /// Gatekeeper for every export in ExportToShare; false there makes the export open settings
        /// and return an empty string.
        /// </summary>
        public static async Task<bool> AskForRequiredStoragePermission()
        {
            try
            {
                // Android with a major version of 13 or higher is treated as granted without
                // checking StorageRead at all.
                if (DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major >= 13)
                {
                    return true;
                }
                // Only read access is checked and requested, even though the callers write files.
                PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

                // Check whether user already has given permission to use device storage
                if (status == PermissionStatus.Granted)
                    return true;

                // If user denied permission, iOS has its own permission system
                if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    return false;
                }
                else
                {
                    // Ask for permission
                    await Permissions.RequestAsync<Permissions.StorageRead>();

                    // Check storage permission status
                    status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();

                    // If permission has been granted, continue
                    if (status == PermissionStatus.Granted)
                        return true;
                }
            }
            catch (Exception)
            {
                //Something went wrong
            }

            return false;
        }
    }
}
