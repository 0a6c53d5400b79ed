/*
 * Wraps one BarcodeHeaderModel to save on the server.
 */
namespace BarcodeScanner.Models.Request;

public class BarcodeHeaderSetReq
{
    public BarcodeHeaderModel BarcodeHeader { get; set; }
}
