/*
 * The sort direction of a DataGridHeader column.
 */
namespace BarcodeScanner.Controls
{
    public enum SortingOrder
    {
        None,
        Ascendant,
        Descendant
    }
}
