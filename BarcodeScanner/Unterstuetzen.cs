namespace BarcodeScanner;

/// <summary>
/// Diese Klasse verwaltet den QR-Code für Unterstützer.
/// Der QR-Code leitet auf eine Seite weiter, auf der man einen finanziellen Beitrag leisten kann.
/// Ist kein Link vorhanden, wird der Bereich ausgeblendet.
/// </summary>
public static class Unterstuetzen
{
    /// <summary>
    /// Volle Web-URL, die der Barcode enthält.
    /// </summary>
    public const string Link = "https://donate.example/support";

    /// <summary>
    /// Bestimmt, ob der Link-Bereich sichtbar sein soll.
    /// </summary>
    public static bool Anzeigen => !string.IsNullOrWhiteSpace(Link);
}
