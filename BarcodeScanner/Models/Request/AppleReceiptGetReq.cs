/*
 * Request naming one store TransactionId to look up.
 */
namespace BarcodeScanner.Models.Request;
public class AppleReceiptGetReq
{
    public string TransactionId { get; set; }
}
