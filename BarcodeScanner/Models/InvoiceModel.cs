/*
 * SQLite row keyed by InvoiceId, which is not auto-incremented, so it must be set before insert.
 * ItemCount and DisplayName are ignored columns, and DisplayName reads "(count)title".
 */
using SQLite;

namespace BarcodeScanner.Models;
public class InvoiceModel
{
    [PrimaryKey, Indexed]
    public int InvoiceId { get; set; }
    [Indexed]
    public string InvoiceDate { get; set; }
    public string InvoiceTitle { get; set; }
    public string CreateDate { get; set; }
    [Ignore]
    public int ItemCount { get; set; }
    [Ignore]
    public string DisplayName { get { return "(" + ItemCount.ToString() + ")" + InvoiceTitle; } }
}
