using System.Threading.Tasks;

namespace BarcodeScanner.Interfaces
{
    /// <summary>Store review: the app's page in the store, or the in-app review dialog.</summary>
    public interface IStoreReview
    {
        void OpenStoreReviewPage(string appId);

        Task RequestReview(bool testMode);
    }
}
