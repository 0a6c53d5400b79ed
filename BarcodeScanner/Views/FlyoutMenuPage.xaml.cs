/*
 * Builds the flyout menu page, records this launch with Xamarin.Essentials version tracking, and
 * shows the current app version in its label.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using BarcodeScanner.Views;
using BarcodeScanner.Models;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlyoutMenuPage : ContentPage
    {
        public FlyoutMenuPage()
        {
            InitializeComponent();
            VersionTracking.Track();
            // For example, version 1.2 displays as "Ver 1.2".
            AppVersion.Text = string.Format("Ver {0}", VersionTracking.CurrentVersion);
        }
    }

}
