/*
 * Shows a popup of radio buttons for choosing how barcode line items are sorted, and reports the
 * choice through a callback. The constructor ties each radio button to one SortingType value and
 * checks the button for the current order. Picking a button stores its value in _sortingType,
 * passes it to ClosedEvent and closes the popup. The OK and Cancel buttons also pass on the stored
 * value, then close the popup with true or false.
 */
using System;
using BarcodeScanner.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.UI.Views;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeLineItemSortPage : Popup
    {
        /// <summary>
        /// Receives the chosen SortingType on cancel, on OK and on every radio selection, so a
        /// caller assigns it after constructing the popup.
        /// </summary>
        public Action<SortingType> ClosedEvent;
        /// <summary>
        /// Holds the order reported to ClosedEvent; it starts as the constructor's argument and
        /// each checked radio button overwrites it.
        /// </summary>
        SortingType _sortingType;
        public BarcodeLineItemSortPage(SortingType sortingType)
        {
            InitializeComponent();
            // Each Value is set before any IsChecked, because RadioButton_CheckedChanged casts
            // Value to SortingType and an untagged button would fail that cast.
            RBNone.Value = SortingType.None;
            RBBarcodeAsc.Value = SortingType.BarcodeAsc;
            RBBarcodeDesc.Value = SortingType.BarcodeDesc;
            RBBarcodeNameAsc.Value = SortingType.BarcodeNameAsc;
            RBBarcodeNameDesc.Value = SortingType.BarcodeNameDesc;
            RBLocationAsc.Value = SortingType.LocationAsc;
            RBLocationDesc.Value = SortingType.LocationDesc;
            RBExpiryDateAsc.Value = SortingType.ExpiryDateAsc;
            RBExpiryDateDesc.Value = SortingType.ExpiryDateDesc;
            RBOrderQtyAsc.Value = SortingType.OrderQtyAsc;
            RBOrderQtyDesc.Value = SortingType.OrderQtyDesc;
            RBInstructQtyAsc.Value = SortingType.InstructQtyAsc;
            RBInstructQtyDesc.Value = SortingType.InstructQtyDesc;
            RBScannedAsc.Value = SortingType.ScannedAsc;
            RBScannedDesc.Value = SortingType.ScannedDesc;
            RBDiffQtyAsc.Value = SortingType.DiffQtyAsc;
            RBDiffQtyDesc.Value = SortingType.DiffQtyDesc;

            _sortingType = sortingType;

            // If the checked-changed handler runs here, ClosedEvent cannot be set yet, so the
            // handler only stores the value and the popup stays open.
            switch(sortingType)
            {
                case SortingType.None:
                    RBNone.IsChecked = true;
                    break;
                case SortingType.BarcodeAsc:
                    RBBarcodeAsc.IsChecked = true;
                    break;
                case SortingType.BarcodeDesc:
                    RBBarcodeDesc.IsChecked = true;
                    break;
                case SortingType.BarcodeNameAsc:
                    RBBarcodeNameAsc.IsChecked = true;
                    break; 
                case SortingType.BarcodeNameDesc:
                    RBBarcodeNameDesc.IsChecked = true;
                    break; 
                case SortingType.LocationAsc:
                    RBLocationAsc.IsChecked = true;
                    break; 
                case SortingType.LocationDesc:
                    RBLocationDesc.IsChecked = true;
                    break; 
                case SortingType.ExpiryDateAsc:
                    RBExpiryDateAsc.IsChecked = true;
                    break; 
                case SortingType.ExpiryDateDesc:
                    RBExpiryDateDesc.IsChecked = true;
                    break; 
                case SortingType.OrderQtyAsc:
                    RBOrderQtyAsc.IsChecked = true;
                    break; 
                case SortingType.OrderQtyDesc:
                    RBOrderQtyDesc.IsChecked = true;
                    break; 
                case SortingType.InstructQtyAsc:
                    RBInstructQtyAsc.IsChecked = true;
                    break; 
                case SortingType.InstructQtyDesc:
                    RBInstructQtyDesc.IsChecked = true;
                    break; 
                case SortingType.ScannedAsc:
                    RBScannedAsc.IsChecked = true;
                    break; 
                case SortingType.ScannedDesc:
                    RBScannedDesc.IsChecked = true;
                    break; 
                case SortingType.DiffQtyAsc:
                    RBDiffQtyAsc.IsChecked = true;
                    break; 
                case SortingType.DiffQtyDesc:
                    RBDiffQtyDesc.IsChecked = true;
                    break;
                // A value with no matching button leaves every button unchecked, while
                // _sortingType still keeps it.
                default:
                    break;
            }
        }

        /// <summary>
        /// Reports _sortingType, which is the incoming order unless a radio selection already
        /// replaced it, and closes with false.
        /// </summary>
        void Cancel_Clicked(System.Object sender, System.EventArgs e)
        {
            ClosedEvent?.Invoke(_sortingType);
            Dismiss(false);
        }

        /// <summary>
        /// Reports the same stored value as Cancel but closes with true.
        /// </summary>
        void Okay_Clicked(System.Object sender, System.EventArgs e)
        {
            ClosedEvent?.Invoke(_sortingType);
            Dismiss(true);
        }

        void RadioButton_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            // The event fires for both the button being unchecked and the one being checked; only
            // the newly checked one goes on.
            if((sender as RadioButton).IsChecked)
            {
                _sortingType = (SortingType)(sender as RadioButton).Value;

                System.Console.WriteLine((sender as RadioButton).Value);
                
                ClosedEvent?.Invoke(_sortingType);

                // Choosing ExpiryDateDesc, for example, passes that value to the listener and
                // closes the popup with true; with no listener the popup stays open for OK or
                // Cancel.
                if(ClosedEvent != null)
                {
                    Dismiss(true);
                }
            }
        }
    }
}
