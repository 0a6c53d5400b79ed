using ZXing;
using ZXing.Common;

namespace BarcodeScanner;

/// <summary>Erkennt Barcodes in Graustufenbildern (ZXing.Net).</summary>
public sealed class BarcodeDecoder
{
    // ZXing-Leser haben Zustand: Kamera-Schleife und geöffnetes Bild dürfen nicht gleichzeitig hinein.
    private readonly object _sperre = new();
    private readonly BarcodeReaderGeneric _reader = new()
    {
        AutoRotate = true,
        Options = new DecodingOptions { TryHarder = true },
    };

    /// <summary>Liefert alle Codes im Bild, nie null.</summary>
    public Result[] Decode(byte[] gray, int width, int height)
    {
        var quelle = new RGBLuminanceSource(gray, width, height, RGBLuminanceSource.BitmapFormat.Gray8);
        lock (_sperre)
            return _reader.DecodeMultiple(quelle) ?? Array.Empty<Result>();
    }

    /// <summary>Anzeigename des Formats; "QR-Code" übersetzt Sprache.Format.</summary>
    public static string FormatName(BarcodeFormat format) => format switch
    {
        BarcodeFormat.QR_CODE => "QR-Code",
        BarcodeFormat.EAN_13 => "EAN-13",
        BarcodeFormat.EAN_8 => "EAN-8",
        BarcodeFormat.UPC_A => "UPC-A",
        BarcodeFormat.UPC_E => "UPC-E",
        BarcodeFormat.CODE_128 => "Code 128",
        BarcodeFormat.CODE_39 => "Code 39",
        BarcodeFormat.CODE_93 => "Code 93",
        BarcodeFormat.DATA_MATRIX => "Data Matrix",
        BarcodeFormat.PDF_417 => "PDF417",
        _ => format.ToString(),
    };

    /// <summary>Der Link im Text, nur absolute http- und https-Adressen (der Link geht an die Shell).</summary>
    public static Uri? TryGetLink(string text) =>
        Uri.TryCreate(text.Trim(), UriKind.Absolute, out Uri? uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            ? uri
            : null;
}
