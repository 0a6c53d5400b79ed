/*
 * Code-behind for a page that shows the line items of one BarcodeHeaderModel. The constructor
 * hands the page's navigation, the header and the collection view to vm, calls vm.OnAppearing and
 * picks the list's scroll mode from settings. Each time the page appears, the platform-specific
 * new-product entry is focused with its text selected. Tap and focus handlers set the collection's
 * selected item to the row whose ID they carry, and quantity entries are filtered to numeric text.
 * On leaving, the page runs vm.TeamDataSync and then raises Closed with the header.
 */
using BarcodeScanner.Controls;
using BarcodeScanner.Helpers;
using BarcodeScanner.Interfaces;
using BarcodeScanner.Models;
using Plugin.SimpleAudioPlayer;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeLineItemHIDPage : ContentPage
    {
        private readonly ISoftwareKeyboardService _keyboardService;
        /// <summary>
        /// Set only by the Android new-product focus handler; until then it is null and the
        /// keyboard toggle on Android does nothing.
        /// </summary>
        ExtendedEntryBarcodeScan _currententry = null;

        /// <summary>
        /// Raised from OnDisappearing after the sync attempt, whether or not the sync threw.
        /// </summary>
        public Action<BarcodeHeaderModel> Closed;

        BarcodeHeaderModel _barcodeHeaderModel;

        /// <summary>
        /// vm.OnAppearing runs once here, not on each appearance of the page. A NewBarcodePosition
        /// other than 0 or 1 leaves the collection's default scroll mode.
        /// </summary>
        public BarcodeLineItemHIDPage(BarcodeHeaderModel item) : this()
        {
            vm.Navigation = Navigation;
            _keyboardService = DependencyService.Get<ISoftwareKeyboardService>();
            _barcodeHeaderModel = item;
            vm.SelectedHeader = item;
            vm._collectionView = collection;
            vm.OnAppearing();

            switch (Settings.NewBarcodePosition)
            {
                case 0:
                    collection.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepItemsInView; // line item will be visible and stay in place on the screen.
                    break;
                case 1:
                    collection.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepLastItemInView; //Always show the newly inserted line item.
                    break;
            }
        }

        protected override void OnAppearing()
        {

            base.OnAppearing();

            // On both platforms the whole text is selected before the entry is focused after a 100
            // ms delay. Only Android then hides the soft keyboard, so the entry holds focus with
            // no keyboard on screen.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    this.txtNewProductAndroid.CursorPosition = 0;
                    if (txtNewProductAndroid.Text != null)
                    {
                        this.txtNewProductAndroid.SelectionLength = txtNewProductAndroid.Text.Length;
                    }
                    await Task.Delay(100);
                    txtNewProductAndroid.Focus();
                    txtNewProductAndroid.HideKeyboard();
                }
                );
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    this.txtNewProductIOS.CursorPosition = 0;
                    if (txtNewProductIOS.Text != null)
                    {
                        this.txtNewProductIOS.SelectionLength = txtNewProductIOS.Text.Length;
                    }
                    await Task.Delay(100);
                    txtNewProductIOS.Focus();
                }
                );
            }
        }

        /// <summary>
        /// Any exception from the sync is shown as an alert instead of propagating out of this
        /// async void override, so Closed is still invoked afterwards.
        /// </summary>
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            try
            {
                await vm.TeamDataSync();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Warning", ex.Message, "OK");
            }
            Closed?.Invoke(_barcodeHeaderModel);
        }


        private void TxtNewProduct_Focused(object sender, FocusEventArgs e)
        {

        }

        private void TxtNewProduct_Unfocused(object sender, FocusEventArgs e)
        {


        }


        /// <summary>
        /// The tap parameter is cast to int and matched against item IDs; no match sets the
        /// selection to null.
        /// </summary>
        private void BarcodeItem_Tapped(object sender, EventArgs e)
        {
            var selectedItem = vm.SearchResult.FirstOrDefault(i => i.ID == (int)((TappedEventArgs)e).Parameter);
            collection.SelectedItem = selectedItem;
        }

        private void OrderQtyEntry_Focused(object sender, FocusEventArgs e)
        {
            var selectedItem = vm.SearchResult.Where(i => i.ID == (int)((ExtendedEntryNumber)sender).ReturnCommandParameter).FirstOrDefault();

            collection.SelectedItem = selectedItem;
        }

        private void NumberButton_Clicked(object sender, EventArgs e)
        {
            var selectedItem = vm.SearchResult.Where(i => i.ID == (int)((Button)sender).CommandParameter).FirstOrDefault();

            collection.SelectedItem = selectedItem;
        }

        private void NumberButton_Tapped(object sender, EventArgs e)
        {
            var selectedItem = vm.SearchResult.Where(i => i.ID == (int)((TappedEventArgs)e).Parameter).FirstOrDefault();

            collection.SelectedItem = selectedItem;
        }

        /// <summary>
        /// Filters only while the entry is focused. In decimal mode, text that fails to parse loses
        /// its last character ("12a" becomes "12"). Parsable text without the culture's decimal
        /// separator is rewritten from the parsed value ("007" becomes "7"). Valid text that
        /// contains the separator is kept as typed, so "1.50" stays "1.50" where the separator is
        /// ".". Integer mode applies the same trim-or-normalize step to every non-blank value.
        /// </summary>
        public void OrderQtyEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if ((sender as Entry).IsFocused)
            {
                if (Settings.DecimalPoint)
                {
                    if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                    {
                        bool isValid = double.TryParse(e.NewTextValue, out double outValue);
                        if (!isValid || !e.NewTextValue.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                            ((Entry)sender).Text = isValid ? outValue.ToString() : e.NewTextValue.Remove(e.NewTextValue.Length - 1);
                    }
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                    {
                        bool isValid = int.TryParse(e.NewTextValue, out int outValue);
                        ((Entry)sender).Text = isValid ? outValue.ToString() : e.NewTextValue.Remove(e.NewTextValue.Length - 1);

                    }
                }
            }

        }

        /// <summary>
        /// An emptied quantity is reset to "0" before the row is deselected.
        /// </summary>
        private void OrderQtyEntry_UnFocused(object sender, FocusEventArgs e)
        {
            if (String.IsNullOrEmpty(((ExtendedEntryNumber)sender).Text))
            {
                ((ExtendedEntryNumber)sender).Text = "0";
            }
            collection.SelectedItem = null;

        }

        private void BarcodeScanButton_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// On Android this toggles the soft keyboard for the last focused scan entry, based on the
        /// keyboard service's visibility flag. Other platforms flip vm.IsEnableKeyboard.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                if (_currententry != null)
                {
                    if (_keyboardService.IsKeyboardVisible)
                    {
                        _currententry.HideKeyboard();
                    }
                    else
                    {
                        _currententry.ShowKeyboard();
                    }
                }
            }
            else
            {
                if (vm.IsEnableKeyboard)
                    vm.IsEnableKeyboard = false;
                else
                    vm.IsEnableKeyboard = true;
            }
            
        }


        /// <summary>
        /// Reselects the full text on every focus so the next input replaces it.
        /// </summary>
        private void txtNewProductIOS_Focused(object sender, FocusEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                this.txtNewProductIOS.CursorPosition = 0;
                if (txtNewProductIOS.Text != null)
                {
                    this.txtNewProductIOS.SelectionLength = txtNewProductIOS.Text.Length;
                }
            }
            );
        }

        /// <summary>
        /// Remembers the focused entry for the keyboard toggle in TapGestureRecognizer_Tapped.
        /// </summary>
        private void txtNewProductAndroid_Focused(object sender, FocusEventArgs e)
        {
            _currententry = sender as ExtendedEntryBarcodeScan;
        }
    }
}
