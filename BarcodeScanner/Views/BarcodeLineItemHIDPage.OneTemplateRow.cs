/*
 * Builds, in code, the visual tree for one line-item row: a grid of three rows and six columns
 * whose labels, tick box and quantity entry are bound to properties of the row's item. Each call
 * makes a new tree with its own name scope, so many rows can exist at once. Taps and text edits
 * are sent two ways: to handlers reached through root, and to commands, either on the row item or
 * on the binding context of the element named LineItemListView. The method returns the finished
 * grid as an object, in the form a template loader expects.
 */
using System;
using BarcodeScanner.Behaviors;
using BarcodeScanner.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views {
    public partial class BarcodeLineItemHIDPage : ContentPage {

        private sealed partial class OneTemplateRow {

            /// <summary>
            /// Every call creates fresh controls, so no row shares a view with another. Only the
            /// handlers and command sources reached through root are shared between rows.
            /// </summary>
            internal object LoadDataTemplate() {
                // The entry is created first so it can be registered in the name scope before the
                // layout code places it.
                var orderQtyEntry = new ExtendedEntryNumber();

                var grid = new Grid();
                // A new scope per row lets each row register the same name, OrderQtyEntry, without
                // clashing with the other rows.
                var nameScope = new NameScope();
                NameScope.SetNameScope(grid, nameScope);
                ((INameScope)nameScope).RegisterName("OrderQtyEntry", orderQtyEntry);
                // The name is copied into StyleId only when StyleId is unset, so a value that is
                // already there is kept.
                if (orderQtyEntry.StyleId == null) {
                    orderQtyEntry.StyleId = "OrderQtyEntry";
                }

                grid.RowSpacing = 0;
                grid.ColumnSpacing = 0;
                grid.Padding = new Thickness(0);
                grid.Margin = new Thickness(0);
                // Row heights are 40, 20 and 1, so each row is 61 units tall. The third row exists
                // only for the separator line.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                // The fixed columns add up to 30+69+25+65+25 = 214. On a row 360 units wide, the
                // star column gets the remaining 146.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(69) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(65) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25) });

                // Selection tick box and edit icon
                var editStack = new StackLayout();
                Grid.SetRow(editStack, 0);
                // Spanning rows 0 and 1 gives 60 units, which matches the two 30-unit rows of
                // editGrid below.
                Grid.SetRowSpan(editStack, 2);
                Grid.SetColumn(editStack, 0);
                editStack.Spacing = 0;

                var editGrid = new Grid();
                editGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                editGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                editGrid.ColumnSpacing = 0;
                editGrid.RowSpacing = 0;
                editGrid.Padding = new Thickness(0);
                editGrid.Margin = new Thickness(0);

                var checkBox = new CheckBox();
                Grid.SetRow(checkBox, 0);
                Grid.SetColumn(checkBox, 0);
                // Binding paths are resolved against the row's item, so the item must expose
                // IsChecked.
                checkBox.SetBinding(CheckBox.IsCheckedProperty, "IsChecked");
                editGrid.Children.Add(checkBox);

                var editImage = new Image();
                Grid.SetRow(editImage, 1);
                Grid.SetColumn(editImage, 0);
                editImage.Source = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.pencil64.png" }.ProvideValue(null);
                editImage.Aspect = Aspect.AspectFit;
                editImage.VerticalOptions = LayoutOptions.Center;
                editImage.HorizontalOptions = LayoutOptions.Center;

                var editTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The row's own binding context is the item, so the edit command is taken from the
                // list view's binding context instead. An element named LineItemListView must be
                // findable from root for this binding to work.
                editTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.LineItemEditCommand", source: root.FindByName("LineItemListView")));
                // The item's ID is passed to the command, so the handler knows which line was
                // chosen.
                editTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
                editImage.GestureRecognizers.Add(editTap);
                editGrid.Children.Add(editImage);

                editStack.Children.Add(editGrid);
                grid.Children.Add(editStack);

                // Barcode, scan date and comment
                var barcodeStack = new StackLayout();
                barcodeStack.Orientation = StackOrientation.Vertical;
                Grid.SetColumn(barcodeStack, 1);
                Grid.SetRow(barcodeStack, 0);
                barcodeStack.Spacing = 0;

                var barcodeTap = new TapGestureRecognizer();
                // The barcode, name and quantity areas all attach the same Tapped handler, so a
                // tap on any of them is handled the same way.
                barcodeTap.Tapped += root.BarcodeItem_Tapped;
                barcodeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
                barcodeTap.NumberOfTapsRequired = 1;
                barcodeStack.GestureRecognizers.Add(barcodeTap);

                var barcodeLabel = new Label();
                barcodeLabel.SetBinding(Label.TextProperty, "Barcode");
                barcodeLabel.FontSize = 16;
                barcodeLabel.LineBreakMode = LineBreakMode.NoWrap;
                // The label's background follows the item's DiffColor, which highlights this row's
                // barcode on its own.
                barcodeLabel.SetBinding(VisualElement.BackgroundColorProperty, "DiffColor");
                barcodeStack.Children.Add(barcodeLabel);

                var infoGrid = new Grid();
                infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                infoGrid.RowSpacing = 0;
                infoGrid.ColumnSpacing = 0;
                infoGrid.Padding = new Thickness(0);
                infoGrid.Margin = new Thickness(0);
                // EndAndExpand pushes the date and comment line to the bottom of the 40-unit first
                // row, below the barcode.
                infoGrid.VerticalOptions = LayoutOptions.EndAndExpand;

                var scanDateLabel = new Label();
                Grid.SetColumn(scanDateLabel, 0);
                scanDateLabel.SetBinding(Label.TextProperty, "ScanDateShort");
                scanDateLabel.FontSize = 13;
                infoGrid.Children.Add(scanDateLabel);

                var commentLabel = new Label();
                Grid.SetColumn(commentLabel, 1);
                commentLabel.SetBinding(Label.TextProperty, "Comment");
                commentLabel.FontSize = 13;
                commentLabel.LineBreakMode = LineBreakMode.NoWrap;
                infoGrid.Children.Add(commentLabel);

                barcodeStack.Children.Add(infoGrid);
                grid.Children.Add(barcodeStack);

                // Product name
                var nameStack = new StackLayout();
                Grid.SetColumn(nameStack, 1);
                // The name starts in column 1 and spans columns 1 and 2, so a long product name
                // can run under the quantity column in the 20-unit second row.
                Grid.SetColumnSpan(nameStack, 2);
                Grid.SetRow(nameStack, 1);
                nameStack.Spacing = 0;

                var nameTap = new TapGestureRecognizer();
                nameTap.Tapped += root.BarcodeItem_Tapped;
                nameTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
                nameTap.NumberOfTapsRequired = 1;
                nameStack.GestureRecognizers.Add(nameTap);

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, "BarcodeName");
                nameLabel.FontSize = 14;
                nameLabel.LineBreakMode = LineBreakMode.NoWrap;
                nameLabel.VerticalOptions = LayoutOptions.EndAndExpand;
                nameStack.Children.Add(nameLabel);

                grid.Children.Add(nameStack);

                // Instructed quantity, location and expiry date
                var qtyStack = new StackLayout();
                Grid.SetColumn(qtyStack, 2);
                Grid.SetRow(qtyStack, 0);
                qtyStack.Orientation = StackOrientation.Vertical;
                qtyStack.Spacing = 0;
                qtyStack.VerticalOptions = LayoutOptions.FillAndExpand;

                var qtyTap = new TapGestureRecognizer();
                qtyTap.Tapped += root.BarcodeItem_Tapped;
                qtyTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
                qtyTap.NumberOfTapsRequired = 1;
                qtyStack.GestureRecognizers.Add(qtyTap);

                var instructQtyLabel = new Label();
                // The binding is OneWay, so the instructed quantity can only be shown here, never
                // edited.
                instructQtyLabel.SetBinding(Label.TextProperty, "InstructQtyDisplay", BindingMode.OneWay);
                instructQtyLabel.FontSize = 11;
                instructQtyLabel.HorizontalTextAlignment = TextAlignment.End;
                qtyStack.Children.Add(instructQtyLabel);

                var locationLabel = new Label();
                locationLabel.SetBinding(Label.TextProperty, "Location");
                locationLabel.FontSize = 11;
                locationLabel.HorizontalTextAlignment = TextAlignment.End;
                qtyStack.Children.Add(locationLabel);

                var expiryDateLabel = new Label();
                expiryDateLabel.SetBinding(Label.TextProperty, "ExpiryDate");
                expiryDateLabel.FontSize = 11;
                expiryDateLabel.HorizontalTextAlignment = TextAlignment.End;
                qtyStack.Children.Add(expiryDateLabel);

                grid.Children.Add(qtyStack);

                // Minus button
                var minusImage = new Image();
                Grid.SetColumn(minusImage, 3);
                // The row span with no row set places the button in rows 0 and 1, centred over the
                // 60 units next to the entry.
                Grid.SetRowSpan(minusImage, 2);
                minusImage.Source = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.minus64.png" }.ProvideValue(null);
                minusImage.Aspect = Aspect.AspectFit;
                minusImage.VerticalOptions = LayoutOptions.Center;

                var minusTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The minus tap both raises root's NumberButton_Tapped and runs the item's
                // MinusButtonCommand. Both are wired, so both run on each tap.
                minusTap.Tapped += root.NumberButton_Tapped;
                // Unlike the edit command, this path is resolved on the row item itself, not on
                // the list's binding context.
                minusTap.SetBinding(TapGestureRecognizer.CommandProperty, "MinusButtonCommand");
                minusTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
                minusImage.GestureRecognizers.Add(minusTap);
                grid.Children.Add(minusImage);

                // Order quantity entry
                Grid.SetColumn(orderQtyEntry, 4);
                Grid.SetRowSpan(orderQtyEntry, 2);
                orderQtyEntry.Margin = new Thickness(0);
                // Entry.Text binds two-way by default, so typed quantities are written back to the
                // item's OrderQty.
                orderQtyEntry.SetBinding(Entry.TextProperty, "OrderQty");
                orderQtyEntry.BackgroundColor = Color.White;
                orderQtyEntry.FontSize = 16;
                orderQtyEntry.Keyboard = Keyboard.Numeric;
                orderQtyEntry.IsTextPredictionEnabled = false;
                // Six characters cap the typed quantity at 999999.
                orderQtyEntry.MaxLength = 6;
                // Focus, unfocus and text-change events go to root's handlers. The TextChanged
                // event is also forwarded to a command below, so both run on every change.
                orderQtyEntry.Focused += root.OrderQtyEntry_Focused;
                orderQtyEntry.Unfocused += root.OrderQtyEntry_UnFocused;
                orderQtyEntry.TextChanged += root.OrderQtyEntry_TextChanged;
                // No ReturnCommand is bound here; only the parameter is set, to the item's ID.
                orderQtyEntry.SetBinding(Entry.ReturnCommandParameterProperty, "ID");

                var textChangedBehavior = new EventToCommandBehavior();
                // The behavior listens for the entry's TextChanged event by name and runs the
                // bound command each time it fires.
                textChangedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "TextChanged");
                // As with the edit command, the command comes from the list view's binding
                // context.
                textChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.OrderQtyEntryTextChangedCommand", source: root.FindByName("LineItemListView")));
                // The path "." binds the parameter to the whole row item, not just its ID.
                textChangedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, ".");
                orderQtyEntry.Behaviors.Add(textChangedBehavior);
                grid.Children.Add(orderQtyEntry);

                // Plus button
                var plusImage = new Image();
                Grid.SetColumn(plusImage, 5);
                Grid.SetRowSpan(plusImage, 2);
                plusImage.Source = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.plus64.png" }.ProvideValue(null);
                plusImage.Aspect = Aspect.AspectFit;
                plusImage.VerticalOptions = LayoutOptions.Center;

                var plusTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The plus button mirrors the minus button: the same Tapped handler, with
                // PlusButtonCommand taken from the row item.
                plusTap.Tapped += root.NumberButton_Tapped;
                plusTap.SetBinding(TapGestureRecognizer.CommandProperty, "PlusButtonCommand");
                plusTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
                plusImage.GestureRecognizers.Add(plusTap);
                grid.Children.Add(plusImage);

                // Separator line
                var separator = new BoxView();
                Grid.SetRow(separator, 2);
                // Spanning all six columns in the 1-unit third row draws a full-width dividing
                // line under each row.
                Grid.SetColumnSpan(separator, 6);
                separator.Color = Color.DarkGray;
                separator.CornerRadius = new CornerRadius(5);
                grid.Children.Add(separator);

                // The grid is the root of the row's tree and carries the name scope set up above.
                return grid;
            }
        }
    }
}
