/*
 * Runs import, custom column and scanner setting scenarios against the Android app through Phone's
 * text commands. Inputs are made on the fly in a per-test temporary folder: .xlsx sheets written
 * with NPOI, and Code 128 PNGs drawn by ZXing and saved with ImageSharp. One test hands a JSON
 * master list to PcPeer and gives the phone its port. Results are read from the screen dumps that
 * Send returns.
 */
using System;
using System.IO;
using NPOI.XSSF.UserModel;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;
using ZXing;
using ZXing.Common;

namespace Droid.Tests
{
    // Excel import, custom columns and scanner settings, through the app on the stand-in host.
    public class JobTests : IDisposable
    {
        /// <summary>
        /// The folder is unique per test instance, and Dispose deletes it with every file made
        /// here.
        /// </summary>
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "droid-jobs-" + Guid.NewGuid().ToString("N"))).FullName;

        // An .xlsx whose first sheet has these rows (cells split at commas), the first one the header.
        string Xlsx(params string[] rows)
        {
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("Sheet1");
            for (var r = 0; r < rows.Length; r++)
            {
                // Cells are split on every comma with no quoting. Each cell is written as a
                // string, so numbers arrive as text cells.
                var cells = rows[r].Split(',');
                var row = sheet.CreateRow(r);
                for (var c = 0; c < cells.Length; c++)
                    row.CreateCell(c).SetCellValue(cells[c]);
            }
            // Each sheet gets a fresh name, so several imports in one test never overwrite each
            // other.
            var path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".xlsx");
            using (var file = File.Create(path))
                workbook.Write(file);
            return path;
        }

        // A Code128 image of the text.
        string Code128(string text)
        {
            // ZXing gives raw BGRA pixels, which ImageSharp loads as Bgra32 to save a PNG; the
            // margin keeps a quiet zone around the code.
            var writer = new BarcodeWriterPixelData { Format = BarcodeFormat.CODE_128, Options = new EncodingOptions { Width = 400, Height = 120, Margin = 20 } };
            var pixels = writer.Write(text);
            var path = Path.Combine(folder, text + ".png");
            using (var image = Image.LoadPixelData<Bgra32>(pixels.Pixels, pixels.Width, pixels.Height))
                image.SaveAsPng(path);
            return path;
        }

        static string Import(Phone phone, string file)
        {
            phone.Send("tap import64");
            // The file command answers the picker with the path, and the screen after the import
            // is returned.
            return phone.Send("file " + file);
        }

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void ListImportFillsAnInspectionListThatTakesOnlyItsCodes()
        {
            using (var phone = new Phone())
            {
                phone.Send("tap plus64");
                phone.Send("type Check");
                // The list is made in Inspection Mode, which the last part of the test relies on.
                phone.Send("tick Inspection Mode");
                phone.Send("tap OK");
                phone.Send("tap Check");

                var three = Import(phone, Xlsx("Barcode,Name,Qty", "4006381333931,Pen,2"));
                // With only Barcode, Name and Qty, the sheet's Qty of 2 appears in the row's
                // field.
                Assert.Contains("| 4006381333931 | Pen | 0 | [minus64] | (field)  = \"2\"", Phone.Row(three, "4006381333931"));
                var nine = Import(phone, Xlsx("Barcode,Name,Qty,InstructQty,Location,ExpiryDate,Comment,ScanDate,ModifyDate", "123456,Cup,5,10,A1,2027-01-31,fragile,,"));
                // With all nine columns, InstructQty 10, Location, ExpiryDate and Comment show in
                // the row and Qty 5 in the field; empty date cells are accepted.
                Assert.Contains("| 123456 | fragile | Cup | 10 | A1 | 2027-01-31 | [minus64] | (field)  = \"5\"", Phone.Row(nine, "123456"));
                // The header counts read 2/0 after the two imports and 2/1 after one scan.
                Assert.Contains("==== (2/0) Check ====", nine);

                var scanned = phone.Send("camera " + Phone.Ean13);
                Assert.Contains("==== (2/1) Check ====", scanned);
                // Scanning an imported code adds one to its field, so 2 becomes 3.
                Assert.Contains("(field)  = \"3\"", Phone.Row(scanned, "4006381333931"));

                phone.Send("wait 1"); // the continuous scanning period
                var other = phone.Send("camera " + Code128("ABC123"));
                Assert.Contains("(dialog) ABC123:", other);
                // A code that was not imported brings up a dialog and gets no row.
                Assert.Null(Phone.Row(other, "ABC123"));
            }
        }

        [Fact]
        public void MasterImportReadsTwoFiveAndSevenColumns()
        {
            using (var phone = new Phone())
            {
                phone.OpenFromFlyout("Barcode Master");
                Assert.Contains("- 111 | Apple |", Import(phone, Xlsx("Barcode,Name", "111,Apple")));
                Assert.Contains("- 333 | Cherry | Fruit | B2 |", Import(phone, Xlsx("Barcode,Name,Category,Location,Comment", "333,Cherry,Fruit,B2,fresh")));
                // The seven-column sheet is checked through the edit form: AlterBarcode shows as
                // Change Barcode and AlterQty in the Edit field.
                Import(phone, Xlsx("Barcode,Name,Category,Location,Comment,AlterBarcode,AlterQty", "4006381333931,Pen box,Office,C3,box,PENBOX,12"));

                phone.Send("type Search = Pen box");
                var item = phone.Send("tap pencil64");
                Assert.Contains("(field) Comment = \"box\"", item);
                Assert.Contains("(field) Change Barcode = \"PENBOX\"", item);
                Assert.Contains("(field) Edit = \"12\"", item);
            }
        }

        // The sheet has the Color column and not the Size column.
        [Fact]
        public void CustomColumnShowsOnAnImportedLineAndKeepsAnEditedValue()
        {
            using (var phone = new Phone())
            {
                phone.OpenFromFlyout("Barcode Master");
                phone.Send("tap (Measurement, direct input, etc.).");
                phone.AddCustomColumn("Size", "Text");
                // AddCustomColumn returns the screen, which lists the new column as TEXT.
                Assert.Contains("- Color | TEXT |", phone.AddCustomColumn("Color", "Text"));
                phone.OpenFromFlyout("Screen View Barcode Scan");
                phone.OpenNewScanList("Colors");

                // Color is the tenth column and Size is absent, so only Color gets a value.
                Import(phone, Xlsx("Barcode,Name,Qty,InstructQty,Location,ExpiryDate,Comment,ScanDate,ModifyDate,Color", "777,Kiwi,1,4,E5,,,,,Brown"));
                Assert.Contains("(field) Color = \"Brown\"", phone.Send("tap pencil64"));
                phone.Send("type Color = Beige");
                phone.Send("tap OK");
                // Leaving and reopening the list shows that the edit was stored.
                phone.Send("back");
                phone.Send("tap Colors");
                Assert.Contains("(field) Color = \"Beige\"", phone.Send("tap pencil64"));
            }
        }

        [Fact]
        public void BarcodeTypesAndCode128LengthDecideWhatTheCameraTakes()
        {
            using (var phone = new Phone())
            {
                phone.OpenFromFlyout("Scanner Setting");
                phone.Send("tap Barcode Type Select");
                // After this tick the EAN-13 image is no longer taken, as the first check below
                // shows.
                phone.Send("tick EAN_13");
                phone.Send("tap setting64");
                phone.Send("tick Barcode Length Mode");
                // With length mode on and set to 6, the 8-character Code 128 is dropped without a
                // sound, while the 6-character one beeps and adds a row.
                phone.Send("type Barcode Length = 6");
                phone.Send("tap OK");
                phone.Send("back");
                phone.OpenFromFlyout("Screen View Barcode Scan");
                phone.OpenNewScanList("Types");

                Assert.Null(Phone.Row(phone.Send("camera " + Phone.Ean13), "4006381333931"));
                var eight = phone.Send("camera " + Code128("ABCD1234"));
                Assert.DoesNotContain("(sound)", eight);
                Assert.Null(Phone.Row(eight, "ABCD1234"));
                var six = phone.Send("camera " + Code128("ABC123"));
                Assert.Contains("(sound) beep07.mp3", six);
                Assert.NotNull(Phone.Row(six, "ABC123"));
            }
        }

        [Fact]
        public void DefaultQuantityZeroSettingGivesAScannedLineQuantityZero()
        {
            using (var phone = new Phone())
            {
                phone.OpenFromFlyout("Scanner Setting");
                // With this set, a newly scanned line starts at 0.
                phone.Send("tick Scan Default Qty 0");
                phone.OpenFromFlyout("Screen View Barcode Scan");
                phone.OpenNewScanList("Zero");
                Assert.Contains("(field)  = \"0\"", Phone.Row(phone.Send("camera " + Phone.Ean13), "4006381333931"));
            }
        }

        [Fact]
        public void ALineWhoseMasterHasNoNameOrLocationIsEdited()
        {
            // The master holds only a barcode, with no name or location, and the phone is given
            // PcPeer's port.
            using (var peer = new PcPeer(folder, "[{\"Barcode\":\"4006381333931\"}]"))
            using (var phone = new Phone("Port=" + peer.Port))
            {
                phone.OpenFromFlyout("Barcode Master");
                phone.Send("tap send64");
                phone.OpenFromFlyout("Screen View Barcode Scan");
                phone.OpenNewScanList("Pulled");
                phone.Send("camera " + Phone.Ean13);
                phone.Send("camera");

                phone.Send("tap pencil64");
                phone.Send("type Comment = boxed");
                // The edited comment shows in the row even though its master has no name or
                // location.
                Assert.Contains("| boxed |", Phone.Row(phone.Send("tap OK"), "4006381333931"));
            }
        }

        [Fact]
        public void WithDecimalPointAQuantityFieldSettlesOnItsNumberAndKeepsATypedPoint()
        {
            using (var phone = new Phone())
            {
                phone.OpenFromFlyout("Scanner Setting");
                phone.Send("tick Decimal Point");
                phone.OpenFromFlyout("Screen View Barcode Scan");
                phone.OpenNewScanList("Decimal");
                phone.Send("camera " + Phone.Ean13);
                phone.Send("camera");

                // Typing 07 settles on 7, with the leading zero dropped.
                Assert.Contains("(field)  = \"7\"", Phone.Row(phone.Send("type 07"), "4006381333931"));
                phone.Send("type 2");
                // A trailing point is kept while typing, so 2. stays as typed.
                Assert.Contains("(field)  = \"2.\"", Phone.Row(phone.Send("type 2."), "4006381333931"));
                phone.Send("type 2.5");
                phone.Send("back");
                // After leaving and reopening the list, the field holds 2.5.
                Assert.Contains("(field)  = \"2.5\"", Phone.Row(phone.Send("tap Decimal"), "4006381333931"));
            }
        }
    }
}
