/*
 * Looks up a subscription purchase through the Google Play Developer API, using a package name and
 * a purchase token.
 */
using System.Threading.Tasks;
using BarcodeScanner.Droid;
using BarcodeScanner.Interfaces;
using Google.Apis.AndroidPublisher.v3;
using Google.Apis.AndroidPublisher.v3.Data;
using Google.Apis.Services;

[assembly: Xamarin.Forms.Dependency(typeof(VerifyReceiptService))]
namespace BarcodeScanner.Droid
{
    // Asks Google's Play Developer API for the subscription behind a purchase token.
    public class VerifyReceiptService : IVerifyReceiptService
    {
        public Task<SubscriptionPurchaseV2> GetReceipt(string packageName, string purchaseToken)
        {
            // A new client is built on every call, configured only with an application name.
            var service = new AndroidPublisherService(new BaseClientService.Initializer { ApplicationName = "BarcodeScanner" });

            // The returned task completes with the API's subscription record for this token.
            return service.Purchases.Subscriptionsv2.Get(packageName, purchaseToken).ExecuteAsync();
        }
    }
}
