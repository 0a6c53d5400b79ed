/*
 * Code-behind for a Xamarin.Forms page whose layout comes from XAML compiled at build time.
 */
using BarcodeScanner.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeAddColumnsView : ContentPage
    {
        public BarcodeAddColumnsView()
        {
            // Loads the XAML layout, so named elements stay null until this call.
            InitializeComponent();
        }
    }
}
