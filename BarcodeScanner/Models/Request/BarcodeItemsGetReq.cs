/*
 * Asks for one list's lines by Team and ServerHeaderID. It also inherits the reply Code and
 * Message fields.
 */
namespace BarcodeScanner.Models.Request;
public class BarcodeItemsGetReq : HttpResult2
{
    public string Team { get; set; }
    public int ServerHeaderID { get; set; }
}
