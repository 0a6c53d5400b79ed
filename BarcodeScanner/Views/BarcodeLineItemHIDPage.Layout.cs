/*
 * Builds the whole page in code, with a new view model as binding context, so every string path
 * below resolves against it. Rows come from a template selector, the toolbar items and Sort button
 * call view model commands, and the iOS and Android entries both bind NewProduct, each shown only
 * on its own platform.
 */
using BarcodeScanner.Controls;
using BarcodeScanner.Models;
using BarcodeScanner.ViewModels;
using NPOI.SS.Formula;
using Syncfusion.XForms.TextInputLayout;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.KeyboardHelper;


namespace BarcodeScanner.Views
{
    public partial class BarcodeLineItemHIDPage : ContentPage
    {
        private BarcodeLineItemHIDPage LineItemListView;
        private BarcodeLineItemHIDViewModel vm;
        private Grid mainGrid;
        private CollectionView collection;
        private Entry txtNewProductIOS;
        private ExtendedEntryBarcodeScan txtNewProductAndroid;

        private void InitializeComponent()
        {
            LineItemListView = this;
            vm = new BarcodeLineItemHIDViewModel();

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            this.SetBinding(TitleProperty, "PageTitle");
            BindingContext = vm;

            // Resources
            var normalState = new VisualState { Name = "Normal" };
            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.LightSkyBlue });
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(normalState);
            commonStates.States.Add(selectedState);
            var stateGroups = new VisualStateGroupList();
            stateGroups.Add(commonStates);
            var gridStyle = new Style(typeof(Grid));
            gridStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = stateGroups });
            Resources.Add(gridStyle);

            var defaultTemplate = new DataTemplate(new DefaultTemplateLoader { root = this }.LoadDataTemplate);
            Resources.Add("DefaultTemplate", defaultTemplate);
            var oneTemplate = new DataTemplate(new OneTemplateLoader { root = this }.LoadDataTemplate);
            Resources.Add("OneTemplate", oneTemplate);

            var itemDataSelector = new ItemDataTemplateSelector
            {
                DefaultTemplate = defaultTemplate,
                OneTemplate = oneTemplate
            };
            Resources.Add("ItemDataSelector", itemDataSelector);

            // Toolbar
            AddToolbarItem(0, "BarcodeScanner.Images.send64.png", "SendToPCCommand");
            AddToolbarItem(1, "BarcodeScanner.Images.import64.png", "ImportToExcelCommand");
            AddToolbarItem(2, "BarcodeScanner.Images.export64.png", "ExportToExcelCommand");
            AddToolbarItem(3, "BarcodeScanner.Images.trash64.png", "LineItemDeleteCommand");

            // Main grid
            mainGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });

            collection = new CollectionView { SelectionMode = SelectionMode.Single };
            Grid.SetRow(collection, 0);
            collection.SetBinding(ItemsView.EmptyViewProperty, Translate("BodyEmptyView"));
            collection.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding("SelectedItem", BindingMode.TwoWay));
            collection.SetBinding(ItemsView.ItemsSourceProperty, new Binding("SearchResult", BindingMode.TwoWay));
            collection.ItemTemplate = itemDataSelector;
            mainGrid.Children.Add(collection);

            // Input row
            var inputGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 10,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            Grid.SetRow(inputGrid, 1);
            inputGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            inputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            inputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            inputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            var sortButton = new Button
            {
                Text = "Sort",
                TextTransform = TextTransform.None,
                CornerRadius = 5
            };
            Grid.SetColumn(sortButton, 0);
            sortButton.SetBinding(Button.CommandProperty, "ScanListSortCommand");
            inputGrid.Children.Add(sortButton);

            // iOS input
            var iosStack = new StackLayout { IsVisible = Device.RuntimePlatform == Device.iOS };
            Grid.SetColumn(iosStack, 1);
            var iosInputLayout = new SfTextInputLayout();
            iosInputLayout.SetBinding(SfTextInputLayout.HintProperty, Translate("NewLineInput"));
            iosInputLayout.SetValue(SfTextInputLayout.ContainerTypeProperty, ContainerType.Filled);

            txtNewProductIOS = new Entry
            {
                StyleId = "txtNewProductIOS",
                IsSpellCheckEnabled = false,
                IsTextPredictionEnabled = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                ReturnType = ReturnType.Done
            };
            txtNewProductIOS.SetBinding(Entry.TextProperty, "NewProduct");
            txtNewProductIOS.SetBinding(VisualElement.IsEnabledProperty, "IsControlEnable");
            txtNewProductIOS.SetBinding(KeyboardEffect.EnableKeyboardProperty, "IsEnableKeyboard");
            txtNewProductIOS.SetValue(KeyboardEffect.RequestFocusProperty, true);
            txtNewProductIOS.SetBinding(Entry.ReturnCommandProperty, "NewProductCompletedCommand");
            txtNewProductIOS.ReturnCommandParameter = txtNewProductIOS;
            txtNewProductIOS.Effects.Add(new KeyboardEnableEffect());
            iosInputLayout.InputView = txtNewProductIOS;
            iosStack.Children.Add(iosInputLayout);
            inputGrid.Children.Add(iosStack);

            // Android input
            var androidStack = new StackLayout { IsVisible = Device.RuntimePlatform == Device.Android };
            Grid.SetColumn(androidStack, 1);
            var androidInputLayout = new SfTextInputLayout();
            androidInputLayout.SetBinding(SfTextInputLayout.HintProperty, Translate("NewLineInput"));
            androidInputLayout.SetValue(SfTextInputLayout.ContainerTypeProperty, ContainerType.Filled);

            txtNewProductAndroid = new ExtendedEntryBarcodeScan
            {
                StyleId = "txtNewProductAndroid",
                IsSpellCheckEnabled = false,
                IsTextPredictionEnabled = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                ReturnType = ReturnType.Done
            };
            txtNewProductAndroid.SetBinding(Entry.TextProperty, "NewProduct");
            txtNewProductAndroid.SetValue(ExtendedEntryBarcodeScan.ShowVirtualKeyboardOnFocusProperty, false);
            txtNewProductAndroid.SetBinding(VisualElement.IsEnabledProperty, "IsControlEnable");
            txtNewProductAndroid.SetBinding(Entry.ReturnCommandProperty, "NewProductCompletedCommand");
            txtNewProductAndroid.ReturnCommandParameter = txtNewProductAndroid;
            txtNewProductAndroid.Focused += txtNewProductAndroid_Focused;
            androidInputLayout.InputView = txtNewProductAndroid;
            androidStack.Children.Add(androidInputLayout);
            inputGrid.Children.Add(androidStack);

            // Keyboard toggle
            var keyboardImage = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                Source = LoadImage("BarcodeScanner.Images.keyboard64.png"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 32
            };
            Grid.SetColumn(keyboardImage, 2);
            var keyboardTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            keyboardTap.Tapped += TapGestureRecognizer_Tapped;
            keyboardImage.GestureRecognizers.Add(keyboardTap);
            inputGrid.Children.Add(keyboardImage);

            mainGrid.Children.Add(inputGrid);

            // Busy indicator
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

            // The row templates look the page up by name.
            Xamarin.Forms.Internals.INameScope nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("LineItemListView", this);

            Content = mainGrid;
        }

        private void AddToolbarItem(int priority, string icon, string commandPath)
        {
            var item = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = priority,
                IconImageSource = LoadImage(icon)
            };
            // The path resolves against the view model, so a misspelled command name leaves the
            // icon doing nothing, with no error.
            item.SetBinding(MenuItem.CommandProperty, commandPath);
            ToolbarItems.Add(item);
        }

        private static ImageSource LoadImage(string source)
        {
            return (ImageSource)new ImageResourceExtension { Source = source }.ProvideValue(null);
        }

        private static BindingBase Translate(string key)
        {
            return ((IMarkupExtension<BindingBase>)new Xamarin.CommunityToolkit.Extensions.TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
