/*
 * Gathers the individual subscription's stored purchase details and the device's identity and
 * software info into one UserAuth. It sends that to the backend's UserValidate call and hands the
 * HttpResult straight back, with no retry or local check.
 */
using Xamarin.Essentials;
using BarcodeScanner.Models;
using BarcodeScanner.Helpers;
using System.Threading;
using System;
using System.Threading.Tasks;

namespace BarcodeScanner.Services
{
    public class UserValidateService
    {
        public static async Task<HttpResult> Run() 
        {
            HttpResult result = new HttpResult();
            CancellationTokenSource cts = new CancellationTokenSource();

            // The expiry, created, modified and now dates go out blank. Only the stored
            // subscription expiry is sent, as text in yyyy-MM-dd HH:mm:ss form with a 24-hour
            // clock.
            UserAuth auth = new UserAuth
            {
                OrderId = Settings.OrderId,
                Platform = DeviceInfo.Platform.ToString(),
                Uuid = Settings.UDID,
                Device = DeviceInfo.Model ,
                Manufacturer = DeviceInfo.Manufacturer,
                DeviceName = DeviceInfo.Name,
                OSVersion = DeviceInfo.VersionString,
                AppVersion = VersionTracking.CurrentVersion,
                Region = Thread.CurrentThread.CurrentCulture.DisplayName,
                ExpiryDate = "",
                CreatedDate = "",
                ModifiedDate = "",
                NowDate = "",
                Receipt = Settings.Receipt,
                SubExpirationDate = Settings.SubExpirationDate.ToString("yyyy-MM-dd HH:mm:ss"),
                OriginalTransactionId = Settings.OriginalTransactionId,
                SkuId = Settings.PaymentSkuId,
                Team = Settings.Team
            };

            result = await AzureFunctionService.Instance.UserValidate(auth, cts.Token);

            return result;
        }
    }
}
