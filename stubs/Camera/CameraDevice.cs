// Stand-in for a camera device (none is here): camera N is the folder $BARCODE_CAMERAS/N, whose image files it shows in turn, about 15 frames a second.
using System.Drawing;

namespace BarcodeScanner;

public sealed class CameraDevice : IDisposable
{
    private static readonly string[] Endungen = { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".tif", ".tiff" };
    private readonly string[] _bilder;
    private int _naechstes;
    private DateTime _letztes;

    private CameraDevice(string[] bilder) => _bilder = bilder;

    private static string? Ordner(int index)
    {
        string? wurzel = Environment.GetEnvironmentVariable("BARCODE_CAMERAS");
        return string.IsNullOrEmpty(wurzel) ? null : Path.Combine(wurzel, index.ToString());
    }

    public static bool IsPresent(int index) => Ordner(index) is string ordner && Directory.Exists(ordner);

    /// <summary>Öffnet die Kamera; null, wenn es sie nicht gibt oder sie kein Bild hat.</summary>
    public static CameraDevice? Open(int index)
    {
        if (!IsPresent(index))
            return null;
        string[] bilder = Directory.GetFiles(Ordner(index)!)
            .Where(f => Endungen.Contains(Path.GetExtension(f).ToLowerInvariant()))
            .OrderBy(f => f, StringComparer.Ordinal)
            .ToArray();
        return bilder.Length == 0 ? null : new CameraDevice(bilder);
    }

    /// <summary>Das nächste Bild; wartet wie eine Kamera auf den Bildtakt.</summary>
    public Bitmap Grab()
    {
        TimeSpan warten = _letztes.AddMilliseconds(66) - DateTime.UtcNow;
        if (warten > TimeSpan.Zero)
            Thread.Sleep(warten);
        _letztes = DateTime.UtcNow;
        string datei = _bilder[_naechstes];
        _naechstes = (_naechstes + 1) % _bilder.Length;
        return new Bitmap(datei);
    }

    public void Dispose()
    {
    }
}
