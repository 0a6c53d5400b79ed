/*
 * Builds one row of the barcode line-item list in code and handles the row's taps and
 * quantity-entry events on the page. LoadLineItemTemplate lays out a three-row, six-column Grid
 * whose controls bind to properties of the row item. It binds the tap and entry parameters to the
 * item's ID, so the handlers can pass that ID on to commands of the page's
 * BarcodeLineItemViewModel. The handlers read the ID either from the entry's
 * ReturnCommandParameter or from the CommandParameter of the sender's first gesture recognizer.
 * The plus and minus handlers change OrderQty on the view model directly, stepping it by multiples
 * of InstructQty when that is nonzero.
 */
using BarcodeScanner.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using ExcelDataReader.Log;
using Xamarin.CommunityToolkit.UI.Views.Options;
using BarcodeScanner.Models;
using Xamarin.CommunityToolkit.Extensions;
using BarcodeScanner.Services;
using BarcodeScanner.Controls;
using BarcodeScanner.Behaviors;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeLineItemView : ContentPage
    {
        public BarcodeLineItemView()
        {
            // Loads the page's XAML; the XamlCompilation attribute on the class compiles it at
            // build time instead of parsing it at run time.
            InitializeComponent();   
        }

        /// <summary>
        /// Runs on each change to a row's order-quantity text. The row ID comes from
        /// ReturnCommandParameter, which LoadLineItemTemplate binds to the item's ID, so the value
        /// must be a boxed int or the cast throws.
        /// </summary>
        public async void OrderQtyEntry_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (sender is ExtendedEntryNumber entry)
            {
                var keyboardHelper = DependencyService.Get<IKeyboardHelper>();
                var handle = keyboardHelper.GetCurrentFocusView();
            
                int id = (int)entry.ReturnCommandParameter;
                ((BarcodeLineItemViewModel)BindingContext).OrderQtyEntryTextChangedCommand.Execute(id);
            }
        }

        /// <summary>
        /// Clears a displayed zero when the entry gains focus, so typing replaces it instead of
        /// appending to "0". Only the exact texts "0" and "0.0" are cleared.
        /// </summary>
        public void OrderQtyEntry_Focused(object sender, FocusEventArgs e)
        {

            if (sender is ExtendedEntryNumber entry)
            {
                if(entry.Text == "0" || entry.Text == "0.0")
                {
                    entry.Text = "";
                }

                entry.Unfocus();
  
            }
        }

        /// <summary>
        /// Counterpart of OrderQtyEntry_Focused: an entry left null or empty is set back to "0", so
        /// a cleared zero shows again once focus leaves.
        /// </summary>
        public void OrderQtyEntry_UnFocused(object sender, FocusEventArgs e)
        {

            if (sender is ExtendedEntryNumber entry)
            {
                if (String.IsNullOrEmpty(entry.Text))
                {
                    entry.Text = "0";
                }
            }
        }

        /// <summary>
        /// The barcode, name and info stacks of a row all use this handler. Each one holds a single
        /// TapGestureRecognizer whose CommandParameter is bound to the item's ID, which is why
        /// index 0 is read. A sender that is not a StackLayout, or whose first recognizer is not a
        /// tap recognizer, is ignored.
        /// </summary>
        public void BarcodeItem_Tapped(object sender, EventArgs e)
        {
            if (sender is StackLayout stackLayout)
            {
                if (stackLayout.GestureRecognizers[0] is TapGestureRecognizer tapGestureRecognizer)
                {
                    // The cast needs the bound ID to be a boxed int; null or any other type throws
                    // here.
                    int id = (int)tapGestureRecognizer.CommandParameter;
                    ((BarcodeLineItemViewModel)BindingContext).BarcodeItemTappedCommand.Execute(id);

                }
            }
        }

        /// <summary>
        /// Steps OrderQty up. With no instructed quantity, or with an order of zero, it adds 1.
        /// Otherwise it jumps to the next multiple of InstructQty strictly above the current order.
        /// </summary>
        public void PlusLabel_Tapped(object sender, EventArgs e)
        {
            if (sender is StackLayout stackLayout)
            {
                if (stackLayout.GestureRecognizers[0] is TapGestureRecognizer tapGestureRecognizer)
                {
                    int id = (int)tapGestureRecognizer.CommandParameter;

                    BarcodeLineItemViewModel currentBarcodeViewModel = ((BarcodeLineItemViewModel)this.BindingContext);


                    // This test keeps a zero InstructQty away from Math.DivRem, which would throw
                    // DivideByZeroException. It also sends a zero order to 1 and not straight to
                    // InstructQty.
                    if (currentBarcodeViewModel.OrderQty.Equals(0) || currentBarcodeViewModel.InstructQty.Equals(0))
                    {
                        currentBarcodeViewModel.OrderQty += 1;
                    }
                    else
                    {
                        int remainder;
                        // Both quantities are cast to int before dividing. Example: OrderQty 7
                        // with InstructQty 5 gives multiples 1 and remainder 2, so the new
                        // OrderQty is 10. OrderQty 10 gives multiples 2 and moves to 15.
                        int multiples = Math.DivRem((int)currentBarcodeViewModel.OrderQty, (int)currentBarcodeViewModel.InstructQty, out remainder);

                        int newOrderQty = (multiples + 1) * (int)currentBarcodeViewModel.InstructQty;

                        currentBarcodeViewModel.OrderQty = newOrderQty;

                    }

                }

            }
        }

        /// <summary>
        /// Steps OrderQty down, mirroring PlusLabel_Tapped: by 1 when the order is 1 or there is no
        /// instructed quantity, otherwise to the next multiple of InstructQty strictly below. An
        /// OrderQty of 0 or less matches neither branch and is left unchanged.
        /// </summary>
        public void MinusLabel_Tapped(object sender, EventArgs e)
        {
            if (sender is StackLayout stackLayout)
            {
                if (stackLayout.GestureRecognizers[0] is TapGestureRecognizer tapGestureRecognizer)
                {
                    int id = (int)tapGestureRecognizer.CommandParameter;

                    BarcodeLineItemViewModel currentBarcodeViewModel = ((BarcodeLineItemViewModel)this.BindingContext);

                    // An order of 1 goes to 0 whatever InstructQty is. The second test keeps a
                    // zero InstructQty away from Math.DivRem below.
                    if (currentBarcodeViewModel.OrderQty.Equals(1) || (currentBarcodeViewModel.InstructQty.Equals(0) && currentBarcodeViewModel.OrderQty > 1))
                    {
                        currentBarcodeViewModel.OrderQty -= 1;
                    }
                    else if (currentBarcodeViewModel.OrderQty > 1)
                    {
                        int remainder;
                        int multiples = Math.DivRem((int)currentBarcodeViewModel.OrderQty, (int)currentBarcodeViewModel.InstructQty, out remainder);

                        // An exact multiple drops one whole step, and a partial one drops to the
                        // multiple beneath. With InstructQty 5: 10 gives 2 remainder 0, so 5; 7
                        // gives 1 remainder 2, so 5; 3 gives 0 remainder 3, so 0. Any order from 2
                        // up to InstructQty therefore lands on 0.
                        int newOrderQty = (remainder == 0 ? multiples - 1 : multiples) * (int)currentBarcodeViewModel.InstructQty;

                        currentBarcodeViewModel.OrderQty = newOrderQty;

                    }
                }
            }
        }

        /// <summary>
        /// Builds the visual tree for one line item. Every binding path resolves against the row's
        /// BindingContext except the edit command and the text-changed behavior command. Those two
        /// bind through LineItemListView's BindingContext. LineItemListView is read when each
        /// Binding is created, so it has to be assigned before this runs.
        /// </summary>
        private View LoadLineItemTemplate()
        {
            var lineItemGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            // Row heights: 40 for the barcode and info line, 20 for the name line, 1 for the
            // separator.
            lineItemGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
            lineItemGrid.RowDefinitions.Add(new RowDefinition { Height = 20 });
            lineItemGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            // Columns: 0 select controls, 1 barcode text, 2 info, 3 minus, 4 quantity entry, 5
            // plus; only column 1 stretches.
            lineItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });
            lineItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            lineItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 69 });
            lineItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 25 });
            lineItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 65 });
            lineItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 25 });

            // Check box and edit button
            var selectStack = new StackLayout { Spacing = 0 };
            Grid.SetRow(selectStack, 0);
            // Spans rows 0 and 1, so the two 30-unit rows of selectGrid fill the 60 units beside
            // the barcode and name lines.
            Grid.SetRowSpan(selectStack, 2);
            Grid.SetColumn(selectStack, 0);

            var selectGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            selectGrid.RowDefinitions.Add(new RowDefinition { Height = 30 });
            selectGrid.RowDefinitions.Add(new RowDefinition { Height = 30 });

            var checkBox = new CheckBox();
            Grid.SetRow(checkBox, 0);
            Grid.SetColumn(checkBox, 0);
            // "IsChecked" is a path on the row item, so ticking the box writes straight to that
            // item.
            checkBox.SetBinding(CheckBox.IsCheckedProperty, "IsChecked");
            selectGrid.Children.Add(checkBox);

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
            // The command resolves on LineItemListView's BindingContext, while the ID parameter
            // bound next comes from the row item.
            editTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.LineItemEditCommand", source: LineItemListView));
            editTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            editImage.GestureRecognizers.Add(editTap);
            selectGrid.Children.Add(editImage);

            selectStack.Children.Add(selectGrid);
            lineItemGrid.Children.Add(selectStack);

            // Barcode, scan date and comment
            var barcodeStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };
            Grid.SetColumn(barcodeStack, 1);
            Grid.SetRow(barcodeStack, 0);
            var barcodeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // Tapped is handled in code. The ID binding on the next line is the value
            // BarcodeItem_Tapped reads back from GestureRecognizers[0]; the name and info stacks
            // repeat this pattern.
            barcodeTap.Tapped += BarcodeItem_Tapped;
            barcodeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            barcodeStack.GestureRecognizers.Add(barcodeTap);

            var barcodeLabel = new Label
            {
                FontSize = 16,
                LineBreakMode = LineBreakMode.NoWrap
            };
            barcodeLabel.SetBinding(Label.TextProperty, "Barcode");
            // The barcode label's background follows the item's DiffColor, so only the barcode
            // text is highlighted and not the whole row.
            barcodeLabel.SetBinding(VisualElement.BackgroundColorProperty, "DiffColor");
            barcodeStack.Children.Add(barcodeLabel);

            var detailGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            // A fixed 60-unit column holds the short scan date, and the comment takes the rest of
            // the width.
            detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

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
            lineItemGrid.Children.Add(barcodeStack);

            // Barcode name
            var nameStack = new StackLayout { Spacing = 0 };
            Grid.SetColumn(nameStack, 1);
            // Spans columns 1 and 2, so the name also runs underneath the info column.
            Grid.SetColumnSpan(nameStack, 2);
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
            lineItemGrid.Children.Add(nameStack);

            // Instructed quantity, location and expiry date
            var infoStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Row 0 only; the three right-aligned 11-point labels share its 40-unit height.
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

            lineItemGrid.Children.Add(infoStack);

            // Minus button
            var minusImage = new Image
            {
                Source = LoadImageResource("BarcodeScanner.Images.minus64.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(minusImage, 3);
            // The row is left at the default 0. The span of 2 lets the centred image sit across
            // both text lines.
            Grid.SetRowSpan(minusImage, 2);
            var minusTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // A tap here raises NumberButton_Tapped and also executes the MinusButtonCommand bound
            // from the row item. The plus button is wired the same way.
            minusTap.Tapped += NumberButton_Tapped;
            minusTap.SetBinding(TapGestureRecognizer.CommandProperty, "MinusButtonCommand");
            minusTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            minusImage.GestureRecognizers.Add(minusTap);
            lineItemGrid.Children.Add(minusImage);

            // Order quantity
            var orderQtyEntry = new ExtendedEntryNumber
            {
                Margin = new Thickness(0),
                BackgroundColor = Color.White,
                FontSize = 16,
                Keyboard = Keyboard.Numeric,
                IsTextPredictionEnabled = false,
                MaxLength = 6
            };
            // MaxLength 6 caps the typed quantity at six characters, and the numeric keyboard
            // limits what the user is offered.
            Grid.SetColumn(orderQtyEntry, 4);
            Grid.SetRowSpan(orderQtyEntry, 2);
            orderQtyEntry.SetBinding(Entry.TextProperty, "OrderQty");
            orderQtyEntry.Focused += OrderQtyEntry_Focused;
            orderQtyEntry.Unfocused += OrderQtyEntry_UnFocused;
            orderQtyEntry.TextChanged += OrderQtyEntry_TextChanged;
            // The ID is bound into ReturnCommandParameter so that OrderQtyEntry_TextChanged can
            // read it back from the entry.
            orderQtyEntry.SetBinding(Entry.ReturnCommandParameterProperty, "ID");

            var textChangedBehavior = new EventToCommandBehavior();
            textChangedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "TextChanged");
            // The behavior also listens for TextChanged, alongside the handler attached above. Its
            // command resolves through LineItemListView's BindingContext.
            textChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.OrderQtyEntryTextChangedCommand", source: LineItemListView));
            // "." binds the parameter to the row item itself rather than to its ID.
            textChangedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, ".");
            orderQtyEntry.Behaviors.Add(textChangedBehavior);
            lineItemGrid.Children.Add(orderQtyEntry);

            // Plus button
            var plusImage = new Image
            {
                Source = LoadImageResource("BarcodeScanner.Images.plus64.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(plusImage, 5);
            Grid.SetRowSpan(plusImage, 2);
            var plusTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            plusTap.Tapped += NumberButton_Tapped;
            plusTap.SetBinding(TapGestureRecognizer.CommandProperty, "PlusButtonCommand");
            plusTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            plusImage.GestureRecognizers.Add(plusTap);
            lineItemGrid.Children.Add(plusImage);

            // Separator
            var separator = new BoxView
            {
                Color = Color.DarkGray,
                CornerRadius = 5
            };
            Grid.SetRow(separator, 2);
            // Sits in the 1-unit third row and spans all six columns as a divider under the item.
            Grid.SetColumnSpan(separator, 6);
            lineItemGrid.Children.Add(separator);

            return lineItemGrid;
        }

        /// <summary>
        /// Turns an embedded-resource name such as "BarcodeScanner.Images.plus64.png" into an image
        /// source. It calls ImageResourceExtension.ProvideValue with no service provider and casts
        /// the result to ImageSource.
        /// </summary>
        private static ImageSource LoadImageResource(string resource)
        {
            return (ImageSource)new ImageResourceExtension { Source = resource }.ProvideValue(null);
        }


    }
}
