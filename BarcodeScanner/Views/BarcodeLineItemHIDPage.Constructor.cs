using BarcodeScanner.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BarcodeScanner.Views
{
    /// <summary>
    /// This is the page that displays the list of line items for each HID that was scanned.  It is used when the 
    /// Line Item Display option is set to ByHID.
    /// Note that the settings are initially displayed on the first page load (when the user first selects them), but 
    /// if they opt to start over the settings are not displayed again.  They can be forced to be redisplayed by clearing
    /// all app data via Settings --> Apps --> Barcode Scanner and Print (or whatever the app name is on your device) 
    /// --> Storage --> Clear Storage.
    /// As in BarcodeLineItemPage, the keyboard handling is a bit of a hack - the layout of the items on the page flips
    /// somewhat when the keyboard is active and we don't want that.
    /// </summary>
    public partial class BarcodeLineItemHIDPage : ContentPage
    {
        public BarcodeLineItemHIDPage()
        {
            InitializeComponent();
            //Required on Android to get the focus out of the collection
            LineItemListView.Focused += (_, __) =>
            {
                collection.Focus();
            };

            if (Device.RuntimePlatform == Device.iOS)
            {
                txtNewProductAndroid.IsVisible = false;
            }
            else
            {
                txtNewProductIOS.IsVisible = false;
            }
        }
    }
}
