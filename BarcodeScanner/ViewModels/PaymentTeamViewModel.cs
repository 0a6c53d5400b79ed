/*
 * Drives the team-subscription payment screen. It loads localized prices for the four team plans,
 * buys a chosen plan through the in-app billing plugin, verifies the result, and can restore an
 * existing team plan. Verification uses the Google receipt service on Android and an
 * AzureFunctionService lookup on other platforms. Results are stored in Settings, which is the
 * shared state: HasPurchasedSubTeam, SubExpirationDateTeam and PaymentSkuIdTeam decide what Init
 * and RestoreSubscriptionExec display. Each purchase, restore or price fetch connects billing
 * first and disconnects in a finally block. When a verified plan is still in date and the user is
 * the team admin, SetPayTeam tells the server and then registers this device with SetMember.
 */
#nullable disable
using Acr.UserDialogs;
using BarcodeScanner.Helpers;
using BarcodeScanner.Interfaces;
using BarcodeScanner.Models;
using BarcodeScanner.Models.Request;
using BarcodeScanner.Resources;
using BarcodeScanner.Services;
using BarcodeScanner.Views;
using Google.Apis.AndroidPublisher.v3.Data;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace BarcodeScanner.ViewModels
{
    /// <summary>
    /// Exposes prices, per-plan visibility flags and subscription status as bindable properties.
    /// Every setter goes through SetProperty from ViewModelBase, so bound views are notified of
    /// each change.
    /// </summary>
    public class PaymentTeamViewModel : ViewModelBase
    {
        /// <summary>
        /// Display strings that GetPrice builds from the store's localized price plus " / Month".
        /// For example, a LocalizedPrice of "$4.99" becomes "$4.99 / Month". They stay null until a
        /// matching product is returned.
        /// </summary>
        private string _individualPrice;
        private string _team5Price;
        private string _team10Price;
        private string _team20Price;
        private string _team30Price;
        /// <summary>
        /// Set only in the constructor, and only on iOS; nothing else in this class changes it.
        /// </summary>
        private bool _isIOSVisible;
        /// <summary>
        /// After Init, a purchase or a restore, at most one of these five flags is true. Every one
        /// of those paths clears all five first and then sets the one whose product id matches, so
        /// an unrecognised id leaves all of them false.
        /// </summary>
        private bool _isVisibleIndividual;
        private bool _isVisibleTeam5;
        private bool _isVisibleTeam10;
        private bool _isVisibleTeam20;
        private bool _isVisibleTeam30;
        /// <summary>
        /// Whole days left on the subscription, taken from TimeSpan.Days, which truncates: an
        /// expiry 10 days and 23 hours ahead shows 10.
        /// </summary>
        private int _subscriptionDays;
        /// <summary>
        /// Init and RestoreSubscriptionExec set IsPurchasedSub and IsFree as opposites.
        /// PurchaseSubscription and RestorePurchases do not touch either of them.
        /// </summary>
        private bool _isPurchasedSub;
        private bool _isFree;

        /// <summary>
        /// One token source, created with the view model, whose token is passed to every
        /// AzureFunctionService call in this class.
        /// </summary>
        private CancellationTokenSource _source = new CancellationTokenSource();

        /// <summary>
        /// Each command is bound by the view. The constructor assigns the team and restore
        /// commands, each with a canExecute that reads IsControlEnable.
        /// </summary>
        public System.Windows.Input.ICommand PurchaseSubsIndividualCommand { get; private set; }
        public System.Windows.Input.ICommand PurchaseSubsTeam5Command { get; private set; }
        public System.Windows.Input.ICommand PurchaseSubsTeam10Command { get; private set; }
        public System.Windows.Input.ICommand PurchaseSubsTeam20Command { get; private set; }
        public System.Windows.Input.ICommand PurchaseSubsTeam30Command { get; private set; }
        public System.Windows.Input.ICommand RestoreSubscriptionCommand { get; private set; }

        public string IndividualPrice
        {
            get { return _individualPrice; }
            set { SetProperty(ref _individualPrice, value); }
        }
        public string Team5Price
        {
            get { return _team5Price; }
            set { SetProperty(ref _team5Price, value); }
        }
        public string Team10Price
        {
            get { return _team10Price; }
            set { SetProperty(ref _team10Price, value); }
        }
        public string Team20Price
        {
            get { return _team20Price; }
            set { SetProperty(ref _team20Price, value); }
        }
        public string Team30Price
        {
            get { return _team30Price; }
            set { SetProperty(ref _team30Price, value); }
        }

        public bool IsIOSVisible
        {
            get { return _isIOSVisible; }
            set { SetProperty(ref _isIOSVisible, value); }
        }
        public bool IsVisibleIndividual
        {
            get { return _isVisibleIndividual; }
            set { SetProperty(ref _isVisibleIndividual, value); }
        }
        public bool IsVisibleTeam5
        {
            get { return _isVisibleTeam5; }
            set { SetProperty(ref _isVisibleTeam5, value); }
        }
        public bool IsVisibleTeam10
        {
            get { return _isVisibleTeam10; }
            set { SetProperty(ref _isVisibleTeam10, value); }
        }
        public bool IsVisibleTeam20
        {
            get { return _isVisibleTeam20; }
            set { SetProperty(ref _isVisibleTeam20, value); }
        }
        public bool IsVisibleTeam30
        {
            get { return _isVisibleTeam30; }
            set { SetProperty(ref _isVisibleTeam30, value); }
        }

        /// <summary>
        /// Written by Init, PurchaseSubscription and RestorePurchases, each from its own comparison
        /// against network time.
        /// </summary>
        public int SubscriptionDays
        {
            get { return _subscriptionDays; }
            set { SetProperty(ref _subscriptionDays, value); }
        }

        public bool IsPurchasedSub
        {
            get { return _isPurchasedSub; }
            set { SetProperty(ref _isPurchasedSub, value); }
        }

        public bool IsFree
        {
            get { return _isFree; }
            set { SetProperty(ref _isFree, value); }
        }

        /// <summary>
        /// Product ids that GetPrice asks the store about. The purchase, restore and visibility
        /// code compare against the same literal strings, so a new plan id has to appear in each of
        /// those places to be priced, shown and restored.
        /// </summary>
        private System.Collections.Generic.List<string> SkuIds = new System.Collections.Generic.List<string>();

        /// <summary>
        /// The framework re-reads each command's canExecute lambda, which returns IsControlEnable,
        /// only when ChangeCanExecute is raised. That is why the handlers call ChangeCanExecute
        /// right after they flip IsControlEnable.
        /// </summary>
        public PaymentTeamViewModel()
        {
            this.SkuIds.Add("team5");
            this.SkuIds.Add("team10");
            this.SkuIds.Add("team20");
            this.SkuIds.Add("team30");

            PurchaseSubsTeam5Command = new Command(
                async () => await PurchaseSubsTeam5(),
                () => IsControlEnable);
            PurchaseSubsTeam10Command = new Command(
                async () => await PurchaseSubsTeam10(),
                () => IsControlEnable);
            PurchaseSubsTeam20Command = new Command(
                async () => await PurchaseSubsTeam20(),
                () => IsControlEnable);
            PurchaseSubsTeam30Command = new Command(
                async () => await PurchaseSubsTeam30(),
                () => IsControlEnable);
            // Restore is gated by the same IsControlEnable flag as the purchase commands.
            RestoreSubscriptionCommand = new Command(
                async () => await RestoreSubscriptionExec(),
                () => IsControlEnable);

            // The platform is checked once, at construction; IsIOSVisible is never cleared
            // afterwards.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                this.IsIOSVisible = true;
            }
        }
        /// <summary>
        /// Refreshes the screen: it fetches prices, syncs subscription status, and then chooses
        /// between the purchased view and the free view. Init returns at once because the work is
        /// queued on the main thread, so the property changes happen on the UI thread and callers
        /// cannot await their completion.
        /// </summary>
        public void Init()
        {
            // The plan flags are cleared before the queued work runs, so no plan shows as owned
            // while loading.
            IsVisibleIndividual = false;
            IsVisibleTeam5 = false;
            IsVisibleTeam10 = false;
            IsVisibleTeam20 = false;
            IsVisibleTeam30 = false;

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // IsBusy and IsControlEnable are restored at the end of the block on both the
                // online and the offline path.
                IsBusy = true;
                IsControlEnable = false;
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // GetPrice, the network time and SyncStatus all run before the Settings checks
                    // below, so anything SyncStatus stores is seen by those checks.
                    await GetPrice();
                    DateTime timeUtc = TimerServerUtcSync.GetNetworkTime();
                    await SyncSubsStatusService.GetInstance().SyncStatus();
                    // A team plan counts as owned only when the flag is set and the stored team
                    // expiry is after network time. If the flag is set but the expiry has passed,
                    // the free branch runs.
                    if (Settings.HasPurchasedSubTeam && Settings.SubExpirationDateTeam > timeUtc)
                    {
                        IsFree = false;
                        IsPurchasedSub = true;

                        IsVisibleIndividual = false;
                        IsVisibleTeam5 = false;
                        IsVisibleTeam10 = false;
                        IsVisibleTeam20 = false;
                        IsVisibleTeam30 = false;

                        // Only the four team ids are recognised. Any other stored id leaves every
                        // plan flag false while IsPurchasedSub is still true.
                        if (Settings.PaymentSkuIdTeam == "team5")
                            IsVisibleTeam5 = true;
                        else if (Settings.PaymentSkuIdTeam == "team10")
                            IsVisibleTeam10 = true;
                        else if (Settings.PaymentSkuIdTeam == "team20")
                            IsVisibleTeam20 = true;
                        else if (Settings.PaymentSkuIdTeam == "team30")
                            IsVisibleTeam30 = true;
                        // TimeSpan.Days truncates, so less than one full day remaining gives 0 and
                        // an expiry already past gives a negative number.
                        SubscriptionDays = (Settings.SubExpirationDate.Subtract(timeUtc)).Days;
                    }
                    else
                    {
                        // The free view resets SubscriptionDays to 0, so no earlier count stays on
                        // screen.
                        IsFree = true;
                        IsPurchasedSub = false;
                        SubscriptionDays = 0;
                    }
                }
                else
                {
                    TimeSpan diffUTC = Settings.SubExpirationDate.Subtract(TimerServerUtcSync.GetNetworkTime());
                    // Offline, no status is computed. IsFree and IsPurchasedSub keep their
                    // previous values, and the user only sees an alert.
                    await DisplayAlert("No internet", new TranslateExtension() { Text = AppResources.InternetCheck }.Text);
                }
                IsBusy = false;
                IsControlEnable = true;
            });
        }

        /// <summary>
        /// Fills the price strings from the store. It connects billing, requests subscription
        /// product info for SkuIds and matches each returned product by id; unmatched ids are
        /// ignored. Any exception leaves the prices as they were. The finally block disconnects on
        /// every path, including the early return when ConnectAsync reports false.
        /// </summary>
        private async Task GetPrice()
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync();
                if (!connected)
                {
                    await DisplayAlert("No InAppBilling", new TranslateExtension() { Text = AppResources.InAppBillingCheck }.Text);
                    return;
                }

                // Only the ids in SkuIds are requested, so IndividualPrice below is set only if
                // the store also returns a product with that id.
                IEnumerable<InAppBillingProduct> items = await billing.GetProductInfoAsync(ItemType.Subscription, SkuIds.ToArray());

                foreach (var item in items)
                {
                    if (item.ProductId == "premium1")
                        IndividualPrice = item.LocalizedPrice + " / Month";
                    else if (item.ProductId == "team5")
                        Team5Price = item.LocalizedPrice + " / Month";
                    else if (item.ProductId == "team10")
                        Team10Price = item.LocalizedPrice + " / Month";
                    else if (item.ProductId == "team20")
                        Team20Price = item.LocalizedPrice + " / Month";
                    else if (item.ProductId == "team30")
                        Team30Price = item.LocalizedPrice + " / Month";
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Runs after both the normal return and the early return, so the connection opened
                // above is always closed.
                await billing.DisconnectAsync();
            }
        }

        #region Teams Subscription
        /// <summary>
        /// Team purchases go ahead only in team mode for a team admin. Anyone else gets a warning,
        /// and nothing is bought or disabled.
        /// </summary>
        async Task PurchaseSubsTeam5()
        {
            if (!Settings.IsTeamMode || !Settings.IsTeam || !Settings.IsTeamAdmin)
            {
                await DisplayAlert("Pay Team", new TranslateExtension() { Text = AppResources.PayTeamWarning }.Text);
                return;
            }

            // IsControlEnable is set before ChangeCanExecute, so the re-query sees false and the
            // button stays disabled for the whole purchase.
            IsBusy = true; IsControlEnable = false;
            (PurchaseSubsTeam5Command as Command).ChangeCanExecute();
            // PurchaseSubscription catches exceptions from its own body, so the re-enable below is
            // normally reached even when the purchase fails.
            await PurchaseSubscription("team5");
            IsBusy = false; IsControlEnable = true;
            (PurchaseSubsTeam5Command as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Same gate and busy handling as PurchaseSubsTeam5, for the team10 product.
        /// </summary>
        async Task PurchaseSubsTeam10()
        {
            if (!Settings.IsTeamMode || !Settings.IsTeam || !Settings.IsTeamAdmin)
            {
                await DisplayAlert("Pay Team", new TranslateExtension() { Text = AppResources.PayTeamWarning }.Text);
                return;
            }

            IsBusy = true; IsControlEnable = false;
            (PurchaseSubsTeam10Command as Command).ChangeCanExecute();
            await PurchaseSubscription("team10");
            IsBusy = false; IsControlEnable = true;
            (PurchaseSubsTeam10Command as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Same gate and busy handling as PurchaseSubsTeam5, for the team20 product.
        /// </summary>
        async Task PurchaseSubsTeam20()
        {
            if (!Settings.IsTeamMode || !Settings.IsTeam || !Settings.IsTeamAdmin)
            {
                await DisplayAlert("Pay Team", new TranslateExtension() { Text = AppResources.PayTeamWarning }.Text);
                return;
            }

            IsBusy = true; IsControlEnable = false;
            (PurchaseSubsTeam20Command as Command).ChangeCanExecute();
            await PurchaseSubscription("team20");
            IsBusy = false; IsControlEnable = true;
            (PurchaseSubsTeam20Command as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Same gate and busy handling as PurchaseSubsTeam5, for the team30 product.
        /// </summary>
        async Task PurchaseSubsTeam30()
        {
            if (!Settings.IsTeamMode || !Settings.IsTeam || !Settings.IsTeamAdmin)
            {
                await DisplayAlert("Pay Team", new TranslateExtension() { Text = AppResources.PayTeamWarning }.Text);
                return;
            }

            IsBusy = true; IsControlEnable = false;
            (PurchaseSubsTeam30Command as Command).ChangeCanExecute();
            await PurchaseSubscription("team30");
            IsBusy = false; IsControlEnable = true;
            (PurchaseSubsTeam30Command as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Sends the team's payment record to the server and then re-registers this device as a
        /// member. The mode is "CREATE" after a purchase and "RESTORE" after a restore. Every field
        /// is read from Settings, so this must run only after the purchase or restore code has
        /// stored the order id, token, SKU and team expiry.
        /// </summary>
        private async Task SetPayTeam(string mode)
        {
            PayTeamReq req = new PayTeamReq();

            // The team expiry is sent as text with a 24-hour clock and no time zone marker
            // (year-month-day hour:minute:second). The member-separation boolean is sent as "Y" or
            // "N".
            TeamInfo teamInfo = new TeamInfo
            {
                Team = Settings.Team,
                AccessKey = Settings.AccessKey,
                AdminPassword = Settings.AdminPassword,
                AdminEmail = Settings.AdminEmail,
                UserName = Settings.TeamUserName,
                OrderId = Settings.OrderIdTeam,
                Platform = DeviceInfo.Platform.ToString(),
                SkuId = Settings.PaymentSkuIdTeam,
                PurchaseToken = Settings.PurchaseTokenTeam,
                SubExpirationDate = Settings.SubExpirationDateTeam.ToString($"yyyy-MM-dd HH:mm:ss"),
                SubscriptionState = Settings.SubscriptionStateTeam,
                MODE = mode,
                IsTeamMemberSeparation = Settings.IsTeamMemberSeparation ? "Y" : "N"
            };

            req.PayTeamInfo = teamInfo;

            // Awaited before SetMember, so if this call throws, the exception leaves SetPayTeam
            // and the member record is not sent.
            await AzureFunctionService.Instance.SetPayTeamInfo(req, _source.Token);

            await SetMember();
        }

        /// <summary>
        /// Registers or updates this device under the team. The TeamInfo identifies the team by
        /// name, access key and user name, and the Member carries device and app details read
        /// through Xamarin.Essentials.
        /// </summary>
        private async Task SetMember()
        {
            TeamInfo teamInfo = new TeamInfo
            {
                Team = Settings.Team,
                AccessKey = Settings.AccessKey,
                UserName = Settings.TeamUserName
            };

            // The admin flag is sent with the request, so the server receives the member's role
            // along with the device.
            MemberSetReq req = new MemberSetReq();
            req.Team = Settings.Team;
            req.IsTeamAdmin = Settings.IsTeamAdmin;

            // Uuid comes from Settings.UDID. CreatedDate and ModifiedDate are sent as empty
            // strings, and IsUse is always "Y". Region is the current culture's display name, for
            // example "English (United States)".
            Member member = new Member
            {
                Uuid = Settings.UDID,
                UserName = Settings.TeamUserName,
                Device = DeviceInfo.Model,
                Manufacturer = DeviceInfo.Manufacturer,
                DeviceName = DeviceInfo.Name,
                OSVersion = DeviceInfo.VersionString,
                AppVersion = VersionTracking.CurrentVersion,
                Region = Thread.CurrentThread.CurrentCulture.DisplayName,
                CreatedDate = "",
                ModifiedDate = "",
                IsUse = "Y"
            };

            req.Member = member;

            await AzureFunctionService.Instance.SetMember(teamInfo, req, _source.Token);
        }

        /// <summary>
        /// Buys one subscription product and verifies it. It checks connectivity and billing, calls
        /// PurchaseAsync, acknowledges the purchase, and then runs a platform-specific
        /// verification. That verification sets HasPurchasedSubTeam and, on success for a team
        /// admin, notifies the server. Network time is read once, at the start, and used for every
        /// expiry comparison.
        /// </summary>
        private async Task PurchaseSubscription(string productId)
        {
            DateTime nowDateTimeUtc = TimerServerUtcSync.GetNetworkTime();
            // These two strings build the result alert. When expiration_intent stays empty, the
            // shorter one-line alert is used.
            string receipt_status = string.Empty;
            string expiration_intent = string.Empty;

            var billing = CrossInAppBilling.Current;
            try
            {
                // This check is inside the try, so the finally's DisconnectAsync also runs here,
                // before ConnectAsync has been called.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    await DisplayAlert("No internet", new TranslateExtension() { Text = AppResources.InternetCheck }.Text);
                    return;
                }

                var connected = await billing.ConnectAsync();
                if (!connected)
                {
                    await DisplayAlert("No InAppBilling", new TranslateExtension() { Text = AppResources.InAppBillingCheck }.Text);
                    return;
                }

                // A null result is treated as no purchase: the team flag is cleared and nothing is
                // shown to the user.
                var purchase = await billing.PurchaseAsync(productId, ItemType.Subscription);

                if (purchase == null)
                {
                    Settings.HasPurchasedSubTeam = false;
                    return;
                }

                else
                {
                    // PendingDeferred is accepted alongside Purchased, so a deferred payment still
                    // goes through acknowledgement and verification. The verification result, not
                    // this state, decides HasPurchasedSubTeam.
                    if (purchase.State == PurchaseState.Purchased || purchase.State == PurchaseState.PendingDeferred)
                    {
                        //need to acknowledge purchases within 3 days
                        try
                        {
                            // Acknowledgement failures are swallowed so verification continues. On
                            // Android the receipt's AcknowledgementState is checked later, and an
                            // unacknowledged receipt ends in the pending-acknowledgement message.
                            await billing.FinalizePurchaseAsync(purchase.TransactionIdentifier);
                        }
                        catch (Exception ex)
                        {
                        }

                        // The plan flags follow the requested productId and are set before
                        // verification, so the chosen plan is shown even if verification then
                        // fails.
                        IsVisibleIndividual = false;
                        IsVisibleTeam5 = false;
                        IsVisibleTeam10 = false;
                        IsVisibleTeam20 = false;
                        IsVisibleTeam30 = false;

                        if (productId == "premium1")
                            IsVisibleIndividual = true;
                        else if (productId == "team5")
                            IsVisibleTeam5 = true;
                        else if (productId == "team10")
                            IsVisibleTeam10 = true;
                        else if (productId == "team20")
                            IsVisibleTeam20 = true;
                        else if (productId == "team30")
                            IsVisibleTeam30 = true;

                        // The order id, token and SKU are saved before verification; SetPayTeam
                        // later reads them from Settings.
                        Settings.OrderIdTeam = purchase.Id;
                        Settings.PurchaseTokenTeam = purchase.PurchaseToken;
                        Settings.PaymentSkuIdTeam = purchase.ProductId;

                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            // Looks up the receipt through the platform's IVerifyReceiptService,
                            // keyed by the package name and the purchase token; a null token is
                            // sent as an empty string. A null result skips everything below,
                            // including the result alert.
                            SubscriptionPurchaseV2 data = await DependencyService.Get<IVerifyReceiptService>().GetReceipt("com.lanredor.BarcodeScanner", purchase.PurchaseToken ?? string.Empty);

                            if (data != null)
                            {
                                // The whole receipt is kept as JSON in ReceiptTeam, and the
                                // subscription state string is stored whether or not the plan is
                                // active.
                                Settings.ReceiptTeam = JsonConvert.SerializeObject(data);

                                Settings.SubscriptionStateTeam = data.SubscriptionState.ToString();

                                // Only an acknowledged receipt can grant the plan, and only
                                // SUBSCRIPTION_STATE_ACTIVE, with a line item for this product and
                                // a future expiry, sets the flag. A state with no branch below,
                                // such as SUBSCRIPTION_STATE_CANCELED, sets no flag and leaves
                                // both strings empty, so the alert shows an empty status.
                                if (data.AcknowledgementState == "ACKNOWLEDGEMENT_STATE_ACKNOWLEDGED")
                                {
                                    if (data.SubscriptionState == "SUBSCRIPTION_STATE_ACTIVE")
                                    {
                                        if (data.LineItems != null && data.LineItems.Count > 0)
                                        {
                                            // Line items for other products are dropped. Items are
                                            // sorted newest ExpiryTimeDateTimeOffset first, so
                                            // items[0] is the latest expiry for this product.
                                            var items = data.LineItems.Where(p => p.ProductId == productId).OrderByDescending(i => i.ExpiryTimeDateTimeOffset).ToList();
                                            if (items != null && items.Any())
                                            {
                                                // ExpiryTimeRaw is parsed with Convert.ToDateTime,
                                                // converted to UTC, and then extended by five days.
                                                // Both the comparison and the stored
                                                // SubExpirationDateTeam use the extended value.
                                                // Example: a store expiry at midnight UTC on day N
                                                // becomes midnight on day N+5. With network time at
                                                // noon on day N+1, the plan is active and
                                                // SubscriptionDays is 3, which is 3 days 12 hours
                                                // truncated.
                                                DateTime dtConvert = Convert.ToDateTime(items[0].ExpiryTimeRaw);
                                                DateTime expirationDateUtc = dtConvert.ToUniversalTime();
                                                expirationDateUtc = expirationDateUtc.AddDays(5);

                                                Settings.OrderIdTeam = purchase.Id;
                                                Settings.SubExpirationDateTeam = expirationDateUtc;
                                                if (expirationDateUtc > nowDateTimeUtc)
                                                {
                                                    receipt_status = "Success";

                                                    // Only this branch, on Android, sets the team flag
                                                    // to true during a purchase.
                                                    Settings.HasPurchasedSubTeam = true;
                                                    TimeSpan diffUTC = expirationDateUtc.Subtract(nowDateTimeUtc);
                                                    SubscriptionDays = diffUTC.Days;

                                                    // The server is notified only while the user is
                                                    // still a team admin in team mode.
                                                    // UserValidateServiceTeam.Run is awaited before
                                                    // SetPayTeam("CREATE"), and any exception from
                                                    // either call goes to the generic catch.
                                                    if (Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamAdmin)
                                                    {
                                                        await UserValidateServiceTeam.Run();
                                                        await SetPayTeam("CREATE");
                                                    }
                                                }
                                                else
                                                {
                                                    // The plan has expired even after the five-day
                                                    // extension, so the flag is cleared and the alert
                                                    // reports the extended expiry.
                                                    Settings.HasPurchasedSubTeam = false;
                                                    SubscriptionDays = 0;

                                                    receipt_status = "subscription has expired";
                                                    expiration_intent = $"ExpirationDate:{expirationDateUtc.ToString()}";
                                                }
                                            }
                                            else
                                            {
                                                // With no line item for this product, the plan is
                                                // not granted. Both strings stay empty, so the alert
                                                // shows an empty status.
                                                Settings.HasPurchasedSubTeam = false;
                                                SubscriptionDays = 0;
                                            }
                                        }
                                        else
                                        {
                                            Settings.HasPurchasedSubTeam = false;
                                            SubscriptionDays = 0;
                                        }
                                    }
                                    else if (data.SubscriptionState == "SUBSCRIPTION_STATE_UNSPECIFIED")
                                    {
                                        // Each non-active acknowledged state clears the flag and
                                        // reports the raw state name with its own explanation.
                                        Settings.HasPurchasedSubTeam = false;

                                        receipt_status = data.SubscriptionState;
                                        expiration_intent = "Unspecified subscription state.";
                                    }
                                    else if (data.SubscriptionState == "SUBSCRIPTION_STATE_PENDING")
                                    {
                                        Settings.HasPurchasedSubTeam = false;

                                        receipt_status = data.SubscriptionState;
                                        expiration_intent = "Subscription was created but awaiting payment during signup. In this state, all items are awaiting payment.";
                                    }
                                    else if (data.SubscriptionState == "SUBSCRIPTION_STATE_PAUSED")
                                    {
                                        Settings.HasPurchasedSubTeam = false;

                                        receipt_status = data.SubscriptionState;
                                        expiration_intent = "Subscription is paused. The state is only available when the subscription is an auto renewing plan. In this state, all items are in paused state.";
                                    }
                                    else if (data.SubscriptionState == "SUBSCRIPTION_STATE_IN_GRACE_PERIOD")
                                    {
                                        Settings.HasPurchasedSubTeam = false;

                                        receipt_status = data.SubscriptionState;
                                        expiration_intent = "Subscription is in grace period. The state is only available when the subscription is an auto renewing plan. In this state, all items are in grace period.";
                                    }
                                    else if (data.SubscriptionState == "SUBSCRIPTION_STATE_ON_HOLD")
                                    {
                                        Settings.HasPurchasedSubTeam = false;

                                        receipt_status = data.SubscriptionState;
                                        expiration_intent = "Subscription is on hold (suspended). The state is only available when the subscription is an auto renewing plan. In this state, all items are on hold.";
                                    }
                                    else if (data.SubscriptionState == "SUBSCRIPTION_STATE_EXPIRED")
                                    {
                                        Settings.HasPurchasedSubTeam = false;

                                        receipt_status = data.SubscriptionState;
                                        expiration_intent = "Subscription is expired. All items have expiryTime in the past.";
                                    }
                                }
                                else if (data.AcknowledgementState == "ACKNOWLEDGEMENT_STATE_UNSPECIFIED")
                                {
                                    // An unacknowledged receipt never grants the plan, whatever
                                    // its subscription state.
                                    Settings.HasPurchasedSubTeam = false;

                                    receipt_status = data.AcknowledgementState;
                                    expiration_intent = "Unspecified acknowledgement state.";
                                }
                                else if (data.AcknowledgementState == "ACKNOWLEDGEMENT_STATE_PENDING")
                                {
                                    Settings.HasPurchasedSubTeam = false;

                                    receipt_status = data.AcknowledgementState;
                                    expiration_intent = "The subscription is not acknowledged yet.";
                                }

                                // Two alert forms: "Status : X" when there is no reason, otherwise
                                // status and reason on two lines.
                                if (string.IsNullOrEmpty(expiration_intent))
                                    await DisplayAlert("Purchase Result", $"Status : {receipt_status}");
                                else
                                    await DisplayAlert("Purchase Result", $"Status:{receipt_status}{Environment.NewLine}Reason:{expiration_intent}");
                            }
                        }
                        else
                        {
                            // Every platform other than Android asks AzureFunctionService for the
                            // subscription by transaction id. Only a response Code of "00" is
                            // handled; any other code ends the method with no alert, and the team
                            // flag keeps its value.
                            AppleReceiptGetReq request = new AppleReceiptGetReq();
                            request.TransactionId = purchase.Id;
                            var resp = await AzureFunctionService.Instance.AppleGetSubscriptions(request, _source.Token);
                            if (resp.Code == "00")
                            {
                                // Statuses 1, 3 and 4 are the ones SubscriptionSatusMessage labels
                                // [OK] (active, billing retry, grace period). Statuses 2 and 5 go
                                // to the failure alert below.
                                if (resp.Status == 1 || resp.Status == 3 || resp.Status == 4)
                                {
                                    receipt_status = "OK";
                                    // ExpiresDate is in Unix milliseconds. For example, 86400000
                                    // is one day after the epoch, and with the five days added the
                                    // stored expiry is six days after it.
                                    DateTime expirationDateUtc = DateTimeOffset.FromUnixTimeMilliseconds(resp.TransactionInfo.ExpiresDate).UtcDateTime;
                                    expirationDateUtc = expirationDateUtc.AddDays(5);

                                    // On this path the expiry and transaction ids are stored in
                                    // SubExpirationDate, OrderId and OriginalTransactionId.
                                    Settings.OrderId = purchase.Id;
                                    Settings.OriginalTransactionId = resp.TransactionInfo.OriginalTransactionId;
                                    Settings.SubExpirationDate = expirationDateUtc;

                                    if (expirationDateUtc > nowDateTimeUtc)
                                    {
                                        Settings.HasPurchasedSubTeam = true;
                                        TimeSpan diffUTC = expirationDateUtc.Subtract(nowDateTimeUtc);
                                        SubscriptionDays = diffUTC.Days;

                                        if (Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamAdmin)
                                        {
                                            await UserValidateServiceTeam.Run();
                                            await SetPayTeam("CREATE");
                                        }
                                        // The success alert is shown after the server calls, so it
                                        // appears only if they did not throw.
                                        await DisplayAlert("Purchase Result", $"Status : {receipt_status}");
                                    }
                                    else
                                    {
                                        Settings.HasPurchasedSubTeam = false;

                                        receipt_status = "subscription has expired";
                                        expiration_intent = $"ExpirationDate:{expirationDateUtc.ToString()}";

                                        // Expired even with the extension: the purchase is
                                        // reported as a failure that includes the extended expiry.
                                        await DisplayAlert("Purchase Fail", $"Status:{receipt_status}{Environment.NewLine}Reason:{expiration_intent}");
                                    }
                                }
                                else
                                {
                                    Settings.HasPurchasedSubTeam = false;

                                    // Both texts come from the lookup helpers below. A status or
                                    // intent outside their tables gives an empty string, so the
                                    // alert can show "Status:" or "Reason:" with nothing after it.
                                    receipt_status = SubscriptionSatusMessage(resp.Status);
                                    expiration_intent = ExpirationIntentMessage(resp.RenewalInfo.ExpirationIntent);

                                    await DisplayAlert("Purchase Fail", $"Status:{receipt_status}{Environment.NewLine}Reason:{expiration_intent}");
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any other purchase state clears the flag and shows the state's enum name
                        // as the error text.
                        Settings.HasPurchasedSubTeam = false;

                        string toSpeak = string.Empty;
                        toSpeak = purchase.State.ToString();

                        if (string.IsNullOrWhiteSpace(toSpeak))
                            return;

                        Console.WriteLine("Issue connecting: " + purchase.State.ToString());
                        await DisplayAlert("Purchase Error", $"{toSpeak}");
                        return;
                    }
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                // Maps billing errors to user messages. UserCancelled keeps the message empty, so
                // a cancel returns quietly while the finally block still disconnects.
                string message = string.Empty;

                switch (purchaseEx.PurchaseError)
                {
                    case PurchaseError.AppStoreUnavailable:
                        message = "Currently the app store seems to be unavailble. Try again later.";
                        break;
                    case PurchaseError.BillingUnavailable:
                        message = "Billing seems to be unavailable, please try again later.";
                        break;
                    case PurchaseError.PaymentInvalid:
                        message = "Payment seems to be invalid, please try again.";
                        break;
                    case PurchaseError.PaymentNotAllowed:
                        message = "Payment does not seem to be enabled/allowed, please try again.";
                        break;
                    case PurchaseError.UserCancelled:
                        break;
                    default:
                        message = "Something has gone wrong, please try again.";
                        break;
                }

                if (string.IsNullOrWhiteSpace(message))
                    return;

                Console.WriteLine("Issue connecting: " + purchaseEx);
                // The alert title is the enum name of the error, and the body is the mapped
                // message.
                await DisplayAlert(purchaseEx.PurchaseError.ToString(), $"{message}");
            }
            catch (Exception exc)
            {
                // Any other failure thrown in the try lands here, including one from the receipt
                // service, AzureFunctionService, SetPayTeam or SetMember, and the exception
                // message is shown.
                Console.WriteLine("Issue connecting: " + exc);
                await DisplayAlert("Uh Oh!", "Looks like something has gone wrong, please try again. Code: " + exc.Message);
            }
            finally
            {
                // Runs on every exit, including the early returns before ConnectAsync.
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Handler for the restore command. It applies the same team-admin gate and then asks the
        /// user to confirm. Declining skips the store query, but IsFree and IsPurchasedSub are
        /// still re-evaluated from the stored Settings.
        /// </summary>
        private async Task RestoreSubscriptionExec()
        {
            if (!Settings.IsTeamMode || !Settings.IsTeam || !Settings.IsTeamAdmin)
            {
                await DisplayAlert("Pay Team", new TranslateExtension() { Text = AppResources.PayTeamWarning }.Text);
                return;
            }

            IsBusy = true; IsControlEnable = false;
            (RestoreSubscriptionCommand as Command).ChangeCanExecute();
            // The four-argument DisplayAlert returns the user's choice; true means the refresh
            // button was chosen.
            if (await DisplayAlert(new TranslateExtension() { Text = AppResources.SubcriptionStatusRefresh }.Text,
                new TranslateExtension() { Text = AppResources.SubcriptionStatusRefreshDesc }.Text,
                new TranslateExtension() { Text = AppResources.RefreshStatus }.Text,
                new TranslateExtension() { Text = AppResources.MaybeLater }.Text))
            {
                // The offline exit must undo the busy state itself because it returns before the
                // common reset at the end.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    await DisplayAlert("No internet", new TranslateExtension() { Text = AppResources.InternetCheck }.Text);
                    IsBusy = false; IsControlEnable = true;
                    (RestoreSubscriptionCommand as Command).ChangeCanExecute();
                    return;
                }
                // RestorePurchases shows its own alerts and catches its own exceptions, so control
                // returns here for the final evaluation.
                await RestorePurchases();
            }

            // A fresh network time is used here. The purchased view needs both the flag and a team
            // expiry in the future.
            if (Settings.HasPurchasedSubTeam && Settings.SubExpirationDateTeam > TimerServerUtcSync.GetNetworkTime())
            {
                IsFree = false;
                IsPurchasedSub = true;

                if (Settings.HasPurchasedSubTeam && Settings.SubExpirationDateTeam > TimerServerUtcSync.GetNetworkTime())
                {
                    if (Settings.PaymentSkuIdTeam == "team5")
                    {
                    }
                    else if (Settings.PaymentSkuIdTeam == "team10")
                    {
                    }
                    else if (Settings.PaymentSkuIdTeam == "team20")
                    {
                    }
                    else if (Settings.PaymentSkuIdTeam == "team30")
                    {
                    }
                }
            }
            else
            {
                // Free view; SubscriptionDays is not changed on this path.
                IsFree = true;
                IsPurchasedSub = false;
            }

            // Reached on both the confirmed and the declined path, so the button is re-enabled in
            // either case.
            IsBusy = false; IsControlEnable = true;
            (RestoreSubscriptionCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Rebuilds the team subscription state from the store's purchase history. It picks the
        /// most recent team purchase and verifies it the same way PurchaseSubscription does,
        /// setting foundStuff only when the verified expiry, plus five days, is still ahead. Only
        /// foundStuff decides the final alert. When foundStuff is false, HasPurchasedSubTeam
        /// becomes false and SubscriptionDays 0, whatever the branches above set.
        /// </summary>
        private async Task RestorePurchases()
        {
            var billing = CrossInAppBilling.Current;
            try
            {

                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    await DisplayAlert("No internet", new TranslateExtension() { Text = AppResources.InternetCheck }.Text);
                    return;
                }

                var connected = await billing.ConnectAsync();
                if (!connected)
                {
                    await DisplayAlert("No InAppBilling", new TranslateExtension() { Text = AppResources.InAppBillingCheck }.Text);
                    return;
                }

                bool foundStuff = false;

                string receipt_status = string.Empty;
                string expiration_intent = string.Empty;

                // Returns subscriptions the store still knows for this account; only the team ids
                // among them are used below.
                var purchases = await billing.GetPurchasesAsync(ItemType.Subscription);

                // subState starts as the plugin's purchase state and, on Android, is replaced by
                // the receipt's state; both alerts put it in their title. expirationDateMsg holds
                // the extended expiry for the alert text.
                string subState = string.Empty;
                string getData = string.Empty;
                string expirationDateMsg = string.Empty;

                // One network time read serves every expiry comparison in this restore and appears
                // in the failure alert.
                DateTime nowDateTimeUtc = TimerServerUtcSync.GetNetworkTime();

                if (purchases != null)
                {
                    // Only the four team product ids are considered. Sorting by newest
                    // TransactionDateUtc means subPurchase[0] is the latest team purchase, even
                    // when older ones exist.
                    var subPurchase = purchases.Where(p => p.ProductId == "team5" || p.ProductId == "team10" || p.ProductId == "team20" || p.ProductId == "team30")
                        .OrderByDescending(i => i.TransactionDateUtc).ToList();

                    // When there is no team purchase, the flag is cleared and the method returns
                    // without any alert.
                    if (subPurchase != null && !subPurchase.Any())
                    {
                        Settings.HasPurchasedSubTeam = false;
                        return;
                    }

                    var recentSub = subPurchase[0];

                    if (recentSub != null)
                    {
                        //need to acknowledge purchases within 3 days
                        try
                        {
                            // Acknowledgement errors are ignored so the restore can continue to
                            // verification.
                            await billing.FinalizePurchaseAsync(recentSub.TransactionIdentifier);
                        }
                        catch (Exception ex)
                        {
                        }

                        IsVisibleIndividual = false;
                        IsVisibleTeam5 = false;
                        IsVisibleTeam10 = false;
                        IsVisibleTeam20 = false;
                        IsVisibleTeam30 = false;

                        if (recentSub.ProductId == "premium1")
                            IsVisibleIndividual = true;
                        else if (recentSub.ProductId == "team5")
                            IsVisibleTeam5 = true;
                        else if (recentSub.ProductId == "team10")
                            IsVisibleTeam10 = true;
                        else if (recentSub.ProductId == "team20")
                            IsVisibleTeam20 = true;
                        else if (recentSub.ProductId == "team30")
                            IsVisibleTeam30 = true;

                        // The ids and token are stored before the state check, and the Android
                        // branch for a non-purchased state clears them again.
                        Settings.OrderIdTeam = recentSub.Id;
                        Settings.PurchaseTokenTeam = recentSub.PurchaseToken;
                        Settings.PaymentSkuIdTeam = recentSub.ProductId;
                        getData = recentSub.TransactionDateUtc.ToString();
                        subState = recentSub.State.ToString();

                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            // Only Purchased or PendingDeferred purchases are verified. On
                            // Android, any other state clears the stored order, token and receipt
                            // and reports the state name.
                            if (recentSub.State == PurchaseState.Purchased || recentSub.State == PurchaseState.PendingDeferred)
                            {
                                var data = await DependencyService.Get<IVerifyReceiptService>().GetReceipt("com.lanredor.BarcodeScanner", recentSub.PurchaseToken ?? string.Empty);

                                if (data != null)
                                {
                                    Settings.ReceiptTeam = JsonConvert.SerializeObject(data);
                                    // On Android the alert title shows the receipt's subscription
                                    // state instead of the plugin's purchase state.
                                    subState = data.SubscriptionState.ToString();
                                    Settings.SubscriptionStateTeam = data.SubscriptionState.ToString();

                                    if (data.AcknowledgementState == "ACKNOWLEDGEMENT_STATE_ACKNOWLEDGED")
                                    {
                                        // Restore accepts ACTIVE, CANCELED and IN_GRACE_PERIOD.
                                        // Any of these is restored as long as the line-item
                                        // expiry, plus five days, is still ahead of network time.
                                        if (data.SubscriptionState == "SUBSCRIPTION_STATE_ACTIVE"
                                            || data.SubscriptionState == "SUBSCRIPTION_STATE_CANCELED"
                                            || data.SubscriptionState == "SUBSCRIPTION_STATE_IN_GRACE_PERIOD")
                                        {
                                            if (data.LineItems != null && data.LineItems.Count > 0)
                                            {
                                                var items = data.LineItems.Where(p => p.ProductId == recentSub.ProductId).OrderByDescending(i => i.ExpiryTimeDateTimeOffset).ToList();
                                                if (items != null && items.Any())
                                                {
                                                    // Same parse and five-day extension as the purchase
                                                    // path. Example: a store expiry 2 days 6 hours after
                                                    // now becomes 7 days 6 hours, so SubscriptionDays is
                                                    // 7 and foundStuff is true.
                                                    DateTime dtConvert = Convert.ToDateTime(items[0].ExpiryTimeRaw);
                                                    DateTime expirationDateUtc = dtConvert.ToUniversalTime();
                                                    expirationDateUtc = expirationDateUtc.AddDays(5);
                                                    expirationDateMsg = expirationDateUtc.ToString();

                                                    Settings.OrderIdTeam = recentSub.Id;
                                                    Settings.SubExpirationDateTeam = expirationDateUtc;
                                                    if (expirationDateUtc > nowDateTimeUtc)
                                                    {
                                                        // This and the matching assignment in the
                                                        // non-Android branch are the only places foundStuff
                                                        // is set to true.
                                                        foundStuff = true;
                                                        Settings.HasPurchasedSubTeam = true;
                                                        TimeSpan diffUTC = expirationDateUtc.Subtract(nowDateTimeUtc);
                                                        SubscriptionDays = diffUTC.Days;

                                                        // On success, expiration_intent holds the date, but
                                                        // only the failure alert shows it; the success alert
                                                        // uses expirationDateMsg.
                                                        expiration_intent = $"ExpirationDate:{expirationDateUtc.ToString()}";
                                                    }
                                                    else
                                                    {
                                                        Settings.HasPurchasedSubTeam = false;

                                                        SubscriptionDays = 0;

                                                        receipt_status = "subscription has expired";
                                                        expiration_intent = $"ExpirationDate:{expirationDateUtc.ToString()}";
                                                    }
                                                }
                                                else
                                                {
                                                    Settings.HasPurchasedSubTeam = false;
                                                    SubscriptionDays = 0;
                                                }
                                            }
                                            else
                                            {
                                                Settings.HasPurchasedSubTeam = false;
                                                SubscriptionDays = 0;
                                            }
                                        }
                                        else if (data.SubscriptionState == "SUBSCRIPTION_STATE_UNSPECIFIED")
                                        {
                                            // These state branches set only the message strings;
                                            // the flag is cleared by the foundStuff check at the
                                            // end.
                                            receipt_status = data.SubscriptionState;
                                            expiration_intent = "Unspecified subscription state.";
                                        }
                                        else if (data.SubscriptionState == "SUBSCRIPTION_STATE_PENDING")
                                        {
                                            receipt_status = data.SubscriptionState;
                                            expiration_intent = "Subscription was created but awaiting payment during signup. In this state, all items are awaiting payment.";
                                        }
                                        else if (data.SubscriptionState == "SUBSCRIPTION_STATE_PAUSED")
                                        {
                                            receipt_status = data.SubscriptionState;
                                            expiration_intent = "Subscription is paused. The state is only available when the subscription is an auto renewing plan. In this state, all items are in paused state.";
                                        }
                                        else if (data.SubscriptionState == "SUBSCRIPTION_STATE_IN_GRACE_PERIOD")
                                        {
                                            receipt_status = data.SubscriptionState;
                                            expiration_intent = "Subscription is in grace period. The state is only available when the subscription is an auto renewing plan. In this state, all items are in grace period.";
                                        }
                                        else if (data.SubscriptionState == "SUBSCRIPTION_STATE_ON_HOLD")
                                        {
                                            receipt_status = data.SubscriptionState;
                                            expiration_intent = "Subscription is on hold (suspended). The state is only available when the subscription is an auto renewing plan. In this state, all items are on hold.";
                                        }
                                        else if (data.SubscriptionState == "SUBSCRIPTION_STATE_EXPIRED")
                                        {
                                            receipt_status = data.SubscriptionState;
                                            expiration_intent = "Subscription is expired. All items have expiryTime in the past.";
                                        }
                                    }
                                    else if (data.AcknowledgementState == "ACKNOWLEDGEMENT_STATE_UNSPECIFIED")
                                    {
                                        // An unacknowledged receipt sets only the messages here
                                        // and ends in the failure alert.
                                        receipt_status = data.AcknowledgementState;
                                        expiration_intent = "Unspecified acknowledgement state.";
                                    }
                                    else if (data.AcknowledgementState == "ACKNOWLEDGEMENT_STATE_PENDING")
                                    {
                                        receipt_status = data.AcknowledgementState;
                                        expiration_intent = "The subscription is not acknowledged yet.";
                                    }
                                }
                                else
                                {
                                    // The receipt lookup returned null, so the failure alert shows
                                    // the receipt status empty.
                                    Settings.HasPurchasedSubTeam = false;
                                }
                            }
                            else
                            {
                                Settings.HasPurchasedSubTeam = false;
                                Settings.OrderIdTeam = string.Empty;
                                Settings.PurchaseTokenTeam = string.Empty;
                                Settings.ReceiptTeam = string.Empty;

                                receipt_status = recentSub.State.ToString();
                            }
                        }
                        else
                        {
                            if (recentSub.State == PurchaseState.Purchased || recentSub.State == PurchaseState.PendingDeferred)
                            {
                                // Same server lookup as the purchase path. The expiry and ids are
                                // stored whenever Code is "00", before the status is checked, so a
                                // failing status still updates SubExpirationDate and
                                // expirationDateMsg.
                                AppleReceiptGetReq request = new AppleReceiptGetReq();
                                request.TransactionId = recentSub.Id;
                                var resp = await AzureFunctionService.Instance.AppleGetSubscriptions(request, _source.Token);
                                if (resp.Code == "00")
                                {
                                    DateTime expirationDateUtc = DateTimeOffset.FromUnixTimeMilliseconds(resp.TransactionInfo.ExpiresDate).UtcDateTime;
                                    expirationDateUtc = expirationDateUtc.AddDays(5);

                                    Settings.OrderId = recentSub.Id;
                                    Settings.OriginalTransactionId = resp.TransactionInfo.OriginalTransactionId;
                                    Settings.SubExpirationDate = expirationDateUtc;

                                    expirationDateMsg = expirationDateUtc.ToString();

                                    // The same accepted statuses as the purchase path: 1, 3 and 4.
                                    if (resp.Status == 1 || resp.Status == 3 || resp.Status == 4)
                                    {
                                        receipt_status = "OK";

                                        if (expirationDateUtc > nowDateTimeUtc)
                                        {
                                            foundStuff = true;
                                            Settings.HasPurchasedSubTeam = true;

                                            TimeSpan diffUTC = expirationDateUtc.Subtract(nowDateTimeUtc);
                                            SubscriptionDays = diffUTC.Days;
                                        }
                                        else
                                        {
                                            Settings.HasPurchasedSubTeam = false;

                                            receipt_status = "subscription has expired";
                                            expiration_intent = $"ExpirationDate : {expirationDateUtc.ToString()}";
                                        }
                                    }
                                    else
                                    {
                                        Settings.HasPurchasedSubTeam = false;

                                        // Status and intent text come from the same lookup helpers
                                        // as the purchase failure alert.
                                        receipt_status = SubscriptionSatusMessage(resp.Status);
                                        expiration_intent = ExpirationIntentMessage(resp.RenewalInfo.ExpirationIntent);
                                    }
                                }
                            }
                            else
                            {
                                Settings.HasPurchasedSubTeam = false;
                            }
                        }
                    }
                    else
                    {
                        Settings.HasPurchasedSubTeam = false;
                        Settings.OrderIdTeam = string.Empty;
                        Settings.PurchaseTokenTeam = string.Empty;
                        Settings.ReceiptTeam = string.Empty;
                    }
                }
                else
                {
                    // A null purchase list clears the stored team order, token and receipt.
                    Settings.HasPurchasedSubTeam = false;
                    Settings.OrderIdTeam = string.Empty;
                    Settings.PurchaseTokenTeam = string.Empty;
                    Settings.ReceiptTeam = string.Empty;
                }

                // The server is told about a restored plan only if GetUserAuth, queried by the
                // restored order id, returns a record for the same team as Settings.Team and the
                // user is a team admin. The success alert is shown either way.
                if (foundStuff)
                {
                    UserAuthGetReq userAuthReq = new UserAuthGetReq();
                    userAuthReq.OrderId = Settings.OrderIdTeam;
                    var authRes = await AzureFunctionService.Instance.GetUserAuth(userAuthReq, _source.Token);
                    if (authRes != null && authRes.UserAuth != null && authRes.UserAuth.Team == Settings.Team)
                    {
                        if (Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamAdmin)
                        {
                            await UserValidateServiceTeam.Run();
                            await SetPayTeam("RESTORE");
                        }
                    }

                    TranslateExtension extension = new TranslateExtension() { Text = AppResources.SubscriptionRestoreSuccessMessage };
                    // The title joins "Status Refreshed!" and subState; on Android this gives, for
                    // example, "Status Refreshed!, SUBSCRIPTION_STATE_ACTIVE".
                    await DisplayAlert($"{"Status Refreshed!"}, {subState}", extension.Text + Environment.NewLine + "Expiry Date(UTC) : " + expirationDateMsg);
                }
                else
                {
                    // The failure alert lists the status, the reason, the extended expiry and the
                    // network time used, so the failed comparison can be read from it. Fields that
                    // were never reached show empty.
                    Settings.HasPurchasedSubTeam = false;
                    SubscriptionDays = 0;

                    TranslateExtension extension = new TranslateExtension() { Text = AppResources.SubscriptionRestoreFailMessage };
                    await DisplayAlert($"{"Restore Fail"}, {subState}", extension.Text
                        + Environment.NewLine + "Status : " + receipt_status
                        + Environment.NewLine + "Reason : " + expiration_intent
                        + Environment.NewLine + "Expiry Date(UTC) : " + expirationDateMsg
                        + Environment.NewLine + "Now Date : " + nowDateTimeUtc.ToString());
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                // Same error mapping as PurchaseSubscription; a cancel returns silently.
                string message = string.Empty;

                switch (purchaseEx.PurchaseError)
                {
                    case PurchaseError.AppStoreUnavailable:
                        message = "Currently the app store seems to be unavailble. Try again later.";
                        break;
                    case PurchaseError.BillingUnavailable:
                        message = "Billing seems to be unavailable, please try again later.";
                        break;
                    case PurchaseError.PaymentInvalid:
                        message = "Payment seems to be invalid, please try again.";
                        break;
                    case PurchaseError.PaymentNotAllowed:
                        message = "Payment does not seem to be enabled/allowed, please try again.";
                        break;
                    case PurchaseError.UserCancelled:
                        break;
                    default:
                        message = "Something has gone wrong, please try again.";
                        break;
                }

                if (string.IsNullOrWhiteSpace(message))
                    return;

                Console.WriteLine("Issue connecting: " + purchaseEx);
                await DisplayAlert(purchaseEx.PurchaseError.ToString(), $"{message}");
            }
            catch (Exception exc)
            {
                // Any other exception uses a restore-specific message with the exception text
                // appended.
                TranslateExtension extension = new TranslateExtension() { Text = AppResources.SubscriptionRestoreExceptionMessage };
                await DisplayAlert("Restore Error", $"{extension.Text} Code: {exc.Message}");
            }
            finally
            {

                // Disconnects through CrossInAppBilling.Current directly. It runs on every exit,
                // including the early returns for no internet, no billing connection and no team
                // purchase.
                await CrossInAppBilling.Current.DisconnectAsync();
            }
        }

        /// <summary>
        /// Maps the App Store receipt status codes 0 and 21000–21010 to "code,description" text;
        /// any other code gives an empty string.
        /// </summary>
        private string ReceiptSatusMessage(int status)
        {
            string satusMessage = string.Empty;

            switch (status)
            {
                case 0:
                    satusMessage = "OK";
                    break;
                case 21000:
                    satusMessage = "21000,The request to the App Store was not made using the HTTP POST request method.";
                    break;
                case 21001:
                    satusMessage = "21001,This status code is no longer sent by the App Store.";
                    break;
                case 21002:
                    satusMessage = "21002,The data in the receipt-data property was malformed or the service experienced a temporary issue. Try again.";
                    break;
                case 21003:
                    satusMessage = "21003,The receipt could not be authenticated.";
                    break;
                case 21004:
                    satusMessage = "21004,The shared secret you provided does not match the shared secret on file for your account.";
                    break;
                case 21005:
                    satusMessage = "21005,The receipt server was temporarily unable to provide the receipt. Try again.";
                    break;
                case 21006:
                    satusMessage = "21006,This receipt is valid but the subscription has expired.";
                    break;
                case 21007:
                    satusMessage = "21007,This receipt is from the test environment, but it was sent to the production environment for verification.";
                    break;
                case 21008:
                    satusMessage = "21008,This receipt is from the production environment, but it was sent to the test environment for verification.";
                    break;
                case 21009:
                    satusMessage = "21009,Internal data access error. Try again later.";
                    break;
                case 21010:
                    satusMessage = "21010,The user account cannot be found or has been deleted.";
                    break;
                default:
                    satusMessage = "";
                    break;
            }
            return satusMessage;
        }

        /// <summary>
        /// Maps App Store subscription status 1–5 to text. The [OK]/[NO] prefix matches the
        /// statuses the purchase and restore code accept (1, 3, 4), and any other value gives an
        /// empty string.
        /// </summary>
        private string SubscriptionSatusMessage(int status)
        {
            string satusMessage = string.Empty;

            switch (status)
            {
                case 1:
                    satusMessage = "[OK]1.The auto-renewable subscription is active.";
                    break;
                case 2:
                    satusMessage = "[NO]2.The auto-renewable subscription is expired.";
                    break;
                case 3:
                    satusMessage = "[OK]3.The auto-renewable subscription is in a billing retry period.";
                    break;
                case 4:
                    satusMessage = "[OK]4.The auto-renewable subscription is in a Billing Grace Period.";
                    break;
                case 5:
                    satusMessage = "[NO]5.The auto-renewable subscription is revoked. The App Store refunded the transaction or revoked it from Family Sharing.";
                    break;
                default:
                    satusMessage = "";
                    break;
            }
            return satusMessage;
        }

        /// <summary>
        /// Maps expiration intent codes 1–5 to "code,description" text for the failure alerts;
        /// unknown codes give an empty string.
        /// </summary>
        private string ExpirationIntentMessage(int expiration_intent)
        {
            string expirationIntentMessage = string.Empty;

            switch (expiration_intent)
            {
                case 1:
                    expirationIntentMessage = "1,The customer canceled their subscription.";
                    break;
                case 2:
                    expirationIntentMessage = "2,Billing error; for example, the customer’s payment information is no longer valid.";
                    break;
                case 3:
                    expirationIntentMessage = "3,The customer didn’t consent to an auto-renewable subscription price increase that requires customer consent, allowing the subscription to expire.";
                    break;
                case 4:
                    expirationIntentMessage = "4,The product wasn’t available for purchase at the time of renewal.";
                    break;
                case 5:
                    expirationIntentMessage = "5,Unknown error.";
                    break;
                default:
                    expirationIntentMessage = "";
                    break;
            }
            return expirationIntentMessage;
        }
        #endregion
    }
}
