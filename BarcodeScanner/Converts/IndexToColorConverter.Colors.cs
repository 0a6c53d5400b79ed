/*
 * The two row colours of IndexToColorConverter.
 */
using Xamarin.Forms;

namespace BarcodeScanner.Converts
{
    public partial class IndexToColorConverter
    {
        public Color EvenColor { get; set; } = Color.White;

        public Color OddColor { get; set; } = Color.WhiteSmoke;
    }
}
