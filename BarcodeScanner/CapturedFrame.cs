using System.Drawing;

namespace BarcodeScanner;

/// <summary>Ein Kamerabild: Graustufen für die Erkennung und dasselbe Bild als Bitmap für die Anzeige.</summary>
public sealed class CapturedFrame
{
    public CapturedFrame(Bitmap image, byte[] gray)
    {
        Image = image;
        Gray = gray;
        Width = image.Width;
        Height = image.Height;
    }

    /// <summary>8-Bit-Helligkeit, Width*Height Bytes, zeilenweise ohne Auffüllung.</summary>
    public byte[] Gray { get; }

    public int Width { get; }

    public int Height { get; }

    /// <summary>Dasselbe Pixelraster wie Gray, nicht indiziert, damit Markierungen gezeichnet werden können.</summary>
    public Bitmap Image { get; }
}
