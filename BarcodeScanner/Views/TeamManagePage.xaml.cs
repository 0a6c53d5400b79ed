/*
 * Popup code-behind whose XAML layout is compiled at build time.
 */
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TeamManagePage : Popup
    {
        public TeamManagePage()
        {
            // Builds the XAML-defined controls and assigns named element fields.
            InitializeComponent();
        }
    }
}
