/*
 * Sends the whole BarcodeHeaderModel to delete, not only its ID.
 */
namespace BarcodeScanner.Models.Request;

public class BarcodeHeaderDelReq
{
    public BarcodeHeaderModel BarcodeHeader { get; set; }
}
