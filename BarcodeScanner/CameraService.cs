using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace BarcodeScanner;

/// <summary>Kamera-Zugriff: sucht Kameras, öffnet eine und liefert ihre Bilder; lädt auch Bilddateien.</summary>
public sealed class CameraService : IDisposable
{
    // Close kann laufen, während Read noch liest (StopCameraBlocking wartet nur 2 s).
    private readonly object _sperre = new();
    private CameraDevice? _device;

    /// <summary>Die nutzbaren Kameraindizes unter den ersten <paramref name="anzahl"/>.</summary>
    public static List<int> FindCameras(int anzahl) =>
        Enumerable.Range(0, anzahl).Where(CameraDevice.IsPresent).ToList();

    public bool Open(int index)
    {
        lock (_sperre)
        {
            _device?.Dispose();
            _device = CameraDevice.Open(index);
            return _device != null;
        }
    }

    /// <summary>Das nächste Bild, jedes ein neues Objekt; null, solange keines da ist.</summary>
    public CapturedFrame? Read()
    {
        lock (_sperre)
        {
            if (_device == null)
                return null;
            using Bitmap bild = _device.Grab();
            return ToFrame(bild);
        }
    }

    public void Close()
    {
        lock (_sperre)
        {
            _device?.Dispose();
            _device = null;
        }
    }

    public void Dispose() => Close();

    /// <summary>Lädt eine Bilddatei; null, wenn sie kein lesbares Bild ist.</summary>
    public static CapturedFrame? LoadImage(string path)
    {
        Bitmap bild;
        try
        {
            bild = new Bitmap(path);
        }
        catch (ArgumentException)
        {
            return null;
        }
        catch (OutOfMemoryException)
        {
            return null;
        }

        using (bild)
            return ToFrame(bild);
    }

    // Kopiert in 24 bpp (indizierte Bilder lassen sich nicht bemalen) und berechnet die Helligkeit.
    private static CapturedFrame ToFrame(Bitmap quelle)
    {
        int breite = quelle.Width, hoehe = quelle.Height;
        var bild = new Bitmap(breite, hoehe, PixelFormat.Format24bppRgb);
        using (var g = Graphics.FromImage(bild))
            g.DrawImage(quelle, 0, 0, breite, hoehe);

        BitmapData daten = bild.LockBits(new Rectangle(0, 0, breite, hoehe), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
        var zeile = new byte[daten.Stride];
        var gray = new byte[breite * hoehe];
        for (int y = 0; y < hoehe; y++)
        {
            Marshal.Copy(daten.Scan0 + y * daten.Stride, zeile, 0, zeile.Length);
            for (int x = 0; x < breite; x++)
                gray[y * breite + x] = (byte)((29 * zeile[3 * x] + 150 * zeile[3 * x + 1] + 77 * zeile[3 * x + 2]) >> 8);
        }
        bild.UnlockBits(daten);
        return new CapturedFrame(bild, gray);
    }
}
