/*
 * Device and subscription record for one install, looked up on the server by OrderId through
 * UserAuthGetReq. All dates are kept as strings. SkuId and Team start as empty strings, while
 * every other field starts null.
 */
namespace BarcodeScanner.Models;

public class UserAuth
{
    public string OrderId { get; set; }
    public string Platform { get; set; }
    public string Uuid { get; set; }
    public string Device { get; set; }
    public string Manufacturer { get; set; }
    public string DeviceName { get; set; }
    public string OSVersion { get; set; }
    public string AppVersion { get; set; }
    public string ExpiryDate { get; set; }
    public string Region { get; set; }
    public string CreatedDate { get; set; }
    public string ModifiedDate { get; set; }
    public string NowDate { get; set; }
    public string Receipt { get; set; }

    public string SubExpirationDate { get; set; }

    public string OriginalTransactionId { get; set; }

    public string SkuId { get; set; } = "";

    public string Team { get; set; } = "";
}
