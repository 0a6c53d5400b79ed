/*
 * One product of the barcode master as an SQLite row. Barcode is unique, so the master upsert
 * (INSERT ... ON CONFLICT(Barcode)) updates the row that already holds a barcode.
 */
using SQLite;

namespace BarcodeScanner.Models;

public class BarcodeModel : BaseModel
{
    [Indexed(Name = "uidx_barcode", Unique = true)]
    public string Barcode { get; set; }
    public string BarcodeName { get; set; }
    public string Category { get; set; }
    public string Location { get; set; }
    public string Comment { get; set; }
    public string AddInfo { get; set; }
    public string AlterBarcode { get; set; }
    public int AlterQty { get; set; }
}
