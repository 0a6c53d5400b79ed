/*
 * Decoded signed transaction of the App Store Server API; ExpiresDate is in milliseconds since
 * the Unix epoch.
 */
namespace BarcodeScanner.Models.AppleV2;

public class SignedTransactionInfo
{
    public long ExpiresDate { get; set; }
    public string OriginalTransactionId { get; set; }
}
