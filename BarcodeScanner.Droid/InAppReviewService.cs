using System.Threading.Tasks;
using BarcodeScanner.Droid;
using BarcodeScanner.Interfaces;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(InAppReviewService))]
namespace BarcodeScanner.Droid
{
    // The review dialog of the Play Store for this app.
    public class InAppReviewService : IInAppReviewService
    {
        public Task ReviewAsync()
        {
            return Launcher.OpenAsync("market://details?id=" + OpenStoreService.PackageName + "&showAllReviews=true");
        }
    }
}
