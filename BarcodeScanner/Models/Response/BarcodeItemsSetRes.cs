/*
 * Save reply with a ResultCount and the BarcodeItemsModel rows the server returns.
 */
using System.Collections.Generic;

namespace BarcodeScanner.Models.Response;
public class BarcodeItemsSetRes : HttpResult2
{
    public int ResultCount { get; set; }

    public List<BarcodeItemsModel> BarcodeItems { get; set; }
}
