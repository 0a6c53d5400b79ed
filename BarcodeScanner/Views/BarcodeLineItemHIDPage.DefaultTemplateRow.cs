/*
 * Builds in code the view tree for one line-item row: a Grid with rows of 40, 20 and 1 and six
 * columns, holding a checkbox and an edit icon, the barcode, date, comment and name labels, an
 * instruction-quantity/location/expiry column, minus and plus icons around an order-quantity
 * entry, and a separator. Most bindings are paths on the row's item; the edit command and the
 * entry's text-changed command bind through LineItemListView to its BindingContext. Taps on the
 * text areas go to BarcodeItem_Tapped, taps on the minus and plus icons go to NumberButton_Tapped
 * and a bound command, and the entry sends focus and text events to page handlers.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using BarcodeScanner.Behaviors;
using BarcodeScanner.Controls;

namespace BarcodeScanner.Views
{
    public partial class BarcodeLineItemHIDPage : ContentPage
    {
        /// <summary>
        /// Each call builds a new, separate tree, so every row gets its own controls, recognizers
        /// and handler subscriptions. The root Grid is returned typed as object.
        /// </summary>
        private object LoadLineItemTemplate()
        {
            // Fixed column widths add up to 30+69+25+65+25 = 214; the star column (barcode and
            // comment) gets whatever width is left. The row heights add up to 61, with the last
            // row holding only the 1-high separator.
            var root = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = 20 },
                    new RowDefinition { Height = 1 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 30 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 69 },
                    new ColumnDefinition { Width = 25 },
                    new ColumnDefinition { Width = 65 },
                    new ColumnDefinition { Width = 25 }
                }
            };

            // Created before the other controls so it can be registered in the name scope right
            // away. MaxLength 6 caps the text at six characters, so the largest number that can be
            // typed is 999999.
            var orderQtyEntry = new ExtendedEntryNumber //ORDER QTY
            {
                Keyboard = Keyboard.Numeric,
                BackgroundColor = Color.White,
                FontSize = 16,
                IsTextPredictionEnabled = false,
                MaxLength = 6,
                StyleId = "OrderQtyEntry",
                Margin = new Thickness(0, 0, 0, 0)
            };

            // The scope is attached to this row's root, so a lookup of "OrderQtyEntry" resolves
            // inside one row, and rows built from separate calls do not clash on the name.
            var nameScope = new NameScope();
            NameScope.SetNameScope(root, nameScope);
            ((INameScope)nameScope).RegisterName("OrderQtyEntry", orderQtyEntry);

            // Check box and edit button
            var checkBox = new CheckBox();
            // These row and column values place the checkbox inside selectGrid, not the root,
            // because the checkbox is added to selectGrid below.
            Grid.SetRow(checkBox, 0);
            Grid.SetColumn(checkBox, 0);
            checkBox.SetBinding(CheckBox.IsCheckedProperty, "IsChecked");

            var editImage = new Image
            {
                Source = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.pencil64.png" }.ProvideValue(null),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(editImage, 1);
            Grid.SetColumn(editImage, 0);
            var editTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The command is looked up on the list view's BindingContext, not on the row item. The
            // parameter still binds to the item's ID, so the command learns which line to edit.
            editTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.LineItemEditCommand", source: LineItemListView));
            editTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            editImage.GestureRecognizers.Add(editTap);

            // The two 30-high rows add up to 60, matching the root's first two rows (40+20), so
            // the checkbox and the edit icon split the height of the barcode and name rows.
            var selectGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = 30 },
                    new RowDefinition { Height = 30 }
                },
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0)
            };
            selectGrid.Children.Add(checkBox);
            selectGrid.Children.Add(editImage);

            var selectStack = new StackLayout { Spacing = 0 };
            Grid.SetRow(selectStack, 0);
            // Spanning root rows 0 and 1 keeps column 0 for selection and editing across both text
            // rows.
            Grid.SetRowSpan(selectStack, 2);
            Grid.SetColumn(selectStack, 0);
            selectStack.Children.Add(selectGrid);
            root.Children.Add(selectStack);

            // Barcode, scan date and comment
            var barcodeStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };
            Grid.SetColumn(barcodeStack, 1);
            Grid.SetRow(barcodeStack, 0);
            var barcodeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // No Command is bound on this recognizer, so only the Tapped handler reacts. The ID
            // parameter is carried on the recognizer for that handler.
            barcodeTap.Tapped += BarcodeItem_Tapped;
            barcodeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            barcodeStack.GestureRecognizers.Add(barcodeTap);

            var barcodeLabel = new Label
            {
                FontSize = 16,
                LineBreakMode = LineBreakMode.NoWrap
            };
            barcodeLabel.SetBinding(Label.TextProperty, "Barcode");
            // The label's background follows the item's DiffColor, which marks the barcode text
            // itself.
            barcodeLabel.SetBinding(VisualElement.BackgroundColorProperty, "DiffColor");
            barcodeStack.Children.Add(barcodeLabel);

            // EndAndExpand pushes the date and comment line to the bottom of the 40-high row,
            // under the barcode. The date gets a fixed 60, and the comment takes the rest.
            var detailGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 60 },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            var scanDateLabel = new Label { FontSize = 13 };
            Grid.SetColumn(scanDateLabel, 0);
            scanDateLabel.SetBinding(Label.TextProperty, "ScanDateShort");
            detailGrid.Children.Add(scanDateLabel);

            var commentLabel = new Label
            {
                FontSize = 13,
                LineBreakMode = LineBreakMode.NoWrap
            };
            Grid.SetColumn(commentLabel, 1);
            commentLabel.SetBinding(Label.TextProperty, "Comment");
            detailGrid.Children.Add(commentLabel);

            barcodeStack.Children.Add(detailGrid);
            root.Children.Add(barcodeStack);

            //Barcode NAME
            var nameStack = new StackLayout { Spacing = 0 };
            Grid.SetColumn(nameStack, 1);
            // Spanning columns 1 to 5 in row 1 gives the name the full width to the right of the
            // edit icon, under the quantity controls.
            Grid.SetColumnSpan(nameStack, 5);
            Grid.SetRow(nameStack, 1);
            var nameTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            nameTap.Tapped += BarcodeItem_Tapped;
            nameTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            nameStack.GestureRecognizers.Add(nameTap);

            var nameLabel = new Label
            {
                FontSize = 14,
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            nameLabel.SetBinding(Label.TextProperty, "BarcodeName");
            nameStack.Children.Add(nameLabel);
            root.Children.Add(nameStack);

            //Instr QTY
            var quantityStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // All three labels stack in the 69-wide column of row 0 only, at font size 11 so that
            // they fit in its height of 40.
            Grid.SetColumn(quantityStack, 2);
            Grid.SetRow(quantityStack, 0);
            var quantityTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            quantityTap.Tapped += BarcodeItem_Tapped;
            quantityTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            quantityStack.GestureRecognizers.Add(quantityTap);

            var instructQtyLabel = new Label
            {
                FontSize = 11,
                HorizontalTextAlignment = TextAlignment.End
            };
            instructQtyLabel.SetBinding(Label.TextProperty, "InstructQtyDisplay");
            quantityStack.Children.Add(instructQtyLabel);

            var locationLabel = new Label
            {
                FontSize = 11,
                HorizontalTextAlignment = TextAlignment.End
            };
            locationLabel.SetBinding(Label.TextProperty, "Location");
            quantityStack.Children.Add(locationLabel);

            var expiryDateLabel = new Label
            {
                FontSize = 11,
                HorizontalTextAlignment = TextAlignment.End
            };
            expiryDateLabel.SetBinding(Label.TextProperty, "ExpiryDate");
            quantityStack.Children.Add(expiryDateLabel);
            root.Children.Add(quantityStack);

            //Minus button
            var minusImage = new Image
            {
                Source = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.minus64.png" }.ProvideValue(null),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(minusImage, 3);
            Grid.SetRow(minusImage, 0);
            var minusTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            minusTap.Tapped += NumberButton_Tapped;
            // This icon has both NumberButton_Tapped and MinusButtonCommand, so one tap runs both.
            // The command path, unlike the edit command, is looked up on the row item itself.
            minusTap.SetBinding(TapGestureRecognizer.CommandProperty, "MinusButtonCommand");
            minusTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            minusImage.GestureRecognizers.Add(minusTap);
            root.Children.Add(minusImage);

            //ORDER QTY
            Grid.SetColumn(orderQtyEntry, 4);
            Grid.SetRow(orderQtyEntry, 0);
            // Display and editing of the quantity both go through the item's OrderQty.
            orderQtyEntry.SetBinding(Entry.TextProperty, "OrderQty");
            orderQtyEntry.Focused += OrderQtyEntry_Focused;
            orderQtyEntry.Unfocused += OrderQtyEntry_UnFocused;
            // TextChanged is handled twice: by this page handler and by the behavior added below.
            // Code in either one must not assume it is the only reaction to a change.
            orderQtyEntry.TextChanged += OrderQtyEntry_TextChanged;
            // Only the parameter is bound here, so the return key has no command set on this
            // entry.
            orderQtyEntry.SetBinding(Entry.ReturnCommandParameterProperty, "ID");

            var textChangedBehavior = new EventToCommandBehavior
            {
                EventName = "TextChanged"
            };
            textChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.OrderQtyEntryTextChangedCommand", source: LineItemListView));
            // The "." path passes the whole row item as the command parameter, not just its ID.
            textChangedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, ".");
            orderQtyEntry.Behaviors.Add(textChangedBehavior);
            root.Children.Add(orderQtyEntry);

            //Plus button
            var plusImage = new Image
            {
                Source = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.plus64.png" }.ProvideValue(null),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(plusImage, 5);
            Grid.SetRow(plusImage, 0);
            var plusTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            plusTap.Tapped += NumberButton_Tapped;
            // PlusButtonCommand is resolved on the row item, the same as the minus command, and
            // each tap also calls NumberButton_Tapped.
            plusTap.SetBinding(TapGestureRecognizer.CommandProperty, "PlusButtonCommand");
            plusTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            plusImage.GestureRecognizers.Add(plusTap);
            root.Children.Add(plusImage);

            var separator = new BoxView
            {
                Color = Color.DarkGray,
                CornerRadius = 5
            };
            Grid.SetRow(separator, 2);
            // Row 2 is 1 high and the span starts at the default column 0, so the gray line runs
            // under all six columns.
            Grid.SetColumnSpan(separator, 6);
            root.Children.Add(separator);

            return root;
        }
    }
}
