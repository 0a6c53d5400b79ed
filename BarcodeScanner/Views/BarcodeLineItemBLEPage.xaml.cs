/*
 * Shows the line items of one barcode header and manages a Bluetooth LE connection for scanning.
 * The constructor passes navigation, the header and the collection view to vm, calls its
 * OnAppearing, and then sets the list's scroll behaviour from a setting. Each time the page
 * appears, it may start an automatic BLE connect and always sets up sound on the main thread. When
 * the page goes away, it syncs data, disconnects and then reports the header through Closed. The
 * tap, focus and click handlers select the row whose ID matches the control's parameter, and the
 * quantity handlers keep the entry text numeric.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BarcodeScanner.Controls;
using BarcodeScanner.Helpers;
using BarcodeScanner.Interfaces;
using BarcodeScanner.Models;
using BarcodeScanner.Services;
using BarcodeScanner.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeLineItemBLEPage : ContentPage
    {
        /// <summary>
        /// Invoked with the page's header only after the sync and disconnect in OnDisappearing have
        /// finished.
        /// </summary>
        public Action<BarcodeHeaderModel> Closed;

        private BarcodeHeaderModel _barcodeHeaderModel;

        public BarcodeLineItemBLEPage(BarcodeHeaderModel item)
        {
            InitializeComponent();
            _barcodeHeaderModel = item;
            vm.Navigation = Navigation;
            vm.SelectedHeader = item;
            vm._collectionView = collection;
            vm.OnAppearing();

            // A value of 0 keeps the current items in view and 1 follows the last item; any other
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

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Settings.IsAutoConnect)
            {
                AutoConnect.IsChecked = true;

                // Queued on the main thread without being awaited here, so OnAppearing returns
                // before the connect completes.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await vm.BleAutoConnect();
                });
            }
            else
                AutoConnect.IsChecked = false;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                vm.SoundInit();
            });
        }

        protected async override void OnDisappearing()
        {
            base.OnDisappearing();

            // A sync failure is only shown as an alert; the disconnect and the Closed call below
            // still run afterwards.
            try
            {
                await vm.TeamDataSync();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Warning", ex.Message, "OK");
            }
            await vm.BleDisconnect();

            Closed?.Invoke(_barcodeHeaderModel);
        }

        private void BarcodeItem_Tapped(object sender, EventArgs e)
        {
            // FirstOrDefault returns null when no ID matches, which clears the current selection.
            var item = vm.SearchResult.FirstOrDefault(i => i.ID == (int)((TappedEventArgs)e).Parameter);
            collection.SelectedItem = item;
        }

        private void OrderQtyEntry_Focused(object sender, FocusEventArgs e)
        {
            var item = vm.SearchResult.Where(i => i.ID == (int)((ExtendedEntryNumber)sender).ReturnCommandParameter).FirstOrDefault();
            collection.SelectedItem = item;
        }

        private void NumberButton_Clicked(object sender, EventArgs e)
        {
            var item = vm.SearchResult.Where(i => i.ID == (int)((Button)sender).CommandParameter).FirstOrDefault();
            collection.SelectedItem = item;
        }

        private void NumberButton_Tapped(object sender, EventArgs e)
        {
            var item = vm.SearchResult.Where(i => i.ID == (int)((TappedEventArgs)e).Parameter).FirstOrDefault();
            collection.SelectedItem = item;
        }

        public void OrderQtyEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // In decimal mode, text that does not parse loses its last character, so with '.' as
            // separator "1.2x" becomes "1.2". Parsable text without the separator is rewritten
            // from the parsed value, so "007" becomes "7", while "1.50" is left as typed.
            if (Settings.DecimalPoint)
            {
                if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    bool isValid = double.TryParse(e.NewTextValue, out double val);
                    if (!isValid || !e.NewTextValue.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                        ((Entry)sender).Text = isValid ? val.ToString() : e.NewTextValue.Remove(e.NewTextValue.Length - 1);
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    // Integer mode works the same way without decimals: "12a" becomes "12" and
                    // "007" becomes "7", while blank text is left alone.
                    bool isValid = int.TryParse(e.NewTextValue, out int val);
                    ((Entry)sender).Text = isValid ? val.ToString() : e.NewTextValue.Remove(e.NewTextValue.Length - 1);
                }
            }
        }

        private void OrderQtyEntry_UnFocused(object sender, FocusEventArgs e)
        {
            // An emptied entry is set back to "0", and then the row selection made on focus is
            // dropped.
            if (string.IsNullOrEmpty(((ExtendedEntryNumber)sender).Text))
                ((ExtendedEntryNumber)sender).Text = "0";
            collection.SelectedItem = null;
        }

        private void AutoConnect_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // This also fires when OnAppearing sets IsChecked, which writes the same value back to
            // the setting.
            if (((CheckBox)sender).IsChecked)
                Settings.IsAutoConnect = true;
            else
                Settings.IsAutoConnect = false;
        }
    }
}
