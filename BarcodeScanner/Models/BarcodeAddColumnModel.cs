/*
 * Stored column definition; the unique index on ColumnName makes SQLite reject a second row with
 * the same name.
 */
using SQLite;

namespace BarcodeScanner.Models
{
    public class BarcodeAddColumnModel : BaseModel
    {
        [NotNull]
        [Indexed(Name = "uidx_columnName", Unique = true, Order = 1)]
        public string ColumnName { get; set; } = null!;
        [NotNull]
        public string ColumnType { get; set; } = null!;
        [NotNull]
        public int RowNumber { get; set; }
    }
}
