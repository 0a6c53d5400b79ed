/*
 * Routes taps and quantity edits on list rows to the page's BarcodeLineItemViewModel. A row tap
 * finds the row's CheckBox and passes its ClassId, parsed as a row index, to OnCheckBoxTapped. The
 * plus/minus buttons and the quantity entry share page fields: view_focused, layout_listitem,
 * text_order_qty_before_update and OrderQtyEntryUpdateCommandParameter. A quantity text change
 * reaches OnOrderQtyEntryChanged only while view_focused is true and keyboard_disable is false, so
 * the button and focus handlers set view_focused first.
 */
using System;
using System.Linq;

using BarcodeScanner.Controls;
using BarcodeScanner.Models;
using BarcodeScanner.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr.UserDialogs;
using Xamarin.CommunityToolkit.Extensions;
using BarcodeScanner.Services;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeLineItemView : ContentPage
    {
        public BarcodeLineItemView()
        {
            InitializeComponent();
        }



        /// <summary>
        /// 리스트셀 항목 부분 선택시 체크박스 선택/해제 항목 추가
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BarcodeItem_Tapped(object sender, EventArgs e)
        {
            // Any view in the row can raise the tap; a sender that is not a View becomes null here
            // and the tap does nothing.
            var tappedView = sender as View;

            if (tappedView != null)
            {
                StackLayout parent;
                parent = tappedView.GetParentsOfType<StackLayout>().FirstOrDefault();

                // If the first child is not a CheckBox, the as cast gives null and control falls
                // through to the Grid lookup below.
                View view = (View)parent.Children[0] as CheckBox; //[0] is the CheckBox, the rest are labels, the direct child 

                if (view != null)
                {

                    ((BarcodeLineItemViewModel)this.BindingContext).OnCheckBoxTapped(
                        int.Parse(((CheckBox)view).ClassId.ToString()));
                }
                else
                {
                    // With no Grid ancestor, the tapped view is taken to be the row grid itself,
                    // whose first child is the CheckBox.
                    if (tappedView.GetParentOfType<Grid>() == null)
                    {
                        Grid gridList = tappedView as Grid;

                        view = (View)gridList.Children[0];

                        ((BarcodeLineItemViewModel)this.BindingContext).OnCheckBoxTapped(
                            int.Parse(((CheckBox)view).ClassId.ToString()));
                    }
                    else
                    {
                        Grid gridList = tappedView.GetParentOfType<Grid>(); //item list grid

                        view = (View)gridList.Children[0];

                        ((BarcodeLineItemViewModel)this.BindingContext).OnCheckBoxTapped(
                            int.Parse(((CheckBox)view).ClassId.ToString()));
                    }
                }
            }

        }

        private async void NumberButton_Tapped(object sender, EventArgs e)
        {
            // Setting this before the entry's Text changes lets OrderQtyEntry_TextChanged forward
            // the new quantity to the view model.
            view_focused = true;

            var tappedView = sender as View;

            if (tappedView != null)
            {
                // Row grid children are used by position: index 3 is compared with the sender to
                // choose decrement, and index 4 is the quantity entry.
                layout_listitem = tappedView.Parent.GetParentsOfType<Grid>().FirstOrDefault();

                ExtendedEntryNumber entry = (ExtendedEntryNumber)layout_listitem.Children[4] as ExtendedEntryNumber;

                if (entry.ClassId == null) return;

                OrderQtyEntryUpdateCommandParameter = (int.Parse(entry.ClassId));

                // Unparsable text counts as 0, so "5" with minus becomes "4", and empty text with
                // plus becomes "1".
                text_order_qty_before_update = double.TryParse(entry.Text, out var qty) ? qty : 0;

                    double numbers = 0;

                if (entry.ClassId != null)
                {
                    if (sender == layout_listitem.Children[3])
                    {
                        numbers = -1;
                    }
                    else
                    {
                        numbers = 1;
                    }
                // The flag is true only while Text is assigned in code, marking this change as not
                // typed by the user.
                _disable_text_changed_event = true;
                    entry.Text = (qty + numbers).ToString();
                entry.ReturnCommandParameter = int.Parse(entry.ClassId);
                _disable_text_changed_event = false;
            }
            }
        }

        private void OrderQtyEntry_Focused(object sender, FocusEventArgs e)
        {
            // Clearing view_focused means later text changes from this entry run SetUserAction and
            // are not forwarded.
            if (((ExtendedEntryNumber)sender).ClassId == null)
            {// IOS 에서 by pass 하기 위함
                view_focused = false;
                return;
            }

            if (((ExtendedEntryNumber)sender).ClassId == null) return;

            OrderQtyEntryUpdateCommandParameter = (int.Parse(((ExtendedEntryNumber)sender).ClassId));
            // The quantity at focus time is stored both as the new value and as the value before
            // the update.
            OrderQtyEntryNewValue = double.TryParse(((ExtendedEntryNumber)sender).Text, out var qty) ? qty : 0;

            view_focused = true;

            text_order_qty_before_update = OrderQtyEntryNewValue;
        }

        private void OrderQtyEntry_UnFocused(object sender, FocusEventArgs e)
        {
            // After blur, text changes such as scanner input are no longer forwarded to the view
            // model.
            OrderQtyEntryNewValue = 0;
            view_focused = false;
        }

        private void OrderQtyEntry_TextChanged(object sender, TextChangedEventArgs e)
        {

            if (view_focused == false)
            {
                SetUserAction();
            }

            if (((ExtendedEntryNumber)sender).ClassId == null)
            {
                return;
            }

            // Text that is not numeric, such as an empty field while the user retypes, is ignored.
            if (double.TryParse(((ExtendedEntryNumber)sender).Text, out var test))
            {

                if ((view_focused == true) && (keyboard_disable == false)) //스캔키 입력으로는 호출하지 않는다
                {
                    ((BarcodeLineItemViewModel)this.BindingContext).OnOrderQtyEntryChanged(
                    (sender as ExtendedEntryNumber), Convert.ToInt32(((ExtendedEntryNumber)sender).ClassId));
                }
            }

        }

        void SetUserAction()
        {
        }

    }
}
