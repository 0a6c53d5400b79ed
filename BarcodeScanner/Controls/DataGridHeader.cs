/*
 * A column header label. A tap runs the view model's SortedCommand with the header, which sorts
 * the list by FieldName and flips SortFlag.
 */
using Xamarin.Forms;

namespace BarcodeScanner.Controls
{
    public class DataGridHeader : Label
    {
        public string FieldName { get; set; }

        public bool SortingEnabled { get; set; }

        public SortingOrder SortFlag { get; set; }

        public DataGridHeader()
        {
            var tap = new TapGestureRecognizer { CommandParameter = this };
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "SortedCommand");
            GestureRecognizers.Add(tap);
        }
    }
}
