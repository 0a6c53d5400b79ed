/*
 * Popup for typing a barcode by hand: OK dismisses with true and passes the entry's text to the
 * callback, while Cancel dismisses with false and passes an empty string.
 */
using System;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeLineItemManualInputView : Popup
    {
        /// <summary>
        /// Cancel sends an empty string, so OK with a blank entry can look the same to the
        /// receiver.
        /// </summary>
        public Action<string> NewBarcodeInsertEvent;

        public BarcodeLineItemManualInputView()
        {
            InitializeComponent();
        }

        void Cancel_Clicked(object sender, System.EventArgs e)
        {
            Dismiss(false);
            NewBarcodeInsertEvent?.Invoke(string.Empty);
        }

        void Okay_Clicked(object sender, System.EventArgs e)
        {
            Dismiss(true);
            NewBarcodeInsertEvent?.Invoke(newBarcode.Text);
        }
    }
}
