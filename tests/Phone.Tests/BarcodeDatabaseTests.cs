/*
 * Exercises BarcodeDatabase on the database file the tests share. Each test first clears the four
 * tables with EmptyDatabase, builds lists with NewList, and then checks what the list, line,
 * master and column queries return. The constructor resets the team flags and the new-barcode
 * position in the static Settings, which change how these queries order and delete. That way one
 * test's settings don't carry into the next. EmptyDatabase and NewList are internal, so the export
 * and subscription tests build their data the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BarcodeScanner.Data;
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using SQLite;

namespace Phone.Tests;

public class BarcodeDatabaseTests
{
    public BarcodeDatabaseTests()
    {
        // xUnit makes a new instance for each test, so this runs before every test. The three team
        // flags together decide whether a deleted line is kept and marked or removed.
        Settings.IsTeamMode = Settings.IsTeam = Settings.IsTeamDataShare = false;
        Settings.NewBarcodePosition = 0;
    }

    internal static async Task<BarcodeDatabase> EmptyDatabase()
    {
        // Rows left by earlier tests stay in the database file, so every table is cleared before
        // the database is handed back.
        var db = await BarcodeDatabase.Instance;
        await db.DeleteAllAsync<BarcodeItemsModel>();
        await db.DeleteAllAsync<BarcodeHeaderModel>();
        await db.DeleteAllAsync<BarcodeModel>();
        await db.DeleteAllAsync<BarcodeAddColumnModel>();
        return db;
    }

    // A list as the new-list page saves it, and lines as a scan saves them.
    internal static async Task<BarcodeHeaderModel> NewList(BarcodeDatabase db, string title, params string[] barcodes)
    {
        var header = new BarcodeHeaderModel { Title = title, HeaderDate = DateTime.Now.ToString("yyyy-MM-dd"), CreateDate = DateTime.Now, IsInspection = "N", ServerHeaderID = -1 };
        // The value InsertAsync returns becomes header.ID. Each line's HeaderID is set from it, so
        // later queries by header.ID find these lines.
        header.ID = await db.InsertAsync(header);
        foreach (var barcode in barcodes)
        {
            // Lines are inserted in argument order, which the ordering test reads back. Each gets
            // its own Guid and a name built from its barcode, so "111" gives "Name 111".
            await db.InsertAsync(new BarcodeItemsModel
            {
                HeaderID = header.ID, Barcode = barcode, BarcodeName = "Name " + barcode, OrderQty = 1,
                ScanDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ServerHeaderID = -1, ServerLineID = -1, Guid = Guid.NewGuid().ToString()
            });
        }
        return header;
    }

    /// <summary>
    /// Uses the same yyyy-MM-dd text as HeaderDate in NewList, so a main-list range from Today to
    /// Today matches lists made during the test.
    /// </summary>
    static string Today => DateTime.Now.ToString("yyyy-MM-dd");

    [Fact]
    public async Task ScanListKeepsItsLinesInTheChosenOrder()
    {
        var db = await EmptyDatabase();
        var header = await NewList(db, "Shelf A", "111", "222");

        // The main list puts the line count before the title: two lines in "Shelf A" give
        // "(2)Shelf A".
        var lists = await db.GetDataMainListAsync<BarcodeHeaderModel>(Today, Today);
        Assert.Equal("(2)Shelf A", Assert.Single(lists).DisplayName);

        // With NewBarcodePosition 0, set by the constructor, the last line inserted comes first.
        // 111 then 222 were added, so 222 leads; position 1 turns that round.
        var newestFirst = await db.GetDataLineItemAsync<BarcodeItemsModel>(header.ID);
        Assert.Equal(new[] { "222", "111" }, newestFirst.Select(i => i.Barcode));
        Settings.NewBarcodePosition = 1;
        var oldestFirst = await db.GetDataLineItemAsync<BarcodeItemsModel>(header.ID);
        Assert.Equal(new[] { "111", "222" }, oldestFirst.Select(i => i.Barcode));
    }

    [Fact]
    public async Task DeletedListLeavesTheMainListButKeepsItsRow()
    {
        var db = await EmptyDatabase();
        var header = await NewList(db, "Shelf A", "111");

        // A list is deleted in two steps: first its lines, then UpdateBarcodeHeaderAsync. That
        // call reports one row changed and sets the header's IsUse to N instead of removing the
        // row.
        await db.ExecuteDeleteSubTableAsync<BarcodeItemsModel>(header.ID);
        Assert.Equal(1, await db.UpdateBarcodeHeaderAsync(header.ID));

        // The header can still be read by ID but drops out of the main list. No lines remain for
        // it, not even ones marked unused.
        Assert.Empty(await db.GetDataMainListAsync<BarcodeHeaderModel>(Today, Today));
        Assert.Equal("N", (await db.GetDataAsync<BarcodeHeaderModel>(header.ID)).IsUse);
        Assert.Empty(await db.GetAllDataLineItemAsync<BarcodeItemsModel>(header.ID));
    }

    [Fact]
    public async Task DeletedLinesAreMarkedInASharedTeamListAndRemovedOtherwise()
    {
        var db = await EmptyDatabase();
        var header = await NewList(db, "Shelf A", "111", "222", "333");
        // The line page deletes its checked rows.
        var lines = (await db.GetDataLineItemAsync<BarcodeItemsModel>(header.ID)).Select(l => new ProductListItem { ID = l.ID, HeaderID = l.HeaderID, Barcode = l.Barcode }).ToList();

        // With all three team flags on, the deleted line stays in the table with IsUse N. With
        // them off, the line is removed, so the full list holds only 111, marked, and 333,
        // untouched.
        Settings.IsTeamMode = Settings.IsTeam = Settings.IsTeamDataShare = true;
        Assert.Equal(1, db.DeleteLineItemAsync(lines.Where(l => l.Barcode == "111").ToList()));
        Settings.IsTeamMode = Settings.IsTeam = Settings.IsTeamDataShare = false;
        Assert.Equal(1, db.DeleteLineItemAsync(lines.Where(l => l.Barcode == "222").ToList()));

        var all = await db.GetAllDataLineItemAsync<BarcodeItemsModel>(header.ID);
        Assert.Equal(new[] { "111:N", "333:Y" }, all.Select(l => l.Barcode + ":" + l.IsUse));
        // The in-use query skips the marked line, leaving 333 alone.
        Assert.Equal("333", Assert.Single(await db.GetDataLineItemAsync<BarcodeItemsModel>(header.ID)).Barcode);
        // The free tier counts the lines in use only.
        Assert.Equal(1, await db.GetBarcodeScanCountAsync());
    }

    [Fact]
    public async Task MasterUpsertUpdatesAKnownBarcodeAndAddsANewOne()
    {
        var db = await EmptyDatabase();
        // Rows are matched on Barcode. The second call updates the tea row's name and alternate
        // fields and inserts Cup, and its result of 2 counts both the update and the insert.
        db.SaveBarcodeMasterTvpAsync(new List<BarcodeModel>
        {
            new BarcodeModel { Barcode = "4901234567894", BarcodeName = "Tea", Category = "Drink", AlterBarcode = "", AlterQty = 0 },
        });
        Assert.Equal(2, db.SaveBarcodeMasterTvpAsync(new List<BarcodeModel>
        {
            new BarcodeModel { Barcode = "4901234567894", BarcodeName = "Green tea", Category = "Drink", AlterBarcode = "4901234567000", AlterQty = 12 },
            new BarcodeModel { Barcode = "123", BarcodeName = "Cup" },
        }));

        var tea = await db.GetBarcodeAsync("4901234567894");
        Assert.Equal(("Green tea", "4901234567000", 12), (tea.BarcodeName, tea.AlterBarcode, tea.AlterQty));
        // An empty filter lists the whole master. The filter "cu" finds "Cup", so the match
        // ignores case.
        Assert.Equal(2, (await db.GetBarcodeListAsync("")).Count);
        Assert.Equal("Cup", Assert.Single(await db.GetBarcodeListAsync("cu")).BarcodeName);
        // An unknown barcode gives null, not an empty model.
        Assert.Null(await db.GetBarcodeAsync("999"));
    }

    [Fact]
    public async Task ColumnCheckFindsAColumnOfTheTable()
    {
        var db = await EmptyDatabase();

        // The check goes by the table's actual column names: AlterQty is found and a name the
        // table lacks is not.
        Assert.True(db.ColumnExists("BarcodeModel", "AlterQty"));
        Assert.False(db.ColumnExists("BarcodeModel", "Weight"));
    }

    // A batch save that fails keeps nothing, and says -1 rather than a count of rows as if saved:
    // one whose second row can't be written, and ones made while another connection writes.
    [Fact]
    public async Task BatchSavesThatFailReportMinusOne()
    {
        var db = await EmptyDatabase();
        // The added-column row gives UpdateBarcodeAddColumnModel a real ID to update further down.
        var size = new BarcodeAddColumnModel { ColumnName = "Size", ColumnType = "Text", RowNumber = 1 };
        await db.InsertAsync(size);
        var tea = new BarcodeModel { Barcode = "111", BarcodeName = "Tea", Category = "", Location = "", Comment = "", AddInfo = "" };

        // The second model leaves Category, Location, Comment and AddInfo unset, where tea has
        // empty strings. The save returns -1, and tea from the same batch is not kept either.
        Assert.Equal(-1, db.SaveBarcodeMaster2Async(new List<BarcodeModel> { tea, new BarcodeModel { Barcode = "222", BarcodeName = "Cup" } }));
        // A second connection opens a transaction on the same file. The DELETE matches no row but
        // still takes the write lock, so both saves below cannot write while it is held.
        using (var writer = new SQLiteConnection(Constants.DatabasePath))
        {
            writer.BeginTransaction();
            writer.Execute("DELETE FROM BarcodeModel WHERE ID = -1");
            Assert.Equal(-1, db.SaveBarcodeMasterTvpAsync(new List<BarcodeModel> { tea }));
            Assert.Equal(-1, db.UpdateBarcodeAddColumnModel(new List<BarcodeAddColumnDto> { new BarcodeAddColumnDto { ID = size.ID, ColumnName = "Size", ColumnType = "Text" } }));
            // The rollback releases the lock. The empty master then shows that none of the three
            // failed calls left a row.
            writer.Rollback();
        }
        Assert.Empty(await db.GetBarcodeListAsync(""));
    }
}
