/*
 * The two row templates of the list, as loaders the page's InitializeComponent hands to
 * DataTemplate: DefaultTemplate is LoadLineItemTemplate's row, OneTemplate is OneTemplateRow's.
 */
using Xamarin.Forms;

namespace BarcodeScanner.Views
{
    public partial class BarcodeLineItemHIDPage : ContentPage
    {
        private sealed partial class OneTemplateRow
        {
            internal BarcodeLineItemHIDPage root;
        }

        private sealed class DefaultTemplateLoader
        {
            internal BarcodeLineItemHIDPage root;

            internal object LoadDataTemplate()
            {
                return root.LoadLineItemTemplate();
            }
        }

        private sealed class OneTemplateLoader
        {
            internal BarcodeLineItemHIDPage root;

            internal object LoadDataTemplate()
            {
                return new OneTemplateRow { root = root }.LoadDataTemplate();
            }
        }
    }
}
