/*
 * The two row templates of the list, as loaders the page's InitializeComponent hands to
 * DataTemplate: DefaultTemplate is LoadLineItemTemplate's row, OneTemplate is az's.
 */
using Xamarin.Forms;

namespace BarcodeScanner.Views
{
    public partial class BarcodeLineItemHIDPage : ContentPage
    {
        private sealed partial class az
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
                return new az { root = root }.LoadDataTemplate();
            }
        }
    }
}
