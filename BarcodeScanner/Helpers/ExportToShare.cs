/*
 * Produces shareable files in the app's cache directory: a backup copy of the local database, and
 * .xlsx workbooks built with NPOI from three kinds of lists. Every public method first asks for
 * storage permission; on refusal it opens the app's settings page and returns an empty string. The
 * three ToExcel overloads follow one path: write fixed headers, then one header per user-defined
 * column read from BarcodeDatabase, then one row per item whose AddInfo JSON fills those extra
 * columns by column ID, and finally write and close the workbook. Each returns the file path it
 * built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BarcodeScanner.Data;
using BarcodeScanner.Interfaces;
using BarcodeScanner.Models;
using NPOI.HPSF;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using HSSFWorkbook = NPOI.HSSF.UserModel.HSSFWorkbook;

namespace BarcodeScanner.Helpers
{
    /// <summary>
    /// Keeps no state of its own, so calls share only the cache directory and the database.
    /// </summary>
    public class ExportToShare
    {
        private static readonly ExportToShare instance = new ExportToShare();

        /// <summary>
        /// A private constructor and the static read-only field leave Instance as the only way to
        /// reach the object.
        /// </summary>
        private ExportToShare()
        {

        }

        public static ExportToShare Instance => instance;


        /// <summary>
        /// Copies the database to one fixed file name in the cache directory using BackupAsync and
        /// returns that path. An empty result means permission was refused and no copy was made.
        /// </summary>
        public async Task<string> DBToExport()
        {
            // Opening settings lets the user grant storage access by hand, because
            // AskForRequiredStoragePermission can return false without showing any prompt.
            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
                return string.Empty;
            }

            string backupPath = Path.Combine(FileSystem.CacheDirectory, Constants.DatabaseFilename);

            // Instance is itself awaited, so the database object is obtained asynchronously before
            // the backup starts.
            var db = await BarcodeDatabase.Instance;
            await db.BackupAsync(backupPath);

            return backupPath;
        }

        /// <summary>
        /// Exports one title's products. Unlike the other overloads, an empty list still produces a
        /// file holding only the header row. A failed write shows an alert and returns an empty
        /// string.
        /// </summary>
        public async Task<string> ToExcel(IList<ProductListItem> listExcel, string title)
        {
            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
                return string.Empty;
            }

            string path = string.Empty;
            // ToShortDateString follows the device culture. When its parts are separated by
            // slashes, they become underscores so the name is not read as subfolders; other
            // separators, such as dots or dashes, are kept as they are.
            var date = DateTime.Now.ToShortDateString();
            date = date.Replace("/", "_");
            // File.Create later replaces any file with this name, so two exports of the same title
            // on one day keep only the last one.
            path = Path.Combine(FileSystem.CacheDirectory, string.Join("_", title.Split(Path.GetInvalidFileNameChars())) + "_" + date + ".xlsx");

            // XSSFWorkbook writes the .xlsx format that matches the extension; HSSFDataFormat
            // below is used only to look up a built-in format index.
            IWorkbook workbook = new NPOI.XSSF.UserModel.XSSFWorkbook();
            try
            {
                ISheet sheet1 = workbook.CreateSheet(WorkbookUtil.CreateSafeSheetName(title));
                // Widths are in 1/256 of a character width, so 5000 is about 19.5 characters and
                // 3000 about 11.7.
                sheet1.SetColumnWidth(0, 5000);
                sheet1.SetColumnWidth(1, 5000);
                sheet1.SetColumnWidth(2, 3000);
                sheet1.SetColumnWidth(3, 3000);
                sheet1.SetColumnWidth(4, 5000);
                sheet1.SetColumnWidth(5, 5000);
                sheet1.SetColumnWidth(6, 5000);
                sheet1.SetColumnWidth(7, 5000);
                sheet1.SetColumnWidth(8, 5000);

                ICellStyle rowstyle = workbook.CreateCellStyle();
                rowstyle.Alignment = HorizontalAlignment.Center;
                rowstyle.VerticalAlignment = VerticalAlignment.Center;

                // This centered, solid light-yellow style goes only on the first seven headers;
                // Scan Date, Modify Date and the extra headers use the centered rowstyle, which
                // has no fill.
                ICellStyle headerStyle = workbook.CreateCellStyle();
                headerStyle.Alignment = HorizontalAlignment.Center;
                headerStyle.VerticalAlignment = VerticalAlignment.Center;
                headerStyle.FillForegroundColor = IndexedColors.LightYellow.Index;
                headerStyle.FillPattern = FillPattern.SolidForeground;

                IRow headerRow = sheet1.CreateRow(0);
                ICell h1 = headerRow.CreateCell(0);
                h1.SetCellValue("Barcode");
                h1.CellStyle = headerStyle;
                ICell h2 = headerRow.CreateCell(1);
                h2.SetCellValue("Barcode Name");
                h2.CellStyle = headerStyle;
                ICell h3 = headerRow.CreateCell(2);
                h3.SetCellValue("Order Qty");
                h3.CellStyle = headerStyle;
                ICell h4 = headerRow.CreateCell(3);
                h4.SetCellValue("Instruct Qty");
                h4.CellStyle = headerStyle;
                ICell h5 = headerRow.CreateCell(4);
                h5.SetCellValue("Location");
                h5.CellStyle = headerStyle;
                ICell h6 = headerRow.CreateCell(5);
                h6.SetCellValue("Expiry Date");
                h6.CellStyle = headerStyle;
                ICell h7 = headerRow.CreateCell(6);
                h7.SetCellValue("Comment");
                h7.CellStyle = headerStyle;
                ICell h8 = headerRow.CreateCell(7);
                h8.SetCellValue("Scan Date");
                h8.CellStyle = rowstyle;
                ICell h9 = headerRow.CreateCell(8);
                h9.SetCellValue("Modify Date");
                h9.CellStyle = rowstyle;
                // The columns come back in one order, and that same list is walked again for every
                // row, so the extra headers and the values beneath them line up.
                List<BarcodeAddColumnDto> columnList = await (await BarcodeDatabase.Instance).GetBarcodeColumnAsync();

                // Extra columns start at index 9, right after the nine fixed columns 0 to 8.
                int j = 9;
                foreach (BarcodeAddColumnDto item in columnList)
                {
                    sheet1.SetColumnWidth(j, 5000);
                    ICell h = headerRow.CreateCell(j);
                    h.SetCellValue(item.ColumnName);
                    h.CellStyle = rowstyle;
                    j++;
                }

                ICellStyle c2Style = workbook.CreateCellStyle();
                // "@" is the built-in text format; it is applied only to the barcode cell of each
                // data row.
                c2Style.DataFormat = HSSFDataFormat.GetBuiltinFormat("@");

                // Data rows start at 1 because row 0 holds the header.
                int i = 1;
                foreach (ProductListItem item in listExcel)
                {
                    IRow row1 = sheet1.CreateRow(i);
                    ICell c1 = row1.CreateCell(0);
                    c1.SetCellValue(item.Barcode);
                    c1.CellStyle = c2Style;
                    row1.CreateCell(1).SetCellValue(item.BarcodeName);
                    row1.CreateCell(2).SetCellValue(item.OrderQty);
                    row1.CreateCell(3).SetCellValue(item.InstructQty);
                    row1.CreateCell(4).SetCellValue(item.Location);
                    row1.CreateCell(5).SetCellValue(item.ExpiryDate);
                    row1.CreateCell(6).SetCellValue(item.Comment);
                    row1.CreateCell(7).SetCellValue(item.ScanDate);
                    row1.CreateCell(8).SetCellValue(item.ModifyDate);
                    // AddInfo holds a JSON object that maps a column ID to its value. Rows with an
                    // empty or null AddInfo get no extra cells at all.
                    if (!string.IsNullOrEmpty(item.AddInfo))
                    {

                        // Malformed JSON throws here, which ends the whole export in the catch
                        // below, with no file written.
                        Dictionary<int, string> columnData = JsonConvert.DeserializeObject<Dictionary<int, string>>(item.AddInfo);
                        // j is reset for each row so that the values restart under the first extra
                        // header.
                        j = 9;
                        foreach (BarcodeAddColumnDto column in columnList)
                        {
                            // A missing ID creates no cell, but j still advances, which keeps
                            // later values under their own headers. For example, with column IDs 4
                            // then 7 and AddInfo {"7":"red"}, column 9 stays blank and column 10
                            // gets "red".
                            if (columnData != null && columnData.ContainsKey(column.ID))
                            {
                                // An ID that is present with a null value still gets a cell,
                                // written as an empty string.
                                if (columnData[column.ID] == null)
                                {
                                    row1.CreateCell(j).SetCellValue("");
                                }
                                else
                                {
                                    row1.CreateCell(j).SetCellValue(columnData[column.ID]);
                                }

                            }

                            j++;
                        }
                    }


                    i++;
                }

                // The file is created only after every row has been built, so a failure earlier in
                // the try creates no file in this call.
                using (var fs = File.Create(path))
                {
                    workbook.Write(fs);
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown to the user as an alert with the exception message; the
                // caller gets an empty path.
                await Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                path = string.Empty;
            }
            finally
            {
                // Close runs on success and on failure alike.
                workbook.Close();
            }

            return path;
        }

        /// <summary>
        /// Exports scan rows from any number of titles. A Title column comes first, so every other
        /// column sits one place to the right of the per-title export. An empty list returns an
        /// empty string without creating a workbook.
        /// </summary>
        public async Task<string> ToExcel(List<BarcodeScanListModel> listExcel)
        {
            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
                return string.Empty;
            }

            string path = string.Empty;

            if (listExcel.Count > 0)
            {
                var date = DateTime.Now.ToShortDateString();
                date = date.Replace("/", "_");
                path = Path.Combine(FileSystem.CacheDirectory, "ScanList_" + date + ".xlsx");

                IWorkbook workbook = new NPOI.XSSF.UserModel.XSSFWorkbook();
                try
                {
                    ISheet sheet1 = workbook.CreateSheet("Scan List");
                    sheet1.SetColumnWidth(0, 5000);
                    sheet1.SetColumnWidth(1, 5000);
                    sheet1.SetColumnWidth(2, 5000);
                    sheet1.SetColumnWidth(3, 3000);
                    sheet1.SetColumnWidth(4, 3000);
                    sheet1.SetColumnWidth(5, 5000);
                    sheet1.SetColumnWidth(6, 5000);
                    sheet1.SetColumnWidth(7, 5000);
                    sheet1.SetColumnWidth(8, 5000);
                    sheet1.SetColumnWidth(9, 5000);

                    ICellStyle rowstyle = workbook.CreateCellStyle();
                    rowstyle.Alignment = HorizontalAlignment.Center;

                    ICellStyle c1Style = workbook.CreateCellStyle();
                    c1Style.ShrinkToFit = true;


                    IRow headerRow = sheet1.CreateRow(0);
                    headerRow.CreateCell(0).SetCellValue("Title");
                    headerRow.CreateCell(1).SetCellValue("Barcode");
                    headerRow.CreateCell(2).SetCellValue("Barcode Name");
                    headerRow.CreateCell(3).SetCellValue("Order Qty");
                    headerRow.CreateCell(4).SetCellValue("Instruct Qty");
                    headerRow.CreateCell(5).SetCellValue("Location");
                    headerRow.CreateCell(6).SetCellValue("ExpiryDate");
                    headerRow.CreateCell(7).SetCellValue("Comment");
                    headerRow.CreateCell(8).SetCellValue("Scan Date");
                    headerRow.CreateCell(9).SetCellValue("Modify Date");
                    // RowStyle centers the header row as a whole; the extra header cells below are
                    // also given the style one by one.
                    headerRow.RowStyle = rowstyle;
                    List<BarcodeAddColumnDto> columnList = await (await BarcodeDatabase.Instance).GetBarcodeColumnAsync();

                    // Extra columns start at 10 here because the Title column takes index 0.
                    int j = 10;
                    foreach (BarcodeAddColumnDto item in columnList)
                    {
                        sheet1.SetColumnWidth(j, 5000);
                        ICell cell = headerRow.CreateCell(j);
                        cell.SetCellValue(item.ColumnName);
                        cell.CellStyle = rowstyle;
                        j++;
                    }

                    ICellStyle c2Style = workbook.CreateCellStyle();
                    c2Style.DataFormat = HSSFDataFormat.GetBuiltinFormat("@");


                    int i = 1;
                    foreach (BarcodeScanListModel item in listExcel)
                    {

                        IRow row1 = sheet1.CreateRow(i);
                        row1.CreateCell(0).SetCellValue(item.Title);

                        ICell c1 = row1.CreateCell(1);
                        c1.SetCellValue(item.Barcode);
                        // The text format goes only on the barcode cell, now at index 1.
                        c1.CellStyle = c2Style;
                        row1.CreateCell(2).SetCellValue(item.BarcodeName);
                        row1.CreateCell(3).SetCellValue(item.OrderQty);
                        row1.CreateCell(4).SetCellValue(item.InstructQty);
                        row1.CreateCell(5).SetCellValue(item.Location);
                        row1.CreateCell(6).SetCellValue(item.ExpiryDate);
                        row1.CreateCell(7).SetCellValue(item.Comment);
                        row1.CreateCell(8).SetCellValue(item.ScanDate);
                        row1.CreateCell(9).SetCellValue(item.ModifyDate);

                        if (!string.IsNullOrEmpty(item.AddInfo))
                        {

                            // Malformed JSON throws and ends the export in the catch; a JSON null
                            // gives a null dictionary, which the check below skips.
                            Dictionary<int, string> columnData = JsonConvert.DeserializeObject<Dictionary<int, string>>(item.AddInfo);
                            j = 10;
                            foreach (BarcodeAddColumnDto column in columnList)
                            {
                                // As in the per-title export, a missing ID leaves its cell blank
                                // while j still advances, keeping the columns aligned.
                                if (columnData != null && columnData.ContainsKey(column.ID))
                                {
                                    if (columnData[column.ID] == null)
                                    {
                                        row1.CreateCell(j).SetCellValue("");
                                    }
                                    else
                                    {
                                        row1.CreateCell(j).SetCellValue(columnData[column.ID]);
                                    }
                                }

                                j++;
                            }
                        }

                        i++;
                    }


                    // The workbook is written only after all rows have been built.
                    using (var fs = File.Create(path))
                    {
                        workbook.Write(fs);
                    }
                }
                catch (Exception ex)
                {
                    // Errors surface as an alert; the caller receives an empty path.
                    await Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                    path = string.Empty;
                }
                finally
                {
                    workbook.Close();
                }
            }

            return path;
        }

        /// <summary>
        /// Exports the product master: seven fixed columns, then the user-defined columns starting
        /// at index 7. An empty list returns an empty string and builds no workbook.
        /// </summary>
        public async Task<string> ToExcel(IList<BarcodeModel> listExcel)
        {
            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
                return string.Empty;
            }

            string path = string.Empty;
            if (listExcel.Count > 0)
            {
                var date = DateTime.Now.ToShortDateString();
                date = date.Replace("/", "_");
                path = Path.Combine(FileSystem.CacheDirectory, "Barcode_" + date + ".xlsx");

                IWorkbook workbook = new NPOI.XSSF.UserModel.XSSFWorkbook();
                try
                {
                    ISheet sheet1 = workbook.CreateSheet("Barcode Master");
                    sheet1.SetColumnWidth(0, 5000);
                    // BarcodeName and Comment get 8000 units, about 31 characters, for longer
                    // text.
                    sheet1.SetColumnWidth(1, 8000);
                    sheet1.SetColumnWidth(2, 5000);
                    sheet1.SetColumnWidth(3, 5000);
                    sheet1.SetColumnWidth(4, 8000);
                    sheet1.SetColumnWidth(5, 5000);
                    sheet1.SetColumnWidth(6, 5000);

                    ICellStyle rowstyle = workbook.CreateCellStyle();
                    rowstyle.Alignment = HorizontalAlignment.Center;

                    ICellStyle c1Style = workbook.CreateCellStyle();
                    // ShrinkToFit scales text down to the column width instead of spilling into
                    // the next cell; only the seven fixed data cells get it, never the extra ones.
                    c1Style.ShrinkToFit = true;


                    IRow headerRow = sheet1.CreateRow(0);
                    ICell h1 = headerRow.CreateCell(0);
                    h1.SetCellValue("Barcode");
                    h1.CellStyle = rowstyle;
                    ICell h2 = headerRow.CreateCell(1);
                    h2.SetCellValue("BarcodeName");
                    h2.CellStyle = rowstyle;
                    ICell h3 = headerRow.CreateCell(2);
                    h3.SetCellValue("Category");
                    h3.CellStyle = rowstyle;
                    ICell h4 = headerRow.CreateCell(3);
                    h4.SetCellValue("Location");
                    h4.CellStyle = rowstyle;
                    ICell h5 = headerRow.CreateCell(4);
                    h5.SetCellValue("Comment");
                    h5.CellStyle = rowstyle;
                    ICell h6 = headerRow.CreateCell(5);
                    h6.SetCellValue("Alter Barcode");
                    h6.CellStyle = rowstyle;
                    ICell h7 = headerRow.CreateCell(6);
                    h7.SetCellValue("Alter Qty");
                    h7.CellStyle = rowstyle;

                    List<BarcodeAddColumnDto> columnList = await (await BarcodeDatabase.Instance).GetBarcodeColumnAsync();

                    // Seven fixed columns, 0 to 6, come before the extra ones.
                    int j = 7;
                    foreach (BarcodeAddColumnDto item in columnList)
                    {
                        sheet1.SetColumnWidth(j, 5000);
                        ICell h = headerRow.CreateCell(j);
                        h.SetCellValue(item.ColumnName);
                        h.CellStyle = rowstyle;
                        j++;
                    }

                    int i = 1;
                    foreach (BarcodeModel item in listExcel)
                    {
                        IRow row1 = sheet1.CreateRow(i);
                        ICell c1 = row1.CreateCell(0);
                        c1.SetCellValue(item.Barcode);
                        c1.CellStyle = c1Style;
                        ICell c2 = row1.CreateCell(1);
                        c2.SetCellValue(item.BarcodeName);
                        c2.CellStyle = c1Style;
                        ICell c3 = row1.CreateCell(2);
                        c3.SetCellValue(item.Category);
                        c3.CellStyle = c1Style;
                        ICell c4 = row1.CreateCell(3);
                        c4.SetCellValue(item.Location);
                        c4.CellStyle = c1Style;
                        ICell c5 = row1.CreateCell(4);
                        c5.SetCellValue(item.Comment);
                        c5.CellStyle = c1Style;
                        ICell c6 = row1.CreateCell(5);
                        c6.SetCellValue(item.AlterBarcode);
                        c6.CellStyle = c1Style;
                        ICell c7 = row1.CreateCell(6);
                        c7.SetCellValue(item.AlterQty);
                        c7.CellStyle = c1Style;

                        Console.WriteLine(item.AddInfo);
                        if (!string.IsNullOrEmpty(item.AddInfo))
                        {

                            Dictionary<int, string> columnData = JsonConvert.DeserializeObject<Dictionary<int, string>>(item.AddInfo);
                            // j restarts at 7 so that each row's extra values begin under the
                            // first extra header.
                            j = 7;
                            foreach (BarcodeAddColumnDto column in columnList)
                            {
                                // A missing ID skips its cell but still advances j, so later
                                // values keep their columns.
                                if (columnData != null && columnData.ContainsKey(column.ID))
                                {
                                    if (columnData[column.ID] == null)
                                    {
                                        row1.CreateCell(j).SetCellValue("");
                                    }
                                    else
                                    {
                                        row1.CreateCell(j).SetCellValue(columnData[column.ID]);
                                    }
                                }

                                j++;
                            }
                        }

                        i++;
                    }



                    // The file is written only once every row has been built.
                    using (var fs = File.Create(path))
                    {
                        workbook.Write(fs);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are reported through this alert and an empty path.
                    await Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                    path = string.Empty;
                }
                finally
                {
                    workbook.Close();
                }
            }

            // This is empty when the list was empty or the write failed; otherwise it is the built
            // path.
            return path;


        }
    }
}
