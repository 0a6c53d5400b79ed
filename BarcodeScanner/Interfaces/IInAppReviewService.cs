using System.Threading.Tasks;

namespace BarcodeScanner.Interfaces
{
    /// <summary>Shows the store's in-app review dialog.</summary>
    public interface IInAppReviewService
    {
        Task ReviewAsync();
    }
}
