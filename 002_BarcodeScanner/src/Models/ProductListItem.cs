namespace BarcodeScanner.Models
{
    public class ProductListItem : ItemInfo
    {
        public int InputLineNum { get; set; } = 0;

        private double incrementStep = 1;
        public double IncrementStep { get => incrementStep; set => incrementStep = value; }
    }
}
