/*
 * A popup for a product that is already listed. The user enters an extra quantity to add to it,
 * and a "current + added = total" line shows the result as they go. The constructor fills the
 * labels and may prefill the quantity. Opening focuses the entry and selects its text. Text
 * changes and the plus/minus taps keep the entry numeric and the total line current, following
 * Settings.DecimalPoint. Okay adds the quantity to the item, raises ClosedEvent with it and
 * dismisses with true. Cancel dismisses with false and raises nothing.
 */
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeDuplicatePage : Popup
    {
        /// <summary>
        /// Subscribers receive the item given to the constructor, after Okay_Clicked has written
        /// any update to it.
        /// </summary>
        public delegate void ClosedEventHandler(ProductListItem productListItem);
        public event ClosedEventHandler ClosedEvent;

        /// <summary>
        /// Okay_Clicked writes the added quantity and timestamps to this item before passing it to
        /// ClosedEvent.
        /// </summary>
        private ProductListItem _productListItem;
        public BarcodeDuplicatePage(ProductListItem productListItem, string alterBarcode, int qty = 0)
        {
            InitializeComponent();

            _productListItem = productListItem;

            BarcodeLabel.Text = productListItem.Barcode;
            BarcodeNameLabel.Text = productListItem.BarcodeName;

            // With no alternate barcode the entry starts empty and qty is ignored. Otherwise qty
            // is prefilled: an OrderQty of 5 and a qty of 2 show "5 + 2 = 7".
            if (string.IsNullOrEmpty(alterBarcode))
            {
                OrderQty.Text = "";
                OrderQtyDisplay.Text = string.Format("{0} + {1} = {2}", productListItem.OrderQty, 0, productListItem.OrderQty);
            }
            else
            {
                OrderQty.Text = qty.ToString();

                OrderQtyDisplay.Text = string.Format("{0} + {1} = {2}", productListItem.OrderQty, qty.ToString(), productListItem.OrderQty + qty);
            }
        }

        private void Popup_Opened(object sender, PopupOpenedEventArgs e)
        {
            // Focus and selection change UI state, so they run on the main thread. On Android they
            // wait 300 ms first.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    await Task.Delay(300);
                } 

                // Focus
                OrderQty.Focus();
                // Placing the cursor at 0 and selecting the whole text makes the first keystroke
                // replace the prefilled quantity.
                OrderQty.CursorPosition = 0;
                OrderQty.SelectionLength = OrderQty.Text.Length;
            });
        }

        private void OrderQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Changes made while the entry is not focused are ignored here. That is why the
            // constructor and the buttons set OrderQtyDisplay themselves.
            if ((sender as Entry).IsFocused)
            {
                if (Settings.DecimalPoint)
                {
                    if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                    {
                        // Text that fails to parse loses its last character, which drops the
                        // keystroke just typed.
                        if (double.TryParse(e.NewTextValue, out double orderQty))
                        {
                            // The value is reformatted only when no decimal separator is present,
                            // so "3." can still be completed while "007" becomes "7". Setting Text
                            // raises TextChanged again with the normalized text.
                            if (!e.NewTextValue.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                                ((Entry)sender).Text = orderQty.ToString();

                            OrderQtyDisplay.Text = string.Format("{0} + {1} = {2}", _productListItem.OrderQty, orderQty, _productListItem.OrderQty + orderQty);
                        }
                        else
                        {
                            ((Entry)sender).Text = e.NewTextValue.Remove(e.NewTextValue.Length - 1);
                        }
                    }
                    else
                    {
                        // An empty entry shows zero as the added amount.
                        OrderQtyDisplay.Text = string.Format("{0} + {1} = {2}", _productListItem.OrderQty, 0, _productListItem.OrderQty + 0);
                    }
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(e.NewTextValue))
                    {
                        // In integer mode every parsed value is reformatted, so "05" becomes "5".
                        if (int.TryParse(e.NewTextValue, out int orderQty))
                        {
                            ((Entry)sender).Text = orderQty.ToString();

                            OrderQtyDisplay.Text = string.Format("{0} + {1} = {2}", _productListItem.OrderQty, orderQty, _productListItem.OrderQty + orderQty);
                        }
                        else
                        {
                            ((Entry)sender).Text = e.NewTextValue.Remove(e.NewTextValue.Length - 1);
                        }
                    }
                    else
                    {
                        OrderQtyDisplay.Text = string.Format("{0} + {1} = {2}", _productListItem.OrderQty, 0, _productListItem.OrderQty + 0);
                    }
                }
            }
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            // The item is left as it was and ClosedEvent is not raised.
            Dismiss(false);
        }

        private void Okay_Clicked(object sender, EventArgs e)
        {
            if (Settings.DecimalPoint)
            {
                // A zero or unparsable quantity leaves the item unchanged, but ClosedEvent still
                // fires and the popup still dismisses with true.
                if (double.TryParse(OrderQty.Text.Trim(), out double orderQty) && orderQty != 0)
                {
                    // One DateTime.Now feeds all three timestamp strings so they agree; only
                    // ModifyDate keeps milliseconds.
                    var currentDate = DateTime.Now;
                    _productListItem.ScanDate = currentDate.ToString("yyyy-MM-dd HH:mm:ss");
                    _productListItem.ScanDateShort = currentDate.ToString("HH:mm:ss");
                    _productListItem.ModifyDate = currentDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    _productListItem.ScanStatus = "UPDATE";
                    // The entry is added to the existing quantity: 5 plus an entry of 2 gives 7,
                    // and an entry of -1 gives 4.
                    _productListItem.OrderQty += orderQty;
                }
            }
            else
            {
                if (int.TryParse(OrderQty.Text.Trim(), out int orderQty) && orderQty != 0)
                {
                    var currentDate = DateTime.Now;
                    _productListItem.ScanDate = currentDate.ToString("yyyy-MM-dd HH:mm:ss");
                    _productListItem.ScanDateShort = currentDate.ToString("HH:mm:ss");
                    _productListItem.ModifyDate = currentDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    _productListItem.ScanStatus = "UPDATE";
                    _productListItem.OrderQty += orderQty;
                }
            }

            // Raised on every Okay, whether or not the item changed.
            ClosedEvent?.Invoke(_productListItem);

            Dismiss(true);
        }

        private void MinusButton_Tapped(object sender, EventArgs e)
        {
            if (Settings.DecimalPoint)
            {
                // TryParse leaves value at 0 on failure, so minus on an empty entry gives -1.
                // Negative amounts are allowed and reduce the total on Okay.
                double.TryParse(OrderQty.Text.Trim(), out double value);
                OrderQty.Text = (--value).ToString();

                OrderQtyDisplay.Text = string.Format("{0} + {1} = {2}", _productListItem.OrderQty, OrderQty.Text, _productListItem.OrderQty + value);
            }
            else
            {
                int.TryParse(OrderQty.Text.Trim(), out int value);
                OrderQty.Text = (--value).ToString();

                OrderQtyDisplay.Text = string.Format("{0} + {1} = {2}", _productListItem.OrderQty, OrderQty.Text, _productListItem.OrderQty + value);
            }
        }

        private void PlusButton_Tapped(object sender, EventArgs e)
        {
            if (Settings.DecimalPoint)
            {
                // As with minus, an empty or unparsable entry counts as 0, so plus gives 1.
                double.TryParse(OrderQty.Text.Trim(), out double value);
                OrderQty.Text = (++value).ToString();

                OrderQtyDisplay.Text = string.Format("{0} + {1} = {2}", _productListItem.OrderQty, OrderQty.Text, _productListItem.OrderQty + value);
            }
            else
            {
                int.TryParse(OrderQty.Text.Trim(), out int value);
                OrderQty.Text = (++value).ToString();

                OrderQtyDisplay.Text = string.Format("{0} + {1} = {2}", _productListItem.OrderQty, OrderQty.Text, _productListItem.OrderQty + value);
            }
        }

        private void OrderQty_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                // An entry left empty is reset to "0", so a later Okay leaves the item unchanged.
                if (string.IsNullOrEmpty(((Entry)sender).Text))
                {
                    ((Entry)sender).Text = "0";
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
