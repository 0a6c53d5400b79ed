/*
 * Reply holding one list's lines as BarcodeItemsModel rows, or null if none are sent.
 */
using System.Collections.Generic;

namespace BarcodeScanner.Models.Response;
public class BarcodeItemsGetRes : HttpResult2
{
    public List<BarcodeItemsModel> BarcodeItems { get; set; }
}
