/*
 * Builds the row template for a product list: each row is a one-row grid holding a check box, a
 * stacked block of item details, and minus, quantity and plus controls. Every control takes its
 * values from the ProductListItem that is the row's binding context. The check box, comment and
 * quantity fields write user edits back to that item through two-way bindings, while the buttons
 * run commands exposed by the item itself.
 */
using BarcodeScanner.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Color = Xamarin.Forms.Color;

namespace BarcodeScanner.Views
{
    public partial class BarcodeLineItemHIDPage : ContentPage
    {
        private DataTemplate CreateProductItemTemplate()
        {
            // The factory lambda runs each time the template creates a cell, so every row gets its
            // own fresh set of controls rather than sharing instances.
            return new DataTemplate(() =>
            {
                var checkBox = new CheckBox { VerticalOptions = LayoutOptions.Center };
                // Two-way, so ticking the box sets IsChecked on the item; the ClassId binding
                // gives the control the item's ID, so the control itself identifies its row.
                checkBox.SetBinding(CheckBox.IsCheckedProperty, nameof(ProductListItem.IsChecked), BindingMode.TwoWay);
                checkBox.SetBinding(Element.ClassIdProperty, nameof(ProductListItem.ID));

                var details = new StackLayout { Spacing = 2 };
                details.SetBinding(Element.ClassIdProperty, nameof(ProductListItem.ID));

                var barcodeLabel = new Label { FontAttributes = FontAttributes.Bold };
                barcodeLabel.SetBinding(Label.TextProperty, nameof(ProductListItem.Barcode));
                barcodeLabel.SetBinding(Label.TextColorProperty, nameof(ProductListItem.DiffColor));

                var scanDateLabel = new Label { FontSize = 12 };
                scanDateLabel.SetBinding(Label.TextProperty, nameof(ProductListItem.ScanDateShort));

                var commentEntry = new Entry { FontSize = 12 };
                // Two-way, so text typed into the comment field is stored back on the item's
                // Comment.
                commentEntry.SetBinding(Entry.TextProperty, nameof(ProductListItem.Comment), BindingMode.TwoWay);
                commentEntry.SetBinding(Element.ClassIdProperty, nameof(ProductListItem.ID));

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, nameof(ProductListItem.BarcodeName));
                nameLabel.SetBinding(Element.ClassIdProperty, nameof(ProductListItem.ID));

                var instructQtyLabel = new Label { FontSize = 12 };
                // One-way: the instruction quantity is only displayed here, unlike the order
                // quantity further on, which the user can edit.
                instructQtyLabel.SetBinding(Label.TextProperty, nameof(ProductListItem.InstructQtyDisplay), BindingMode.OneWay);

                var locationLabel = new Label { FontSize = 12 };
                locationLabel.SetBinding(Label.TextProperty, nameof(ProductListItem.Location));

                var expiryLabel = new Label { FontSize = 12 };
                expiryLabel.SetBinding(Label.TextProperty, nameof(ProductListItem.ExpiryDate));

                // The order of adding sets the top-to-bottom order in the details stack: barcode,
                // scan date, comment, name, instruction quantity, location, expiry.
                details.Children.Add(barcodeLabel);
                details.Children.Add(scanDateLabel);
                details.Children.Add(commentEntry);
                details.Children.Add(nameLabel);
                details.Children.Add(instructQtyLabel);
                details.Children.Add(locationLabel);
                details.Children.Add(expiryLabel);

                var minusButton = new Button { Text = "-", WidthRequest = 40, VerticalOptions = LayoutOptions.Center };
                minusButton.SetBinding(Button.CommandProperty, nameof(ProductListItem.MinusButtonCommand));
                // The minus command receives the item's ID as its parameter.
                minusButton.SetBinding(Button.CommandParameterProperty, nameof(ProductListItem.ID));

                var orderQtyEntry = new Entry { Keyboard = Keyboard.Numeric, WidthRequest = 60, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };
                orderQtyEntry.SetBinding(Entry.TextProperty, nameof(ProductListItem.OrderQty), BindingMode.TwoWay);
                orderQtyEntry.SetBinding(Element.ClassIdProperty, nameof(ProductListItem.ID));

                var plusButton = new Button { Text = "+", WidthRequest = 40, VerticalOptions = LayoutOptions.Center };
                // The "." path binds the parameter to the binding context itself, so the plus
                // command receives the whole ProductListItem.
                plusButton.SetBinding(Button.CommandParameterProperty, ".");
                plusButton.SetBinding(Button.CommandProperty, nameof(ProductListItem.PlusButtonCommand));
                plusButton.SetBinding(Element.ClassIdProperty, nameof(ProductListItem.ID));

                // Only the second column is Star, so the details block takes whatever width is
                // left after the check box and the fixed 40, 60 and 40 wide controls.
                var grid = new Grid
                {
                    Padding = new Thickness(5),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                // The arguments are column then row; all five views sit in row 0, one per column,
                // matching the five column definitions.
                grid.Children.Add(checkBox, 0, 0);
                grid.Children.Add(details, 1, 0);
                grid.Children.Add(minusButton, 2, 0);
                grid.Children.Add(orderQtyEntry, 3, 0);
                grid.Children.Add(plusButton, 4, 0);

                // The grid is wrapped in a ViewCell because a list's item template has to produce
                // a cell rather than a bare view.
                return new ViewCell { View = grid };
            });
        }
    }
}
