/*
 * Builds in code the template for one row of LineItemListView. The row is a three-row, six-column
 * grid holding a check box and edit icon, the barcode with its scan date and comment, the name,
 * the quantity, location and expiry labels, minus and plus images around a numeric order-quantity
 * entry, and a separator line. Bindings with no explicit source resolve against the row's
 * BindingContext, the list item. The edit icon and the text-changed behavior instead bind through
 * LineItemListView to commands on the list's own BindingContext. Taps on the text areas go to
 * BarcodeItem_Tapped, and taps on minus and plus go to NumberButton_Tapped. The three icons are
 * loaded from embedded resources through LoadImageResource.
 */
using BarcodeScanner.Behaviors;
using BarcodeScanner.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    public partial class BarcodeLineItemBLEPage : ContentPage
    {
        // Layout of one line item in LineItemListView.
        private View CreateLineItemView()
        {
            // Spacing, padding and margin are all zero, so the row's size comes only from the row
            // heights and column widths added below.
            var itemGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            // Row 0 is 40 high and holds the barcode, info, buttons and entry. Row 1 is 20 high
            // and holds the name, and row 2 is a 1-unit-high strip for the separator.
            itemGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
            itemGrid.RowDefinitions.Add(new RowDefinition { Height = 20 });
            itemGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            // Column 0 holds the select area, 1 the barcode, 2 the info labels, 3 the minus image,
            // 4 the entry and 5 the plus image. The fixed columns total 214, so on a row 360 wide
            // the star column gets 146.
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 69 });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 25 });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 65 });
            itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 25 });

            // Check box and edit button
            var selectStack = new StackLayout { Spacing = 0 };
            // The select stack spans rows 0 and 1, so it has the 60 units made of 40 plus 20.
            Grid.SetRow(selectStack, 0);
            Grid.SetRowSpan(selectStack, 2);
            Grid.SetColumn(selectStack, 0);

            var selectGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            // Two 30-high rows also add up to 60, which puts the check box on top and the edit
            // icon below within the spanned height.
            selectGrid.RowDefinitions.Add(new RowDefinition { Height = 30 });
            selectGrid.RowDefinitions.Add(new RowDefinition { Height = 30 });

            var selectCheckBox = new CheckBox();
            Grid.SetRow(selectCheckBox, 0);
            Grid.SetColumn(selectCheckBox, 0);
            selectCheckBox.SetBinding(CheckBox.IsCheckedProperty, "IsChecked");
            selectGrid.Children.Add(selectCheckBox);

            var editImage = new Image
            {
                Source = LoadImageResource("BarcodeScanner.Images.pencil64.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(editImage, 1);
            Grid.SetColumn(editImage, 0);
            var editTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The explicit source makes the path resolve on LineItemListView's BindingContext
            // rather than on the row item, because the edit command lives there. The item's ID
            // becomes the parameter.
            editTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.LineItemEditCommand", source: LineItemListView));
            editTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            editImage.GestureRecognizers.Add(editTap);
            selectGrid.Children.Add(editImage);

            selectStack.Children.Add(selectGrid);
            itemGrid.Children.Add(selectStack);

            // Barcode, scan date and comment
            var barcodeStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };
            Grid.SetColumn(barcodeStack, 1);
            Grid.SetRow(barcodeStack, 0);
            var barcodeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // No Command is bound here, so the tap reaches only BarcodeItem_Tapped. The ID bound
            // as CommandParameter arrives in the TappedEventArgs.Parameter of that handler.
            barcodeTap.Tapped += BarcodeItem_Tapped;
            barcodeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            barcodeStack.GestureRecognizers.Add(barcodeTap);

            var barcodeLabel = new Label
            {
                FontSize = 16,
                LineBreakMode = LineBreakMode.NoWrap
            };
            barcodeLabel.SetBinding(Label.TextProperty, "Barcode");
            // The barcode label's background follows the item's DiffColor, so the highlight
            // changes whenever that property reports a change.
            barcodeLabel.SetBinding(VisualElement.BackgroundColorProperty, "DiffColor");
            barcodeStack.Children.Add(barcodeLabel);

            // EndAndExpand pushes the date and comment line to the bottom of the 40-high row 0,
            // beneath the barcode label.
            var dateCommentGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            // The scan date gets a fixed 60 units, and the comment takes the rest without
            // wrapping.
            dateCommentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            dateCommentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var scanDateLabel = new Label { FontSize = 13 };
            Grid.SetColumn(scanDateLabel, 0);
            scanDateLabel.SetBinding(Label.TextProperty, "ScanDateShort");
            dateCommentGrid.Children.Add(scanDateLabel);

            var commentLabel = new Label
            {
                FontSize = 13,
                LineBreakMode = LineBreakMode.NoWrap
            };
            Grid.SetColumn(commentLabel, 1);
            commentLabel.SetBinding(Label.TextProperty, "Comment");
            dateCommentGrid.Children.Add(commentLabel);

            barcodeStack.Children.Add(dateCommentGrid);
            itemGrid.Children.Add(barcodeStack);

            // Barcode name
            var nameStack = new StackLayout { Spacing = 0 };
            // The name starts in column 1 and spans five columns, through column 5. It therefore
            // covers the full row width except the select column, in row 1.
            Grid.SetColumn(nameStack, 1);
            Grid.SetColumnSpan(nameStack, 5);
            Grid.SetRow(nameStack, 1);
            // This recognizer uses the same handler and ID parameter as the barcode area, so a tap
            // on the name acts like a tap on the barcode.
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
            itemGrid.Children.Add(nameStack);

            // Instructed quantity, location and expiry date
            var infoStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The three 11-point, right-aligned labels below share the 69-wide column 2 within the
            // 40-high row 0.
            Grid.SetColumn(infoStack, 2);
            Grid.SetRow(infoStack, 0);
            var infoTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            infoTap.Tapped += BarcodeItem_Tapped;
            infoTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            infoStack.GestureRecognizers.Add(infoTap);

            var instructQtyLabel = new Label
            {
                FontSize = 11,
                HorizontalTextAlignment = TextAlignment.End
            };
            instructQtyLabel.SetBinding(Label.TextProperty, "InstructQtyDisplay");
            infoStack.Children.Add(instructQtyLabel);

            var locationLabel = new Label
            {
                FontSize = 11,
                HorizontalTextAlignment = TextAlignment.End
            };
            locationLabel.SetBinding(Label.TextProperty, "Location");
            infoStack.Children.Add(locationLabel);

            var expiryDateLabel = new Label
            {
                FontSize = 11,
                HorizontalTextAlignment = TextAlignment.End
            };
            expiryDateLabel.SetBinding(Label.TextProperty, "ExpiryDate");
            infoStack.Children.Add(expiryDateLabel);

            itemGrid.Children.Add(infoStack);

            // Minus button
            var minusImage = new Image
            {
                Source = LoadImageResource("BarcodeScanner.Images.minus64.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(minusImage, 3);
            Grid.SetRow(minusImage, 0);
            var minusTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // A tap raises NumberButton_Tapped and also executes the bound MinusButtonCommand.
            // Both receive the item's ID.
            minusTap.Tapped += NumberButton_Tapped;
            // With no source given, this command path resolves on the row item. ProductListItem
            // supplies this command from its constructor.
            minusTap.SetBinding(TapGestureRecognizer.CommandProperty, "MinusButtonCommand");
            minusTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            minusImage.GestureRecognizers.Add(minusTap);
            itemGrid.Children.Add(minusImage);

            // Order quantity
            var orderQtyEntry = new ExtendedEntryNumber
            {
                StyleId = "OrderQtyEntry",
                Margin = new Thickness(0),
                BackgroundColor = Color.White,
                FontSize = 16,
                Keyboard = Keyboard.Numeric,
                IsTextPredictionEnabled = false,
                MaxLength = 6
            };
            Grid.SetColumn(orderQtyEntry, 4);
            Grid.SetRow(orderQtyEntry, 0);
            // Entry.Text binds two-way by default, so typed text is written back to the item's
            // OrderQty.
            orderQtyEntry.SetBinding(Entry.TextProperty, "OrderQty");
            orderQtyEntry.Focused += OrderQtyEntry_Focused;
            orderQtyEntry.Unfocused += OrderQtyEntry_UnFocused;
            // Text changes are handled twice: once by the page's OrderQtyEntry_TextChanged
            // handler, and once by the behavior below, which forwards them to the list-level
            // command.
            orderQtyEntry.TextChanged += OrderQtyEntry_TextChanged;
            orderQtyEntry.SetBinding(Entry.ReturnCommandParameterProperty, "ID");

            var textChangedBehavior = new EventToCommandBehavior();
            textChangedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "TextChanged");
            textChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.OrderQtyEntryTextChangedCommand", source: LineItemListView));
            // The "." path passes the whole row item as the parameter, not its ID as the other
            // bindings do.
            textChangedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, ".");
            orderQtyEntry.Behaviors.Add(textChangedBehavior);
            itemGrid.Children.Add(orderQtyEntry);

            // Plus button
            var plusImage = new Image
            {
                Source = LoadImageResource("BarcodeScanner.Images.plus64.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(plusImage, 5);
            Grid.SetRow(plusImage, 0);
            var plusTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // NumberButton_Tapped is shared with the minus image, and here the bound command is
            // PlusButtonCommand.
            plusTap.Tapped += NumberButton_Tapped;
            plusTap.SetBinding(TapGestureRecognizer.CommandProperty, "PlusButtonCommand");
            plusTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            plusImage.GestureRecognizers.Add(plusTap);
            itemGrid.Children.Add(plusImage);

            // Separator line
            var separator = new BoxView
            {
                Color = Color.DarkGray,
                CornerRadius = 5
            };
            // The separator starts at the default column 0 and spans all six columns in the 1-high
            // row 2. CornerRadius rounds its ends.
            Grid.SetRow(separator, 2);
            Grid.SetColumnSpan(separator, 6);
            itemGrid.Children.Add(separator);

            return itemGrid;
        }

        /// <summary>
        /// Resource names are embedded-resource paths such as "BarcodeScanner.Images.plus64.png".
        /// The markup extension is used outside XAML by calling ProvideValue with a null service
        /// provider and casting the result to ImageSource.
        /// </summary>
        private static ImageSource LoadImageResource(string resourceName)
        {
            return (ImageSource)new ImageResourceExtension { Source = resourceName }.ProvideValue(null);
        }
    }
}
