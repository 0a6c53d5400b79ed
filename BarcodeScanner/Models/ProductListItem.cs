/*
 * Part of a partial item class: the constructor wraps PlusButton and MinusButton in Xamarin.Forms
 * commands, and IncrementStep exposes a field that starts at 1.
 */
namespace BarcodeScanner.Models
{
    public partial class ProductListItem
    {
        public ProductListItem()
        {
            PlusButtonCommand = new Xamarin.Forms.Command(PlusButton);
            MinusButtonCommand = new Xamarin.Forms.Command(MinusButton);
        }

        private Xamarin.Forms.Color _diffColor;

        public int InputLineNum { get; set; } = 0;

        private double incrementStep = 1;
        public double IncrementStep { get => incrementStep; set => incrementStep = value; }
    }
}
