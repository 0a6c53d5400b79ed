/*
 * Code-behind for a Xamarin Community Toolkit popup whose XAML layout is compiled at build time.
 */
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using BarcodeScanner.ViewModels;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BluetoothScannerSearchPage : Popup
    {
        public BluetoothScannerSearchPage()
        {
            // Builds the XAML-defined controls, which do not exist until this call returns.
            InitializeComponent();
        }
    }
}
