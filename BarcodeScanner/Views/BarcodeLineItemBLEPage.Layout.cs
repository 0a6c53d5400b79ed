/*
 * Builds the page entirely in code, binding it to a new view model whose commands drive the
 * toolbar, sort, and Bluetooth buttons, and whose properties feed the list, scanner labels, and
 * busy indicator.
 */
using System;
using BarcodeScanner.Controls;
using BarcodeScanner.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    public partial class BarcodeLineItemBLEPage : ContentPage
    {
        /// <summary>
        /// Holds the page itself; row bindings use it as their source to reach view-model commands
        /// from inside an item's binding context.
        /// </summary>
        private BarcodeLineItemBLEPage LineItemListView;
        /// <summary>
        /// Set as BindingContext once, so every page-level binding path resolves against this
        /// instance.
        /// </summary>
        private BarcodeLineItemBLEViewModel vm;
        private Grid mainGrid;
        private CollectionView collection;
        private CheckBox AutoConnect;

        public BarcodeLineItemBLEPage()
        {
            // Builds the whole layout; the fields stay null until it returns.
            InitializeComponent();
        }

        /// <summary>
        /// Named elements are registered in the page's name scope only after they are built, so
        /// name lookups return these exact instances.
        /// </summary>
        private void InitializeComponent()
        {
            LineItemListView = this;
            if (StyleId == null)
            {
                StyleId = "LineItemListView";
            }
            vm = new BarcodeLineItemBLEViewModel();

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            this.SetBinding(TitleProperty, "PageTitle");
            BindingContext = vm;

            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(new VisualState { Name = "Normal" });
            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.LightSkyBlue });
            commonStates.States.Add(selectedState);
            var gridStyle = new Style(typeof(Grid));
            gridStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = new VisualStateGroupList { commonStates } });
            Resources.Add(gridStyle);

            var defaultTemplateLoader = new DefaultTemplateLoader { root = this };
            var defaultTemplate = new DataTemplate(defaultTemplateLoader.LoadDataTemplate);
            defaultTemplateLoader.parentValues = new object[] { defaultTemplate, this };
            Resources.Add("DefaultTemplate", defaultTemplate);

            var oneTemplateLoader = new OneTemplateLoader { root = this };
            var oneTemplate = new DataTemplate(oneTemplateLoader.LoadDataTemplate);
            oneTemplateLoader.parentValues = new object[] { oneTemplate, this };
            Resources.Add("OneTemplate", oneTemplate);

            var itemDataSelector = new ItemDataTemplateSelector
            {
                DefaultTemplate = defaultTemplate,
                OneTemplate = oneTemplate
            };
            Resources.Add("ItemDataSelector", itemDataSelector);

            var sendItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 0,
                IconImageSource = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.send64.png" }.ProvideValue(null)
            };
            sendItem.SetBinding(MenuItem.CommandProperty, "SendToPCCommand");
            ToolbarItems.Add(sendItem);

            var importItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 1,
                IconImageSource = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.import64.png" }.ProvideValue(null)
            };
            importItem.SetBinding(MenuItem.CommandProperty, "ImportToExcelCommand");
            ToolbarItems.Add(importItem);

            var exportItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 2,
                IconImageSource = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.export64.png" }.ProvideValue(null)
            };
            exportItem.SetBinding(MenuItem.CommandProperty, "ExportToExcelCommand");
            ToolbarItems.Add(exportItem);

            var deleteItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 3,
                IconImageSource = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.trash64.png" }.ProvideValue(null)
            };
            deleteItem.SetBinding(MenuItem.CommandProperty, "LineItemDeleteCommand");
            ToolbarItems.Add(deleteItem);

            mainGrid = new Grid
            {
                StyleId = "mainGrid",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            collection = new CollectionView
            {
                StyleId = "collection",
                SelectionMode = SelectionMode.Single,
                ItemTemplate = itemDataSelector
            };
            Grid.SetRow(collection, 0);
            collection.SetBinding(ItemsView.EmptyViewProperty, ((IMarkupExtension<BindingBase>)new Xamarin.CommunityToolkit.Extensions.TranslateExtension { Text = "BodyEmptyView" }).ProvideValue(null));
            collection.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedItem", BindingMode.TwoWay);
            collection.SetBinding(ItemsView.ItemsSourceProperty, "SearchResult", BindingMode.TwoWay);
            mainGrid.Children.Add(collection);

            var bottomGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 10,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            Grid.SetRow(bottomGrid, 1);
            bottomGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

            var sortButton = new Button
            {
                Text = "Sort",
                TextTransform = TextTransform.None,
                CornerRadius = 5
            };
            Grid.SetColumn(sortButton, 0);
            sortButton.SetBinding(Button.CommandProperty, "ScanListSortCommand");
            bottomGrid.Children.Add(sortButton);

            var scannerGrid = new Grid();
            Grid.SetColumn(scannerGrid, 1);
            var scannerStack = new StackLayout { Orientation = StackOrientation.Vertical };

            var scannerNameLabel = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            scannerNameLabel.SetBinding(Label.TextProperty, "BleLastName");
            scannerNameLabel.SetBinding(VisualElement.IsEnabledProperty, "IsControlEnable");
            var scannerTypeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            scannerTypeTap.SetBinding(TapGestureRecognizer.CommandProperty, "BleScannerTypeCommand");
            scannerNameLabel.GestureRecognizers.Add(scannerTypeTap);
            scannerStack.Children.Add(scannerNameLabel);

            var bluetoothStateLabel = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            bluetoothStateLabel.SetBinding(Label.TextProperty, "BluetoothLeState");
            scannerStack.Children.Add(bluetoothStateLabel);

            scannerGrid.Children.Add(scannerStack);
            bottomGrid.Children.Add(scannerGrid);

            var autoConnectGrid = new Grid();
            Grid.SetColumn(autoConnectGrid, 2);
            var autoConnectStack = new StackLayout { Orientation = StackOrientation.Horizontal };

            AutoConnect = new CheckBox
            {
                StyleId = "AutoConnect",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            AutoConnect.CheckedChanged += AutoConnect_CheckedChanged;
            autoConnectStack.Children.Add(AutoConnect);

            var autoConnectLabel = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            autoConnectLabel.SetBinding(Label.TextProperty, ((IMarkupExtension<BindingBase>)new Xamarin.CommunityToolkit.Extensions.TranslateExtension { Text = "AutoConnect" }).ProvideValue(null));
            autoConnectStack.Children.Add(autoConnectLabel);

            autoConnectGrid.Children.Add(autoConnectStack);
            bottomGrid.Children.Add(autoConnectGrid);

            var bluetoothSearchButton = new ImageButton
            {
                BackgroundColor = Color.White,
                Source = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.bluetooth64.png" }.ProvideValue(null),
                Aspect = Aspect.AspectFit
            };
            Grid.SetColumn(bluetoothSearchButton, 3);
            bluetoothSearchButton.SetBinding(ImageButton.CommandProperty, "BluetothScannerSearchCommand");
            bottomGrid.Children.Add(bluetoothSearchButton);

            mainGrid.Children.Add(bottomGrid);

            var busyIndicator = new ActivityIndicator
            {
                Color = Color.Red,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(busyIndicator, 0);
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            mainGrid.Children.Add(busyIndicator);

            Xamarin.Forms.Internals.INameScope nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("LineItemListView", this);
            nameScope.RegisterName("vm", vm);
            nameScope.RegisterName("mainGrid", mainGrid);
            nameScope.RegisterName("collection", collection);
            nameScope.RegisterName("AutoConnect", AutoConnect);

            Content = mainGrid;
        }
    }
}
