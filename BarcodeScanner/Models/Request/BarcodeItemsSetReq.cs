/*
 * Sends lines for one server list. BarcodeItems starts as an empty list, so items can be added
 * without creating one.
 */
using System.Collections.Generic;

namespace BarcodeScanner.Models.Request;
public class BarcodeItemsSetReq
{
    public int ServerHeaderID { get; set; }
    public List<BarcodeItemsModel> BarcodeItems { get; set; } = new List<BarcodeItemsModel>();
}
