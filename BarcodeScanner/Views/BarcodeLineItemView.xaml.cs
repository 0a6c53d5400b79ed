/*
 * Code-behind for a page that lists the line items of one barcode header and hosts a camera
 * scanner control. The constructor hands the view model its header, navigation, collection view
 * and scanner, and picks a scroll mode from settings. Taps, buttons and quantity entries look up
 * an item in SearchResult by the ID they carry and select it in the collection. Focusing a
 * quantity entry pauses camera scanning, and leaving it resumes scanning. When the page goes away
 * it syncs, then passes its header back through Closed.
 */
using System;
using System.Globalization;
using System.Linq;
using BarcodeScanner.Helpers;
using BarcodeScanner.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeLineItemView : ContentPage
    {
        /// <summary>
        /// Raised from OnDisappearing with the header this page was opened for, whether or not the
        /// sync succeeded.
        /// </summary>
        public Action<Models.BarcodeHeaderModel> Closed;

        private Models.BarcodeHeaderModel _barcodeHeaderModel;

        /// <summary>
        /// Set once the page starts disappearing, so a quantity entry losing focus during teardown
        /// does not restart the camera.
        /// </summary>
        private bool _isDisappearing;

        public BarcodeLineItemView(Models.BarcodeHeaderModel item)
        {
            InitializeComponent();
            (BindingContext as BarcodeLineItemViewModel).Navigation = Navigation;
            _barcodeHeaderModel = item;
            (BindingContext as BarcodeLineItemViewModel).SelectedHeader = item;
            (BindingContext as BarcodeLineItemViewModel)._collectionView = collection;
            (BindingContext as BarcodeLineItemViewModel)._cameraPreview = scannerControl;

            // Value 0 keeps the current items in view and 1 keeps the last item in view. Any other
            // value leaves the collection's default scroll mode.
            switch (Settings.NewBarcodePosition)
            {
                case 0:
                    collection.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepItemsInView;
                    break;
                case 1:
                    collection.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepLastItemInView;
                    break;
            }


            // Replaces the Shell back button so that it pops this page without animation.
            Shell.SetBackButtonBehavior(this, new BackButtonBehavior{Command = new Command(() =>
            {
                Navigation.PopAsync(false);
            })});
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            vm.OnAppearing();
            
            if (Settings.IsHUD)
            {
                ScanCount4EA.IsVisible = true;
            }
            else
            {
                ScanCount4EA.IsVisible = false;
            }
        }

        /// <summary>
        /// The sync error is shown as an alert rather than thrown. Closed still fires afterwards,
        /// so the caller is notified even when the sync fails.
        /// </summary>
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            try
            {
                _isDisappearing = true;
                await vm.TeamDataSync();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Warning", ex.Message, "OK");
            }
            Closed?.Invoke(_barcodeHeaderModel);

        }

        void TxtNewProduct_Focused(object sender, FocusEventArgs e)
        {
        }

        void TxtNewProduct_Unfocused(object sender, FocusEventArgs e)
        {
        }

        private void BarcodeItem_Tapped(object sender, EventArgs e)
        {
            // FirstOrDefault yields null when no ID matches, which clears the selection.
            var selectedItem = (BindingContext as BarcodeLineItemViewModel).SearchResult.FirstOrDefault(i => i.ID == (int) ((TappedEventArgs)e).Parameter);
            collection.SelectedItem = selectedItem;
        }

        private void OrderQtyEntry_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                // Scanning stays paused while a quantity is being typed. OrderQtyEntry_UnFocused
                // turns it back on.
                scannerControl?.CameraScanningChanged(false);
                var selectedItem = (BindingContext as BarcodeLineItemViewModel).SearchResult.Where(i => i.ID == (int) ((Controls.ExtendedEntryNumber) sender).ReturnCommandParameter).FirstOrDefault();
                collection.SelectedItem = selectedItem;
            }
            catch (Exception)
            {
            }
        }

        private void NumberButton_Clicked(object sender, EventArgs e)
        {
            var selectedItem = (BindingContext as BarcodeLineItemViewModel).SearchResult.Where(i => i.ID == (int) ((Button) sender).CommandParameter).FirstOrDefault();
            collection.SelectedItem = selectedItem;
        }

        private void NumberButton_Tapped(object sender, EventArgs e)
        {
            var selectedItem = (BindingContext as BarcodeLineItemViewModel).SearchResult.Where(i => i.ID == (int) ((TappedEventArgs)e).Parameter).FirstOrDefault();
            collection.SelectedItem = selectedItem;
        }
        
        public void OrderQtyEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only user edits are filtered. Text set while the entry is unfocused passes through
            // unchanged.
            if ((sender as Entry).IsFocused)
            {
                if (Settings.DecimalPoint)
                {
                    if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                    {
                        var isValid = double.TryParse(e.NewTextValue, out var value);
                        // Text that fails to parse loses its last character, so "12a" becomes
                        // "12". Text that parses but has no decimal separator is rewritten as the
                        // parsed number, so "007" becomes "7". Parsed text that contains the
                        // separator is left alone, so "1." survives while the user is still
                        // typing.
                        if (!isValid || !e.NewTextValue.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                            ((Entry) sender).Text = isValid ? value.ToString() : e.NewTextValue.Remove(e.NewTextValue.Length-1);
                    }
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                    {
                        // The same rule applies in whole-number mode: "05" becomes "5", and "5x"
                        // drops its last character to give "5".
                        var isValid = int.TryParse(e.NewTextValue, out var value);
                        ((Entry)sender).Text = isValid ? value.ToString() : e.NewTextValue.Remove(e.NewTextValue.Length-1);
                    }   
                }
            }
        }

        private void OrderQtyEntry_UnFocused(object sender, FocusEventArgs e)
        {
            try
            {
                // An emptied quantity is stored as "0" rather than left blank.
                if (String.IsNullOrEmpty(((Controls.ExtendedEntryNumber)sender).Text))
                {
                    ((Controls.ExtendedEntryNumber) sender).Text = "0";
                }
                collection.SelectedItem = null;
                // This check stops a blur caused by the page closing from turning scanning back
                // on.
                if (!_isDisappearing)
                {
                    scannerControl?.CameraScanningChanged(true);
                }
            }
            catch (Exception)
            {
            }
        }

        private void BarcodeScanButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                scannerControl?.ToggleScanning();
            }
            catch (Exception)
            {
            }
        }
    }
}
