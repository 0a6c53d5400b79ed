/*
 * Holds two plain strings, Device and DeviceName, and has no behaviour.
 */
using Xamarin.CommunityToolkit.Extensions;

namespace BarcodeScanner.Models;
public class ScannerDeviceModel
{
    public string Device { get; set; }

    public string DeviceName { get; set; }
}
