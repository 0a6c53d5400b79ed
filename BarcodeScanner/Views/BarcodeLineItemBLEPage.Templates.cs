/*
 * The two row templates of the list, as loaders the page's InitializeComponent hands to
 * DataTemplate. DefaultTemplate is the row of CreateLineItemView; OneTemplate is the same row
 * with the name over two columns and the quantity buttons over both rows.
 */
using Xamarin.Forms;

namespace BarcodeScanner.Views
{
    public partial class BarcodeLineItemBLEPage : ContentPage
    {
        private sealed class DefaultTemplateLoader
        {
            internal BarcodeLineItemBLEPage root;
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                return root.CreateLineItemView();
            }
        }

        private sealed class OneTemplateLoader
        {
            internal BarcodeLineItemBLEPage root;
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var row = (Grid)root.CreateLineItemView();
                // children: select, barcode, name, info, minus, quantity, plus, separator
                Grid.SetColumnSpan(row.Children[2], 2);
                for (var i = 4; i <= 6; i++)
                {
                    Grid.SetRowSpan(row.Children[i], 2);
                }
                return row;
            }
        }
    }
}
