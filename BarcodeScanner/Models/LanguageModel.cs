/*
 * Pairs a display name with a short name, both plain settable strings.
 */
namespace BarcodeScanner.Models;
public class LanguageModel
{
    public string DisplayName { get; set; }
    public string ShortName { get; set; }
}
