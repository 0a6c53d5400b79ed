/*
 * Chooses the side menu header's background and image from the Team setting when the header is
 * built. Because the choice is made once in the constructor, a later change to the team does not
 * show until a new header is created.
 */
using BarcodeScanner.Helpers;
using BarcodeScanner.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlyoutHeader : ContentView
    {
        public FlyoutHeader()
        {
            InitializeComponent();
            // The comparison is exact and case-sensitive. Any other team value, including null,
            // gets the black background and the default image.
            if (Settings.Team == "tordato")
            {
                grid.BackgroundColor = Color.White;
                HeaderImage.Source = ImageResourceExtension.LoadImage("BarcodeScanner.Images.tordato.jpg");
            }
            else
            {
                grid.BackgroundColor = Color.Black;
                HeaderImage.Source = ImageResourceExtension.LoadImage("BarcodeScanner.Images.blackyellow1024.png");
            }

        }
    }
}
