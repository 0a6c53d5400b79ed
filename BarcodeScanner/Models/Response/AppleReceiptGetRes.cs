/*
 * Reply with a numeric Status and decoded transaction and renewal info. Both objects are created
 * up front, so a newly built instance never holds null there.
 */
namespace BarcodeScanner.Models.Response;
public class AppleReceiptGetRes : HttpResult2
{
    public int Status { get; set; }
    public AppleV2.SignedTransactionInfo TransactionInfo { get; set; } = new AppleV2.SignedTransactionInfo();
    public AppleV2.SignedRenewalInfo RenewalInfo { get; set; } = new AppleV2.SignedRenewalInfo();
}
