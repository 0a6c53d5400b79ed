/*
 * Holds one scanned line, both as an SQLite row and as the shape exchanged with the server, plus a
 * flat shape that pairs line fields with a list Title. Each line carries the local HeaderID and
 * the server's IDs side by side.
 */
namespace BarcodeScanner.Models;
public class BarcodeItemsModel : BaseModel
{
    /// <summary>
    /// Both indexes are non-unique, so one list may hold several lines with the same barcode.
    /// </summary>
    [SQLite.Indexed(Name = "idx_barcodeitem_header", Order = 1, Unique = false)]
    public int HeaderID { get; set; }
    [SQLite.Indexed(Name = "idx_barcodeitem", Order = 1, Unique = false)]
    public string Barcode { get; set; }
    public string BarcodeName { get; set; }
    public double OrderQty { get; set; }
    public string ScanDate { get; set; }
    public string Location { get; set; }
    public string ExpiryDate { get; set; }
    public string Comment { get; set; }
    public double InstructQty { get; set; }
    public string ModifyDate { get; set; }
    public string AddInfo { get; set; }
    public string Team { get; set; }

    public int ServerHeaderID { get; set; }
    public int ServerLineID { get; set; }
    public string Guid { get; set; }

    /// <summary>
    /// The "Y" and "N" defaults only apply to newly built objects. Rows read from SQLite or JSON
    /// overwrite them with the stored values.
    /// </summary>
    public string IsUse { get; set; } = "Y";

    public string IsChange { get; set; } = "N";
}

/// <summary>
/// Has no ID and no table attributes. It only groups values per line.
/// </summary>
public class BarcodeScanListModel
{
    public string Title { get; set; }
    public string Barcode { get; set; }
    public string BarcodeName { get; set; }
    public double OrderQty { get; set; }
    public string Location { get; set; }
    public string ExpiryDate { get; set; }
    public string Comment { get; set; }
    public double InstructQty { get; set; }
    public string ScanDate { get; set; }
    public string ModifyDate { get; set; }
    public string AddInfo { get; set; }
}
