/*
 * Builds the row template for a product list. Each row is a ViewCell holding a check box, a column
 * of read-only product details and a minus/entry/plus quantity stepper. Every binding path is a
 * ProductListItem property resolved against the row's binding context, so the items shown must
 * expose those properties. Several controls carry the item's ID in ClassId, and both stepper
 * buttons pass that ID to commands that the item itself supplies.
 */
using BarcodeScanner.Models;
using Xamarin.Forms;

namespace BarcodeScanner.Views
{
    public partial class BarcodeLineItemBLEPage : ContentPage
    {
        /// <summary>
        /// Static and free of page state, so the same template can be built without a page
        /// instance.
        /// </summary>
        private static DataTemplate CreateProductItemTemplate()
        {
            // The factory runs once for each cell the list creates, so every row gets its own
            // controls and none are shared.
            return new DataTemplate(() =>
            {
                var checkBox = new CheckBox();
                checkBox.SetBinding(CheckBox.IsCheckedProperty, nameof(ProductListItem.IsChecked));
                // Binding ClassId to ID tags the control with its item, so code that only holds
                // the control can tell which item it belongs to.
                checkBox.SetBinding(Element.ClassIdProperty, nameof(ProductListItem.ID));

                var barcodeLabel = new Label { FontAttributes = FontAttributes.Bold };
                barcodeLabel.SetBinding(Element.ClassIdProperty, nameof(ProductListItem.ID));
                barcodeLabel.SetBinding(Label.TextProperty, nameof(ProductListItem.Barcode));
                // The barcode's text colour follows DiffColor, so the item decides how its barcode
                // is tinted.
                barcodeLabel.SetBinding(Label.TextColorProperty, nameof(ProductListItem.DiffColor));

                var scanDateLabel = new Label { FontSize = 12 };
                scanDateLabel.SetBinding(Label.TextProperty, nameof(ProductListItem.ScanDateShort));

                var commentLabel = new Label { FontSize = 12 };
                commentLabel.SetBinding(Label.TextProperty, nameof(ProductListItem.Comment));
                commentLabel.SetBinding(Element.ClassIdProperty, nameof(ProductListItem.ID));

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, nameof(ProductListItem.BarcodeName));
                nameLabel.SetBinding(Element.ClassIdProperty, nameof(ProductListItem.ID));

                var instructQtyLabel = new Label { FontSize = 12 };
                instructQtyLabel.SetBinding(Label.TextProperty, nameof(ProductListItem.InstructQtyDisplay));

                var locationLabel = new Label { FontSize = 12 };
                locationLabel.SetBinding(Label.TextProperty, nameof(ProductListItem.Location));

                var expiryDateLabel = new Label { FontSize = 12 };
                expiryDateLabel.SetBinding(Label.TextProperty, nameof(ProductListItem.ExpiryDate));

                var minusButton = new Button { Text = "-", WidthRequest = 40 };
                // The command is taken from the item rather than the page, and the ID parameter
                // tells it which row's button was pressed.
                minusButton.SetBinding(Button.CommandProperty, nameof(ProductListItem.MinusButtonCommand));
                minusButton.SetBinding(Button.CommandParameterProperty, nameof(ProductListItem.ID));

                var orderQtyEntry = new Entry { Keyboard = Keyboard.Numeric, WidthRequest = 60, HorizontalTextAlignment = TextAlignment.Center };
                // Entry.Text binds two-way by default, so typed values flow back to OrderQty as
                // well as being displayed.
                orderQtyEntry.SetBinding(Entry.TextProperty, nameof(ProductListItem.OrderQty));
                orderQtyEntry.SetBinding(Element.ClassIdProperty, nameof(ProductListItem.ID));
                // The path "." passes the whole item as the return command's parameter, not just
                // its ID as the buttons do.
                orderQtyEntry.SetBinding(Entry.ReturnCommandParameterProperty, ".");

                var plusButton = new Button { Text = "+", WidthRequest = 40 };
                plusButton.SetBinding(Button.CommandProperty, nameof(ProductListItem.PlusButtonCommand));
                plusButton.SetBinding(Button.CommandParameterProperty, nameof(ProductListItem.ID));

                var details = new StackLayout
                {
                    Spacing = 2,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        barcodeLabel,
                        scanDateLabel,
                        commentLabel,
                        nameLabel,
                        instructQtyLabel,
                        locationLabel,
                        expiryDateLabel
                    }
                };

                var quantity = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    Children = { minusButton, orderQtyEntry, plusButton }
                };

                // Details use FillAndExpand, so they take the spare width and push the fixed-width
                // stepper to the right.
                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(5),
                    Children = { checkBox, details, quantity }
                };

                // ListView item templates must produce a Cell, so the row layout is wrapped in a
                // ViewCell.
                return new ViewCell { View = row };
            });
        }
    }
}
