/*
 * Builds the payment team page's layout in code: a scrolling grid whose middle column holds four
 * framed team plans, a description box, a restore link and legal links, with a busy spinner laid
 * over them. The controls bind by property path to the page's PaymentTeamViewModel, which supplies
 * texts, visibility, enabled state and the purchase and tap commands. CreateTeamPlan and
 * CreateFrameRow each return a framed grid placed in a given row of the outer grid. Translate
 * turns a key into a text binding that several helpers share.
 */
using BarcodeScanner.Models;
using BarcodeScanner.ViewModels;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using iOSPage = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentTeamPage : ContentPage
    {
        private PaymentTeamViewModel vm;

        public PaymentTeamPage()
        {
            InitializeComponent();

            // Replaces the view model created during layout with a new instance; bindings follow
            // the BindingContext, so they resolve against this one, which starts with IsBusy false
            // so the spinner is hidden.
            BindingContext = vm = new PaymentTeamViewModel();
            vm.IsBusy = false;
        }

        /// <summary>
        /// The outer grid has 10-unit side gutters with content in column 1; rows 0 and 1 have zero
        /// height, rows 2 to 5 hold the plans, 6 the description, 7 restore, 8 legal links, and
        /// star row 9 takes the remaining space. The spinner spans rows 0 to 8 over the content,
        /// and the legal row shows only when IsIOSVisible is true.
        /// </summary>
        private void InitializeComponent()
        {
            vm = new PaymentTeamViewModel();

            SetValue(iOSPage.UseSafeAreaProperty, true);
            SetBinding(TitleProperty, Translate("PaymentTeam"));
            BindingContext = vm;

            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(10) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(10) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(0) },
                    new RowDefinition { Height = new GridLength(0) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(30) },
                    new RowDefinition { Height = new GridLength(30) },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            grid.Children.Add(CreateTeamPlan(2, "Team-5", "PayTeam5User", "IsVisibleTeam5", "PurchaseSubsTeam5Command", "Team5Price"));
            grid.Children.Add(CreateTeamPlan(3, "Team-10", "PayTeam10User", "IsVisibleTeam10", "PurchaseSubsTeam10Command", "Team10Price"));
            grid.Children.Add(CreateTeamPlan(4, "Team-20", "PayTeam20User", "IsVisibleTeam20", "PurchaseSubsTeam20Command", "Team20Price"));
            grid.Children.Add(CreateTeamPlan(5, "Team-30", "PayTeam30User", "IsVisibleTeam30", "PurchaseSubsTeam30Command", "Team30Price"));

            // Subscription description
            var descriptionStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            descriptionStack.Children.Add(CreateTranslatedLabel("SubsTitle1"));
            descriptionStack.Children.Add(CreateTranslatedLabel("SubsTitle2"));
            descriptionStack.Children.Add(CreateTranslatedLabel("PayTeamSubTitle1"));
            descriptionStack.Children.Add(CreateTranslatedLabel("PayTeamSubTitle2"));

            var descriptionGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = new GridLength(130) } }
            };
            descriptionGrid.Children.Add(descriptionStack);

            grid.Children.Add(CreateFrameRow(6, descriptionGrid));

            // Restore purchases
            var restoreGrid = new Grid();
            Grid.SetRow(restoreGrid, 7);
            Grid.SetColumn(restoreGrid, 1);

            var restoreLabel = new Label
            {
                Text = "Restore Purchases",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                TextColor = Color.Blue
            };
            restoreLabel.SetBinding(IsEnabledProperty, "IsControlEnable");
            var restoreTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            restoreTap.SetBinding(TapGestureRecognizer.CommandProperty, "RestoreSubscriptionCommand");
            restoreLabel.GestureRecognizers.Add(restoreTap);
            restoreGrid.Children.Add(restoreLabel);
            grid.Children.Add(restoreGrid);

            // Legal links
            var legalGrid = new Grid { Margin = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(legalGrid, 8);
            Grid.SetColumn(legalGrid, 1);
            legalGrid.SetBinding(IsVisibleProperty, "IsIOSVisible");

            var legalStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };
            legalStack.Children.Add(CreateLinkLabel("Terms of Use", "https://www.apple.com/legal/internet-services/itunes/dev/stdeula/"));
            legalStack.Children.Add(new Label { Text = "and" });
            legalStack.Children.Add(CreateLinkLabel("Privacy Policy", "https://privacy.example/privacy.html"));
            legalGrid.Children.Add(legalStack);
            grid.Children.Add(legalGrid);

            var busyIndicator = new ActivityIndicator { Color = Color.Red };
            Grid.SetRow(busyIndicator, 0);
            Grid.SetRowSpan(busyIndicator, 9);
            Grid.SetColumn(busyIndicator, 1);
            busyIndicator.SetBinding(IsVisibleProperty, "IsBusy");
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            grid.Children.Add(busyIndicator);

            Content = new ScrollView { Content = grid };
        }

        /// <summary>
        /// The card has a 75-unit-high row split into a 130-wide info column and a star-width
        /// button column.
        /// </summary>
        private Grid CreateTeamPlan(int row, string title, string userKey, string visiblePath, string commandPath, string pricePath)
        {
            // Uses the platform's small Label size so the red days line is smaller than the
            // 14-point title.
            double smallSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

            var infoStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            infoStack.Children.Add(new Label { Text = title, FontSize = 14, FontAttributes = FontAttributes.Bold });
            infoStack.Children.Add(CreateTranslatedLabel(userKey));

            var daysStack = new StackLayout { Orientation = StackOrientation.Horizontal };

            var usingLabel = new Label { FontSize = smallSize, TextColor = Color.Red };
            usingLabel.SetBinding(Label.TextProperty, Translate("Using"));
            // The three days labels share visiblePath, so the "Using N days" line shows or hides
            // as a unit; every plan binds the same SubscriptionDays value.
            usingLabel.SetBinding(IsVisibleProperty, visiblePath);
            daysStack.Children.Add(usingLabel);

            var daysValueLabel = new Label { FontSize = smallSize, TextColor = Color.Red };
            daysValueLabel.SetBinding(Label.TextProperty, "SubscriptionDays");
            daysValueLabel.SetBinding(IsVisibleProperty, visiblePath);
            daysStack.Children.Add(daysValueLabel);

            var daysLabel = new Label { Text = "days", FontSize = smallSize, TextColor = Color.Red };
            daysLabel.SetBinding(IsVisibleProperty, visiblePath);
            daysStack.Children.Add(daysLabel);

            infoStack.Children.Add(daysStack);

            var infoGrid = new Grid();
            Grid.SetRow(infoGrid, 0);
            Grid.SetColumn(infoGrid, 0);
            infoGrid.Children.Add(infoStack);

            var purchaseButton = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextTransform = TextTransform.None,
                HeightRequest = 60,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 16
            };
            // Command and price text come from per-plan paths, while IsControlEnable is shared, so
            // one flag disables all purchase buttons and the restore link together.
            purchaseButton.SetBinding(Button.CommandProperty, commandPath);
            purchaseButton.SetBinding(IsEnabledProperty, "IsControlEnable");
            purchaseButton.SetBinding(Button.TextProperty, pricePath);

            var buttonGrid = new Grid();
            Grid.SetRow(buttonGrid, 0);
            Grid.SetColumn(buttonGrid, 1);
            buttonGrid.Children.Add(purchaseButton);

            var planGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = new GridLength(75) } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(130) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            planGrid.Children.Add(infoGrid);
            planGrid.Children.Add(buttonGrid);

            return CreateFrameRow(row, planGrid);
        }

        /// <summary>
        /// Wraps content in a bordered, shadowed frame inside a grid placed at the given row and
        /// column 1; the 10-unit top margin separates consecutive cards.
        /// </summary>
        private static Grid CreateFrameRow(int row, View content)
        {
            var frame = new Frame
            {
                BorderColor = Color.Black,
                CornerRadius = 5,
                HasShadow = true,
                Padding = new Thickness(10, 5, 10, 5),
                Margin = new Thickness(0),
                Content = content
            };
            frame.SetValue(ShadowEffect.ColorProperty, Color.Black);
            frame.SetValue(ShadowEffect.RadiusProperty, 5d);

            var rowGrid = new Grid { Margin = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(rowGrid, row);
            Grid.SetColumn(rowGrid, 1);
            rowGrid.Children.Add(frame);
            return rowGrid;
        }

        private static Label CreateTranslatedLabel(string key)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, Translate(key));
            return label;
        }

        private static Label CreateLinkLabel(string text, string url)
        {
            var label = new Label { Text = text, TextColor = Color.Blue };
            // The URL travels as CommandParameter, so one TapCommand on the view model serves
            // every link label.
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1, CommandParameter = url };
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "TapCommand");
            label.GestureRecognizers.Add(tap);
            return label;
        }

        private static BindingBase Translate(string key)
        {
            // Casting to the generic markup interface yields a BindingBase directly; no service
            // provider is passed, and callers apply the result to TextProperty or TitleProperty.
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
