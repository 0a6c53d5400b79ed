using BarcodeScanner.Droid;
using BarcodeScanner.Interfaces;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(OpenStoreService))]
namespace BarcodeScanner.Droid
{
    // Opens the app's page in the Play Store (for updates).
    public class OpenStoreService : IOpenStoreService
    {
        public const string PackageName = "com.lanredor.BarcodeScanner";

        public void OpenStore()
        {
            Launcher.OpenAsync("market://details?id=" + PackageName);
        }
    }
}
