/*
 * Writes scan lines and the barcode master to Excel files through ExportToShare and copies the
 * database as a backup. The results are read back with NPOI or SQLite. Row flattens a sheet row
 * into cell text, so header and data rows compare as plain string lists. Each test starts from
 * BarcodeDatabaseTests.EmptyDatabase, because the list export reads the added-column table and the
 * backup copies the scan tables.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using NPOI.XSSF.UserModel;
using SQLite;

namespace Phone.Tests;

public class ExportToShareTests
{
    /// <summary>
    /// Reads the first sheet only. LastCellNum is one past the last cell index, and a missing cell
    /// inside that range becomes an empty string.
    /// </summary>
    static List<string> Row(XSSFWorkbook book, int row)
    {
        var cells = new List<string>();
        var r = book.GetSheetAt(0).GetRow(row);
        for (int i = 0; i < r.LastCellNum; i++)
            cells.Add(r.GetCell(i)?.ToString() ?? "");
        return cells;
    }

    [Fact]
    public async Task ListExportWritesItsLinesWithTheAddedColumns()
    {
        var db = await BarcodeDatabaseTests.EmptyDatabase();
        // Added columns follow the nine fixed headers, Color before Size, and show by their
        // ColumnName.
        var color = new BarcodeAddColumnModel { ColumnName = "Color", ColumnType = "Text", RowNumber = 1 };
        var size = new BarcodeAddColumnModel { ColumnName = "Size", ColumnType = "Text", RowNumber = 2 };
        await db.InsertAsync(color);
        await db.InsertAsync(size);
        // AddInfo is JSON keyed by an added column's ID. For example, {"<Size's ID>":"L"} puts L
        // under Size and leaves Color empty.
        var lines = new List<ProductListItem>
        {
            new ProductListItem { Barcode = "0012", BarcodeName = "Cup", OrderQty = 3, InstructQty = 5, AddInfo = $"{{\"{size.ID}\":\"L\"}}" },
            new ProductListItem { Barcode = "0034", BarcodeName = "Tea", OrderQty = 1 },
        };

        // The returned file name starts with the title and an underscore, and the sheet takes the
        // title as its name.
        var path = await ExportToShare.Instance.ToExcel(lines, "Shelf A");

        Assert.Equal("Shelf A_", Path.GetFileName(path).Substring(0, 8));
        using var book = new XSSFWorkbook(path);
        Assert.Equal("Shelf A", book.GetSheetAt(0).SheetName);
        Assert.Equal(new[] { "Barcode", "Barcode Name", "Order Qty", "Instruct Qty", "Location", "Expiry Date", "Comment", "Scan Date", "Modify Date", "Color", "Size" }, Row(book, 0));
        // A value sits under its own column; a column the line has no value for stays empty.
        var cup = Row(book, 1);
        Assert.Equal(new[] { "0012", "Cup", "3", "5" }, cup.GetRange(0, 4));
        // Cells 9 and 10 are the Color and Size columns.
        Assert.Equal(new[] { "", "L" }, cup.GetRange(9, 2));
        Assert.Equal("0034", Row(book, 2)[0]);
    }

    [Fact]
    public async Task MasterExportWritesEveryProduct()
    {
        await BarcodeDatabaseTests.EmptyDatabase();

        // The cast to IList<BarcodeModel> selects the master overload of ToExcel instead of the
        // one for scan lines.
        var path = await ExportToShare.Instance.ToExcel((IList<BarcodeModel>)new List<BarcodeModel>
        {
            new BarcodeModel { Barcode = "4901234567894", BarcodeName = "Green tea", Category = "Drink", AlterBarcode = "4901234567000", AlterQty = 12 },
        });

        using var book = new XSSFWorkbook(path);
        Assert.Equal(new[] { "Barcode", "BarcodeName", "Category", "Location", "Comment", "Alter Barcode", "Alter Qty" }, Row(book, 0));
        // Unset Location and Comment come out as empty cells, and AlterQty as its number.
        Assert.Equal(new[] { "4901234567894", "Green tea", "Drink", "", "", "4901234567000", "12" }, Row(book, 1));
    }

    [Fact]
    public async Task DatabaseBackupHoldsTheScanLists()
    {
        var db = await BarcodeDatabaseTests.EmptyDatabase();
        await BarcodeDatabaseTests.NewList(db, "Shelf A", "111", "222");

        // The returned path opens as a SQLite database holding both lines of Shelf A.
        var path = await ExportToShare.Instance.DBToExport();

        using var backup = new SQLiteConnection(path);
        Assert.Equal(2, backup.ExecuteScalar<int>("SELECT COUNT(*) FROM BarcodeItemsModel"));
    }
}
