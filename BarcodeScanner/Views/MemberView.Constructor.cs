/*
 * Constructs the member page, loading its layout from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BarcodeScanner.Services;
using BarcodeScanner.Models;
namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MemberView : ContentPage
    {
        public MemberView()
        {
            // Must run before any code touches controls declared in the XAML.
            InitializeComponent();
        }
    }
}
