/*
 * Carries a Status string with an IsCameraViewHide flag and no logic.
 */
namespace BarcodeScanner.Models;
public class ScannerStatusModel
{
    public string Status { get; set; }

    public bool IsCameraViewHide { get; set; }
}
