using System.Threading.Tasks;
using Google.Apis.AndroidPublisher.v3.Data;

namespace BarcodeScanner.Interfaces
{
    /// <summary>Asks the store for the subscription purchase behind a purchase token.</summary>
    public interface IVerifyReceiptService
    {
        Task<SubscriptionPurchaseV2> GetReceipt(string packageName, string purchaseToken);
    }
}
