/*
 * The orders a scan list can be sorted in. None and NoSorting are the same value: the list as
 * loaded.
 */
namespace BarcodeScanner.Controls
{
    public enum SortingType
    {
        None,
        NoSorting = None,
        BarcodeAsc,
        BarcodeDesc,
        BarcodeNameAsc,
        BarcodeNameDesc,
        LocationAsc,
        LocationDesc,
        ExpiryDateAsc,
        ExpiryDateDesc,
        OrderQtyAsc,
        OrderQtyDesc,
        InstructQtyAsc,
        InstructQtyDesc,
        ScannedAsc,
        ScannedDesc,
        DiffQtyAsc,
        DiffQtyDesc
    }
}
