/*
 * Values of the scanner settings that Settings stores as numbers: each is the index of its entry
 * in the settings page's picker, or the camera the preview opens.
 */
namespace BarcodeScanner.Helpers
{
    public enum ScanResolution
    {
        Default = 0
    }

    /// <summary>Where a newly scanned line goes in the list: First lists the newest line on top.</summary>
    public enum InsertPosition
    {
        First = 0
    }

    public enum CameraOption
    {
        Rear = 0
    }
}
