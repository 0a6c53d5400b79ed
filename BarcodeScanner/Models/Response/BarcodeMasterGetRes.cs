/*
 * Reply carrying BarcodeModel entries alongside the inherited Code and Message.
 */
using System.Collections.Generic;

namespace BarcodeScanner.Models.Response;
public class BarcodeMasterGetRes : HttpResult2
{
    public List<BarcodeModel> BarcodeModels { get; set; }
}
