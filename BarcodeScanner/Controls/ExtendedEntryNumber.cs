/*
 * A subclass of Entry that adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace BarcodeScanner.Controls
{
    public class ExtendedEntryNumber : Entry
    {
        public ExtendedEntryNumber()
        {

        }
    }
}
