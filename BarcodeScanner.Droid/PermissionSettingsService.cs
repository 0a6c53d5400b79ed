using BarcodeScanner.Droid;
using BarcodeScanner.Interfaces;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(PermissionSettingsService))]
namespace BarcodeScanner.Droid
{
    // Opens the app's settings page, where the user grants the permissions that were denied.
    public class PermissionSettingsService : IPermissionSettingsService
    {
        public void OpenAppSettings()
        {
            AppInfo.ShowSettingsUI();
        }
    }
}
