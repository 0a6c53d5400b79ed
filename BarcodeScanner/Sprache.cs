using System.Globalization;

namespace BarcodeScanner;

/// <summary>
/// Sprache der Oberfläche: Deutsch oder Englisch.
/// Standard ist die als erstes eingestellte Sprache des Windows-Systems, die Auswahl in der Hauptleiste wird gemerkt.
/// </summary>
public static class Sprache
{
    public const string Automatisch = "auto";

    private static readonly string Datei = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BarcodeScanner", "sprache.txt");

    private static string? _einstellung;

    public static string Einstellung
    {
        get
        {
            if (_einstellung == null)
            {
                try
                {
                    _einstellung = File.Exists(Datei) ? File.ReadAllText(Datei).Trim() : Automatisch;
                }
                catch
                {
                    _einstellung = Automatisch;
                }

                if (_einstellung is not ("de" or "en"))
                    _einstellung = Automatisch;
            }
            return _einstellung;
        }
        set
        {
            _einstellung = value;
            try
            {
                if (value == Automatisch)
                {
                    if (File.Exists(Datei))
                        File.Delete(Datei);
                }
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Datei)!);
                    File.WriteAllText(Datei, value);
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>True, wenn die Oberfläche aktuell auf Deutsch laufen soll.</summary>
    public static bool Deutsch => Einstellung switch
    {
        "de" => true,
        "en" => false,
        _ => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de",
    };

    /// <summary>Liefert je nach eingestellter Sprache den deutschen oder englischen Text.</summary>
    public static string T(string de, string en) => Deutsch ? de : en;

    /// <summary>
    /// Übersetzt einen Barcode-Formatnamen für die Anzeige.
    /// </summary>
    public static string? Format(string? name) => Deutsch ? name : name switch
    {
        "QR-Code" => "QR code",
        _ => name,
    };
}
