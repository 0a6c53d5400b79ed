/*
 * Runs the same validation round trip as the individual check, but reads the team subscription's
 * order id, receipt, expiry, original transaction id and SKU from Settings. The device id and team
 * value come from the same settings the individual check uses, so both requests describe one
 * device.
 */
using Xamarin.Essentials;
using BarcodeScanner.Models;
using BarcodeScanner.Helpers;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace BarcodeScanner.Services
{
    public class UserValidateServiceTeam
    {
        public static async Task<HttpResult> Run() 
        {
            HttpResult result = new HttpResult();
            CancellationTokenSource cts = new CancellationTokenSource();

            // Region is the display name of the current thread's culture, so the server receives a
            // human-readable name rather than a culture code.
            UserAuth auth = new UserAuth
            {
                OrderId = Settings.OrderIdTeam,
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
                Receipt = Settings.ReceiptTeam,
                SubExpirationDate = Settings.SubExpirationDateTeam.ToString("yyyy-MM-dd HH:mm:ss"),
                OriginalTransactionId = Settings.OriginalTransactionIdTeam,
                SkuId = Settings.PaymentSkuIdTeam,
                Team = Settings.Team
            };
            result = await AzureFunctionService.Instance.UserValidate(auth, cts.Token);

            return result;
        }
    }
}
