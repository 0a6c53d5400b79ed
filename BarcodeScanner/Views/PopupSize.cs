/*
 * The popup sizes the pages use.
 */
using Xamarin.Forms;

namespace BarcodeScanner.Views
{
    public static class PopupSize
    {
        /// <summary>
        /// Each property builds a new Size on every read, width first, in Xamarin.Forms
        /// device-independent units.
        /// </summary>
        public static Size Small => new Size(300, 300);
        public static Size Small3 => new Size(300, 250);
        public static Size Small4 => new Size(340, 560);
        public static Size Large => new Size(340, 600);
        public static Size Custom => new Size(340, 480);
    }
}
