/*
 * Pairs a code with a name, both plain strings.
 */
using Xamarin.CommunityToolkit.Extensions;

namespace BarcodeScanner.Models;

public class TypeModel
{
    public string Code { get; set; }

    public string Name { get; set; }
}
