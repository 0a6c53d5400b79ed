/*
 * Property names use snake_case, so JSON keys bind to them by name without attributes.
 */
namespace BarcodeScanner.Models.VerifyReceipt;

public class Receipt
{
    public string expires_date { get; set; }
    public string bid { get; set; }
    public string original_transaction_id { get; set; }
    public string transaction_id { get; set; }
}
