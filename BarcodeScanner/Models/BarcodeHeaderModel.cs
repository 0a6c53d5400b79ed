/*
 * One named scan list as an SQLite row, keyed by BaseModel's auto-incremented ID and also carrying
 * the server's ServerHeaderID. DisplayName and Inspect are built on demand and marked ignored, so
 * they are never stored as columns.
 */
using System;
using Xamarin.CommunityToolkit.Extensions;

namespace BarcodeScanner.Models;
public class BarcodeHeaderModel : BaseModel
{
    public string Title { get; set; }

    public string HeaderDate { get; set; }

    [SQLite.Ignore]
    public string DisplayName
    {
        // No separator is added: ItemCount 3 with Title "Shelf A" gives "(3)Shelf A".
        get { return "(" + ItemCount.ToString() + ")" + Title; }
    }

    public int ItemCount { get; set; }

    public DateTime CreateDate { get; set; }

    public string GroupName { get; set; }

    public string IsInspection { get; set; }

    public int ScanCount { get; set; }

    [SQLite.Ignore]
    public string Inspect
    {
        get
        {
            string label = string.Empty;
            // Only the exact string "Y" yields the localized label. Any other value, including
            // null, yields an empty string.
            if (this.IsInspection == "Y")
            {
                label = new TranslateExtension { Text = Resources.AppResources.InspectionMode }.Text;
            }
            return label;
        }
    }

    public int ServerHeaderID { get; set; }

    public string Team { get; set; } = "";
    public string User { get; set; } = "";
    public string IsUse { get; set; } = "Y";
}
