/*
 * Requests the runtime permissions needed for Bluetooth scanning through Xamarin.Essentials. On
 * Android 12 (API 31) and later it asks for BluetoothScan and BluetoothConnect through
 * BluetoothSPermission; on older releases it asks for location while in use. The same
 * check-then-request step runs twice in a row. Any check that finds Granted returns at once, so an
 * already granted permission causes no prompt.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using BarcodeScanner.Interfaces;
using Xamarin.Forms;
using Xamarin.Essentials;

[assembly: Dependency(typeof(BarcodeScanner.Droid.PlatformHelpers))]

namespace BarcodeScanner.Droid
{
    public class PlatformHelpers : IPlatformHelpers
    {
        public async Task<PermissionStatus> CheckAndRequestBluetoothPermissions()
        {
            PermissionStatus result;

            // BuildVersionCodes.S is API level 31; that level and higher take the Bluetooth
            // permission path.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)// Android 12 and higher
            {
                result = await Permissions.CheckStatusAsync<BluetoothSPermission>();

                if (result == PermissionStatus.Granted)
                {
                    return result;
                }
                else
                {
                    result = await Permissions.RequestAsync<BluetoothSPermission>();
                }
            }
            else
            {
                result = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                if (result == PermissionStatus.Granted)
                {
                    return result;
                }
                else if (Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>())
                {
                    // The explanation alert is awaited before the request whenever the platform
                    // reports that a rationale should be shown, typically after an earlier denial.
                    await Application.Current.MainPage.DisplayAlert("Permission required",
                        "Location permission is required for bluetooth scanning. We do not store or use your location at all.", "OK");

                }

                result = await Xamarin.Essentials.Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }

            // The second pass repeats the first. If the first request was granted, this check
            // returns at once; otherwise the permission is requested again.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)// Android 12 and higher
            {
                result = await Permissions.CheckStatusAsync<BluetoothSPermission>();

                if (result == PermissionStatus.Granted)
                {
                    return result;
                }
                else
                {
                    result = await Permissions.RequestAsync<BluetoothSPermission>();
                }
            }
            else
            {
                result = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                if (result == PermissionStatus.Granted)
                {
                    return result;
                }
                else if (Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>())
                {
                    await Application.Current.MainPage.DisplayAlert("Permission required",
                        "Location permission is required for bluetooth scanning. We do not store or use your location at all.", "OK");

                }

                result = await Xamarin.Essentials.Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }

            // Returns the status from the last request, for example Denied when the user refused
            // both times.
            return result;
        }
    }

    public class BluetoothSPermission : Permissions.BasePlatformPermission
    {
        /// <summary>
        /// Both permissions are flagged as runtime permissions, so RequestAsync asks the user for
        /// them together.
        /// </summary>
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
            new List<(string androidPermission, bool isRuntime)>
            {
            (Manifest.Permission.BluetoothScan, true),
            (Manifest.Permission.BluetoothConnect, true)
            }.ToArray();
    }
}
