/*
 * Declares an empty class whose only constructor does nothing.
 */
using System.Runtime.CompilerServices;

namespace BarcodeScanner.AdMob
{
    public class AdBanner
    {
        public AdBanner()
        {
        }
    }
}
