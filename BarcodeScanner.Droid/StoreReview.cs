/*
 * Opens Play Store pages for reviews, either for a given app id or for this app's own package.
 */
using System.Threading.Tasks;
using BarcodeScanner.Droid;
using BarcodeScanner.Interfaces;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(StoreReview))]
namespace BarcodeScanner.Droid
{
    // Asks for a review on the app's Play Store page.
    public class StoreReview : IStoreReview
    {
        public void OpenStoreReviewPage(string appId)
        {
            Launcher.OpenAsync("market://details?id=" + appId);
        }

        /// <summary>
        /// This opens the store page showing all reviews; it does not show an in-app review dialog.
        /// </summary>
        public Task RequestReview(bool testMode)
        {
            return Launcher.OpenAsync("market://details?id=" + OpenStoreService.PackageName + "&showAllReviews=true");
        }
    }
}
