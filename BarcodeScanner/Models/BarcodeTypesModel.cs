/*
 * Pairs one BarcodeFormat with two independent flags, IsSupport and IsSetting.
 */
using BarcodeScanner.Helpers;
using Xamarin.CommunityToolkit.Extensions;

namespace BarcodeScanner.Models;
public class BarcodeTypesModel
{
    public BarcodeFormat BarcodeType { get; set; }

    public bool IsSupport { get; set; }

    public bool IsSetting { get; set; }
}
