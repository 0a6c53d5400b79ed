/*
 * Drives the line-item screen for one selected header. It keeps SearchResult, the list of
 * ProductListItem rows on screen, in step with BarcodeDatabase and, when the team-share settings
 * are on, with AzureFunctionService. Camera scans and manual input both go through
 * ScannerResultReceived. That method either creates a row through NewItemInsert or changes an
 * existing row and saves it through RowChangeProcess. Excel import writes rows to the database and
 * then reloads everything through OnAppearing, while sorting, editing, deletion and export work on
 * SearchResult directly. Most commands pause camera scanning and clear IsControlEnable while they
 * run, then restore both, and most read SelectedHeader, so it must be set first.
 */
using Acr.UserDialogs;
using BarcodeScanner.Controls;
using BarcodeScanner.Converts;
using BarcodeScanner.Data;
using BarcodeScanner.Helpers;
using BarcodeScanner.Interfaces;
using BarcodeScanner.Models;
using BarcodeScanner.Models.Request;
using BarcodeScanner.Models.Response;
using BarcodeScanner.Resources;
using BarcodeScanner.Services;
using BarcodeScanner.Views;
using ExcelDataReader;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BarcodeScanner.ViewModels
{
    /// <summary>
    /// SetProperty, IsBusy, IsControlEnable and the two-argument DisplayAlert are not declared in
    /// this class, so they come from ViewModelBase's hierarchy. Every command's CanExecute reads
    /// IsControlEnable.
    /// </summary>
    public class BarcodeLineItemViewModel : ViewModelBase
    {
        /// <summary>
        /// One token source serves the whole view model, and its token goes to every
        /// AzureFunctionService call here. Nothing in this class cancels it, so those calls end
        /// only by completing or failing.
        /// </summary>
        CancellationTokenSource _source = new CancellationTokenSource();
        private string _pageTitle;
        public string PageTitle
        {
            get => _pageTitle;
            set
            {
                SetProperty(ref _pageTitle, value);
            }
        }

        /// <summary>
        /// Header whose lines are shown. Its ID keys every local line query, and ServerHeaderID
        /// keys the team sync. IsInspection == "Y" switches on inspection mode, and ItemCount with
        /// DisplayName feed PageTitle.
        /// </summary>
        private BarcodeHeaderModel _selectedHeader;
        public BarcodeHeaderModel SelectedHeader
        {
            get => _selectedHeader;
            set
            {
                SetProperty(ref _selectedHeader, value);
            }
        }

        public ICommand ScannerResultReceivedCommand { get; }
        public ICommand BarcodeDetectedCommand { get; }
        public ICommand ScannerStatusChangedCommand { get; }
        public ICommand OrderQtyEntryFocusedCommand { get; }
        public ICommand OrderQtyTextChangedCommand { get; }
        public ICommand ImportToExcelCommand { get; }
        public ICommand ExportToExcelCommand { get; }
        public ICommand ScannerSettingCommand { get; }
        public ICommand LineItemEditCommand { get; }
        public ICommand LineItemDeleteCommand { get; }
        public ICommand OrderQtyEntryTextChangedCommand { get; }
        public ICommand SendToPCCommand { get; }
        public ICommand BarcodeManualInputCommand { get; }
        public ICommand ScanListSortCommand { get; }
        /// <summary>
        /// Only ScanListSort uses this navigation object; the other popups go through
        /// Application.Current.MainPage.Navigation. The owning page must assign it before the sort
        /// command runs.
        /// </summary>
        public INavigation Navigation;

        private bool _isAbleCamera;
        public bool IsAbleCamera
        {
            get => _isAbleCamera;
            set
            {
                SetProperty(ref _isAbleCamera, value);
            }
        }

        /// <summary>
        /// Height of the camera row. It starts from Settings.ScanViewHeight, drops to 0 when a
        /// disconnected status asks for the camera view to be hidden, and returns to the setting on
        /// any other status.
        /// </summary>
        private int _mainGridRowHeightForCamera;
        public int MainGridRowHeightForCamera
        {
            get => _mainGridRowHeightForCamera;
            set
            {
                SetProperty(ref _mainGridRowHeightForCamera, value);
            }
        }

        /// <summary>
        /// Row highlighted in the list. Scans, inserts and edits set it, and sorting and deletion
        /// clear it to null.
        /// </summary>
        private ProductListItem _selectedItem;
        public ProductListItem SelectedItem
        {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value); }
        }

        private string _newProduct;
        public string NewProduct
        {
            get { return _newProduct; }
            set { SetProperty(ref _newProduct, value); }
        }

        private string _scannerStatus;
        public string ScannerStatus
        {
            get { return _scannerStatus; }
            set { SetProperty(ref _scannerStatus, value); }
        }

        /// <summary>
        /// Set only by ScannerStatusChanged: "#ff4444" for a disconnected scanner and "#669900" for
        /// any other status.
        /// </summary>
        private Xamarin.Forms.Color _scannerStatusColor;
        public Xamarin.Forms.Color ScannerStatusColor
        {
            get { return _scannerStatusColor; }
            set { SetProperty(ref _scannerStatusColor, value); }
        }

        /// <summary>
        /// The view assigns both fields. _cameraPreview is always called through ?., so it may stay
        /// null. _collectionView is called directly in NewItemInsert and ScannerResultReceived, so
        /// it must be assigned before scans arrive.
        /// </summary>
        public CollectionView _collectionView;
        public CameraPreview _cameraPreview;

        /// <summary>
        /// Rows on screen, one per stored line of SelectedHeader. The constructor registers it for
        /// collection synchronization, so access from other threads goes through
        /// ObservableCollectionCallback's lock.
        /// </summary>
        private ObservableRangeCollection<ProductListItem> _searchResult = new ObservableRangeCollection<ProductListItem>();
        public ObservableRangeCollection<ProductListItem> SearchResult
        {
            get { return _searchResult; }
            set { SetProperty(ref _searchResult, value); }
        }

        private int _barcodeScanButtonHeight;
        public int BarcodeScanButtonHeight
        {
            get => _barcodeScanButtonHeight;
            set
            {
                SetProperty(ref _barcodeScanButtonHeight, value);
            }
        }
        
        /// <summary>
        /// Starts as "Scan". In inspection mode it becomes "Scan (n)", where n counts rows whose
        /// ScanDate is not empty.
        /// </summary>
        public string _scanButtonName;
        public string ScanButtonName
        {
            get => _scanButtonName;
            set
            {
                SetProperty(ref _scanButtonName, value);
            }
        }

        /// <summary>
        /// Sum of OrderQty over SearchResult. It is recomputed after inserts, saves, deletes and
        /// reloads; for example, rows with 1, 2.5 and 0 give 3.5.
        /// </summary>
        public double _scanCount4EA;
        public double ScanCount4EA
        {
            get => _scanCount4EA;
            set
            {
                SetProperty(ref _scanCount4EA, value);
            }
        }

        /// <summary>
        /// Starts at 1, and nothing in this class changes it.
        /// </summary>
        private double _maxZoom = 1;
        public double MaxZoom
        {
            get => _maxZoom;
            set
            {
                SetProperty(ref _maxZoom, value);
            }
        }
        
        /// <summary>
        /// Last choice from the sort popup, starting as NoSorting. It is handed back to the popup
        /// each time it opens, and later sorts replace it.
        /// </summary>
        private SortingType _sortingType = SortingType.NoSorting;
        private bool _isRefreshing;

        private readonly IUserDialogs _userDialogs;
        BarcodeDatabase _database;
        /// <summary>
        /// The commands with a CanExecute all read IsControlEnable. The UI sees a change only after
        /// ChangeCanExecute is raised on that command, which is why the methods below toggle the
        /// flag and then call it.
        /// </summary>
        public BarcodeLineItemViewModel()
        {
            // The main-thread callback fills _database later, so the field stays null until the
            // awaited Instance completes. Only the alternate-barcode lookup in
            // ScannerResultReceived uses the field; the other methods await
            // BarcodeDatabase.Instance themselves.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                _database = await BarcodeDatabase.Instance;
            });
            ScanButtonName = "Scan";
            // A null context plus ObservableCollectionCallback makes Xamarin.Forms route its reads
            // and writes of SearchResult through that callback.
            BindingBase.EnableCollectionSynchronization(SearchResult, null, ObservableCollectionCallback);
            // Camera scans and NewBarcodeInsertCompleted both end in ScannerResultReceived, so
            // both kinds of input follow the same duplicate, inspection and alternate-barcode
            // rules.
            BarcodeDetectedCommand = new Command<string>(async (obj) =>
            {
                await ScannerResultReceived(obj);
            });

            ScannerStatusChangedCommand = new Command<ScannerStatusModel>((ScannerStatusModel obj) => ScannerStatusChanged(obj));

            ImportToExcelCommand = new Command(async () => await ImportToExcel(), () => IsControlEnable);

            ExportToExcelCommand = new Command(async () => await ExportToExcel(), () => IsControlEnable);

            SendToPCCommand = new Command(async () => await SendToPC(), () => IsControlEnable);

            LineItemEditCommand = new Command<int>(async (int obj) => await LineItemEdit(obj), (int obj) => IsControlEnable);

            LineItemDeleteCommand = new Command(async () => await LineItemDelete(), () => IsControlEnable);

            BarcodeManualInputCommand = new Command(async () => await BarcodeManualInput(), () => IsControlEnable);

            ScanListSortCommand = new Command(async () => await ScanListSort(), () => IsControlEnable);

            OrderQtyEntryTextChangedCommand = new Command<ProductListItem>(async (obj) => await OrderQtyEntryTextChanged(obj), (ProductListItem obj) => IsControlEnable);
            // The camera row and scan button start at their saved sizes. The camera counts as
            // available until a status change says otherwise.
            MainGridRowHeightForCamera = Settings.ScanViewHeight;
            BarcodeScanButtonHeight = Settings.BarcodeScanButtonHeight;
            IsAbleCamera = true;
            _userDialogs = UserDialogs.Instance;
        }

        /// <summary>
        /// Opens the sort popup with the current choice. The reordering itself happens in
        /// ScanListSortClosedEvent, which the popup raises. Controls and scanning come back only
        /// after the awaited popup closes.
        /// </summary>
        private async Task ScanListSort()
        {
            _cameraPreview?.CameraScanningChanged(false);
            IsControlEnable = false;
            (ScanListSortCommand as Command).ChangeCanExecute();
            BarcodeLineItemSortPage sortPage = new BarcodeLineItemSortPage(_sortingType);
            sortPage.ClosedEvent += ScanListSortClosedEvent;
            await Navigation.ShowPopupAsync(sortPage);
            IsControlEnable = true;
            (ScanListSortCommand as Command).ChangeCanExecute();
            _cameraPreview?.CameraScanningChanged(true);
        }

        /// <summary>
        /// Maps each SortingType to one key and one direction. For example, BarcodeAsc on "B2",
        /// "A1", "B10" gives "A1", "B10", "B2", because barcodes compare as strings, not numbers.
        /// Neither NoSorting nor an unmatched value changes the list, so NoSorting keeps the
        /// current order rather than restoring the scan order.
        /// </summary>
        public void ScanListSortClosedEvent(SortingType sortingType)
        {
            SelectedItem = null;
            // The snapshot matters because OrderBy is lazy. SearchResult is cleared before the
            // sorted sequence is read, so a query over the live collection would enumerate an
            // empty list.
            var results = SearchResult.ToList();
            IEnumerable<ProductListItem> resultSort = new List<ProductListItem>();
            _sortingType = sortingType;

            if (sortingType == SortingType.NoSorting)
            {
                resultSort = results;
            }
            else if (sortingType == SortingType.BarcodeAsc)
            {
                resultSort = results.OrderBy(t => t.Barcode); ;
            }
            else if (sortingType == SortingType.BarcodeDesc)
            {
                resultSort = results.OrderByDescending(t => t.Barcode);
            }
            else if (sortingType == SortingType.BarcodeNameAsc)
            {
                resultSort = results.OrderBy(t => t.BarcodeName); ;
            }
            else if (sortingType == SortingType.BarcodeNameDesc)
            {
                resultSort = results.OrderByDescending(t => t.BarcodeName);
            }
            else if (sortingType == SortingType.LocationAsc)
            {
                resultSort = results.OrderBy(t => t.Location); ;
            }
            else if (sortingType == SortingType.LocationDesc)
            {
                resultSort = results.OrderByDescending(t => t.Location);
            }
            else if (sortingType == SortingType.ExpiryDateAsc)
            {
                resultSort = results.OrderBy(t => t.ExpiryDate); ;
            }
            else if (sortingType == SortingType.ExpiryDateDesc)
            {
                resultSort = results.OrderByDescending(t => t.ExpiryDate);
            }
            else if (sortingType == SortingType.OrderQtyAsc)
            {
                resultSort = results.OrderBy(t => t.OrderQty); ;
            }
            else if (sortingType == SortingType.OrderQtyDesc)
            {
                resultSort = results.OrderByDescending(t => t.OrderQty);
            }
            else if (sortingType == SortingType.InstructQtyAsc)
            {
                resultSort = results.OrderBy(t => t.InstructQty); ;
            }
            else if (sortingType == SortingType.InstructQtyDesc)
            {
                resultSort = results.OrderByDescending(t => t.InstructQty);
            }
            else if (sortingType == SortingType.ScannedAsc)
            {
                resultSort = results.OrderBy(t => t.ScanDate); ;
            }
            else if (sortingType == SortingType.ScannedDesc)
            {
                resultSort = results.OrderByDescending(t => t.ScanDate);
            }
            else if (sortingType == SortingType.DiffQtyAsc)
            {
                resultSort = results.OrderBy(t => t.DiffQty); ;
            }
            else if (sortingType == SortingType.DiffQtyDesc)
            {
                resultSort = results.OrderByDescending(t => t.DiffQty);
            }
            else
            {
                resultSort = results;
            }

            // Clear followed by AddRange with Reset sends a single reset for the new contents
            // rather than one notification per row.
            if (sortingType != SortingType.NoSorting)
            {
                SearchResult.Clear();
                SearchResult.AddRange(resultSort, NotifyCollectionChangedAction.Reset);
            }
        }

        /// <summary>
        /// Runs Xamarin.Forms' access delegate while holding a lock on the collection itself.
        /// Context and writeAccess are ignored, so reads and writes are serialized the same way,
        /// and a null delegate does nothing.
        /// </summary>
        void ObservableCollectionCallback(System.Collections.IEnumerable collection, object context, Action accessMethod, bool writeAccess)
        {
            lock (collection)
            {
                if (null == accessMethod)
                    return;

                accessMethod();
            }
        }

        /// <summary>
        /// Scanning is paused here but resumed in NewBarcodeInsertCompleted, the handler the popup
        /// raises, not after the popup closes.
        /// </summary>
        public async Task BarcodeManualInput()
        {
            _cameraPreview?.CameraScanningChanged(false);
            IsControlEnable = false;
            (BarcodeManualInputCommand as Command).ChangeCanExecute();
            BarcodeLineItemManualInputView manualInputView = new BarcodeLineItemManualInputView();
            manualInputView.NewBarcodeInsertEvent += NewBarcodeInsertCompleted;
            await Application.Current.MainPage.Navigation.ShowPopupAsync(manualInputView);
            IsControlEnable = true;
            (BarcodeManualInputCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Async void event handler raised by the manual input popup. Null or empty input skips the
        /// scan, but scanning is still resumed. Other input is trimmed first, so " 4901 " is
        /// processed as "4901".
        /// </summary>
        public async void NewBarcodeInsertCompleted(string newBarcode)
        {
            if (!string.IsNullOrEmpty(newBarcode))
            {
               await ScannerResultReceived(newBarcode.Trim());
            }
            _cameraPreview?.CameraScanningChanged(true);
        }

        /// <summary>
        /// Runs the same settings checks as SendToPC, then pushes this header's local lines to the
        /// team server. Unlike SendToPC, it does not merge the server's reply into the database. It
        /// only warns when the push fails, and its early stops touch no controls.
        /// </summary>
        public async Task TeamDataSync()
        {
            var dataBase = await BarcodeDatabase.Instance;

            // The flags are tried in order, and only the first true one applies. With none set,
            // the local scan count decides.
            if (Settings.IsSubValid)
            {
                // An exception from validation is swallowed, and the flow goes on to the
                // team-share step as if the check had passed.
                try
                {
                    var resultValidateCheck = await UserValidateService.Run();
                    if (resultValidateCheck != null)
                    {
                        // "00" passes. Of the other codes only "10" stops here, showing the
                        // translated warning and WaitTime; any other non-"00" code continues.
                        if (resultValidateCheck.Code != "00")
                        {
                            if (resultValidateCheck.Code == "10")
                            {
                                // The message is the translated ValidateWarning, a blank line,
                                // then the wait time; a WaitTime of 30 ends the text with "Wait
                                // Time : 30".
                                string aaa = new TranslateExtension() { Text = AppResources.ValidateWarning }.Text + "\n\n" + "Wait Time : " + resultValidateCheck.WaitTime.ToString();
                                await DisplayAlert("No Valid", aaa);
                                return;
                            }

                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            else if (Settings.IsSubValidTeam)
            {
                try
                {
                    var resultTeamValidateCheck = await UserValidateServiceTeam.Run();
                    if (resultTeamValidateCheck != null)
                    {
                        if (resultTeamValidateCheck.Code != "00")
                        {
                            // Besides "10", the team check stops on "29", "30" and "34", each with
                            // its own translated message. Other codes fall through and continue.
                            if (resultTeamValidateCheck.Code == "10")
                            {
                                string aaa = new TranslateExtension() { Text = AppResources.ValidateWarning }.Text + "\n\n" + "Wait Time : " + resultTeamValidateCheck.WaitTime.ToString();
                                await DisplayAlert("No Valid", aaa);
                                return;
                            }
                            else if (resultTeamValidateCheck.Code == "29")
                            {
                                TranslateExtension text = new TranslateExtension() { Text = AppResources.PayTeamWarning29 };
                                await DisplayAlert("No Valid", text.Text);
                                return;
                            }
                            else if (resultTeamValidateCheck.Code == "30")
                            {
                                TranslateExtension texts = new TranslateExtension() { Text = AppResources.PayTeamWarning30 };
                                await DisplayAlert("No Valid", texts.Text);
                                return;
                            }
                            else if (resultTeamValidateCheck.Code == "34")
                            {
                                TranslateExtension texts = new TranslateExtension() { Text = AppResources.PayTeamWarning34 };
                                await DisplayAlert("No Valid", texts.Text);
                                return;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            else if (Settings.IsPayTeam)
            {
                // Not awaited: the team checks run on a pool thread while this method goes on, and
                // their exceptions are swallowed.
                Task.Run(async () =>
                {
                    try
                    {
                        SyncSubsStatusService SyncSub = SyncSubsStatusService.GetInstance();
                        await SyncSub.CheckTeam();
                        await SyncSub.CheckPayTeamInfo();
                    }
                    catch (Exception)
                    {
                    }
                });

            }
            else
            {
                // With no validation flag set, a scan count above 50 ends the method silently; a
                // count of exactly 50 continues.
                var countt = await dataBase.GetBarcodeScanCountAsync();
                if (countt > 50)
                {
                    return;
                }
            }

            // Team sharing needs all three flags. The push sends every line from
            // GetAllDataLineItemAsync under the header's ServerHeaderID.
            if (Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamDataShare)
            {
                var localBarcodeItems = await dataBase.GetAllDataLineItemAsync<BarcodeItemsModel>(SelectedHeader.ID);
                BarcodeItemsSetReq bSetReq = new BarcodeItemsSetReq()
                {
                    ServerHeaderID = SelectedHeader.ServerHeaderID,
                    BarcodeItems = localBarcodeItems.ToList()
                };

                var res = await AzureFunctionService.Instance.SetBarcodeItems(bSetReq, _source.Token);

                // Failure means a null reply, null BarcodeItems, or a code other than "00". The
                // alert reads "code,text": "21" or "26" picks its own text, any other code gets
                // TeamWarning, and a null reply leaves the code empty, as in ",<TeamWarning
                // text>".
                if (res == null || res.BarcodeItems == null || res.Code != "00")
                {
                    string codemsg = string.Empty;
                    if (res?.Code == "21")
                    {
                        var lang = new TranslateExtension() { Text = AppResources.TeamMsg21 }; ;
                        codemsg = $"{res?.Code},{lang.Text}";
                    }
                    else if (res?.Code == "26")
                    {
                        var langText = new TranslateExtension() { Text = AppResources.TeamMsg26 }; ;
                        codemsg = $"{res?.Code},{langText.Text}";
                    }
                    else
                    {
                        var lang = new TranslateExtension() { Text = AppResources.TeamWarning };
                        codemsg = $"{res?.Code},{lang.Text}";
                    }

                    await Application.Current.MainPage.DisplayAlert("Warning", codemsg, "OK");
                }
            }
        }

        /// <summary>
        /// Disables the four file and send commands, then runs these steps: internet check,
        /// AppUpdate.Run, validation, team merge when enabled, and a socket push when
        /// Settings.ServerIP is set. Each early exit repeats the same restore block, and any new
        /// exit must do the same or scanning and buttons stay disabled.
        /// </summary>
        private async Task SendToPC()
        {
            _cameraPreview?.CameraScanningChanged(false);
            IsControlEnable = false;
            // Only import, export, send and delete get ChangeCanExecute here; the edit, manual
            // input, sort and quantity commands keep their last evaluated state.
            IsBusy = true;
            (ImportToExcelCommand as Command).ChangeCanExecute();
            (ExportToExcelCommand as Command).ChangeCanExecute();
            (SendToPCCommand as Command).ChangeCanExecute();
            (LineItemDeleteCommand as Command).ChangeCanExecute();
            var database = await BarcodeDatabase.Instance;
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                TranslateExtension text = new TranslateExtension() { Text = AppResources.InternetCheck };
                await DisplayAlert("No internet", text.Text);
                _cameraPreview?.CameraScanningChanged(true);
                IsControlEnable = true;
                IsBusy = false;
                (ImportToExcelCommand as Command).ChangeCanExecute();
                (ExportToExcelCommand as Command).ChangeCanExecute();
                (SendToPCCommand as Command).ChangeCanExecute();
                (LineItemDeleteCommand as Command).ChangeCanExecute();
                return;
            }

            // When AppUpdate.Run returns false the method stops, and no message is shown from
            // here.
            var resultUpdate = await AppUpdate.Run();
            if (!resultUpdate)
            {
                _cameraPreview?.CameraScanningChanged(true);
                IsControlEnable = true;
                IsBusy = false;
                (ImportToExcelCommand as Command).ChangeCanExecute();
                (ExportToExcelCommand as Command).ChangeCanExecute();
                (SendToPCCommand as Command).ChangeCanExecute();
                (LineItemDeleteCommand as Command).ChangeCanExecute();
                return;
            }

            // The checks match TeamDataSync, but every stop here also restores the camera,
            // IsControlEnable, IsBusy and the four commands.
            if (Settings.IsSubValid)
            {
                try
                {
                    var resultValidateCheck = await UserValidateService.Run();
                    if (resultValidateCheck != null)
                    {
                        if (resultValidateCheck.Code != "00")
                        {
                            if (resultValidateCheck.Code == "10")
                            {
                                string aaa = new TranslateExtension() { Text = AppResources.ValidateWarning }.Text + "\n\n" + "Wait Time : " + resultValidateCheck.WaitTime.ToString();
                                await DisplayAlert("No Valid", aaa);
                                _cameraPreview?.CameraScanningChanged(true);
                                IsControlEnable = true;
                                IsBusy = false;
                                (ImportToExcelCommand as Command).ChangeCanExecute();
                                (ExportToExcelCommand as Command).ChangeCanExecute();
                                (SendToPCCommand as Command).ChangeCanExecute();
                                (LineItemDeleteCommand as Command).ChangeCanExecute();
                                return;
                            }

                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            else if (Settings.IsSubValidTeam)
            {
                try
                {
                    var resultTeamValidateCheck = await UserValidateServiceTeam.Run();
                    if (resultTeamValidateCheck != null)
                    {
                        if (resultTeamValidateCheck.Code != "00")
                        {
                            if (resultTeamValidateCheck.Code == "10")
                            {
                                string aaa = new TranslateExtension() { Text = AppResources.ValidateWarning }.Text + "\n\n" + "Wait Time : " + resultTeamValidateCheck.WaitTime.ToString();
                                await DisplayAlert("No Valid", aaa);
                                _cameraPreview?.CameraScanningChanged(true);
                                IsControlEnable = true;
                                IsBusy = false;
                                (ImportToExcelCommand as Command).ChangeCanExecute();
                                (ExportToExcelCommand as Command).ChangeCanExecute();
                                (SendToPCCommand as Command).ChangeCanExecute();
                                (LineItemDeleteCommand as Command).ChangeCanExecute();
                                return;
                            }
                            else if (resultTeamValidateCheck.Code == "29")
                            {
                                TranslateExtension text = new TranslateExtension() { Text = AppResources.PayTeamWarning29 };
                                await DisplayAlert("No Valid", text.Text);
                                _cameraPreview?.CameraScanningChanged(true);
                                IsControlEnable = true;
                                IsBusy = false;
                                (ImportToExcelCommand as Command).ChangeCanExecute();
                                (ExportToExcelCommand as Command).ChangeCanExecute();
                                (SendToPCCommand as Command).ChangeCanExecute();
                                (LineItemDeleteCommand as Command).ChangeCanExecute();
                                return;
                            }
                            else if (resultTeamValidateCheck.Code == "30")
                            {
                                TranslateExtension texts = new TranslateExtension() { Text = AppResources.PayTeamWarning30 };
                                await DisplayAlert("No Valid", texts.Text);
                                _cameraPreview?.CameraScanningChanged(true);
                                IsControlEnable = true;
                                IsBusy = false;
                                (ImportToExcelCommand as Command).ChangeCanExecute();
                                (ExportToExcelCommand as Command).ChangeCanExecute();
                                (SendToPCCommand as Command).ChangeCanExecute();
                                (LineItemDeleteCommand as Command).ChangeCanExecute();
                                return;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            else if (Settings.IsPayTeam)
            {
                Task.Run(async () =>
                {
                    try
                    {
                        SyncSubsStatusService SyncSub = SyncSubsStatusService.GetInstance();
                        await SyncSub.CheckTeam();
                        await SyncSub.CheckPayTeamInfo();
                    }
                    catch (Exception)
                    {
                    }
                });
            }
            else
            {
                // Over 50 scans, the alert adds the count to the translated FreeWarning. For 51
                // the text is "<FreeWarning> ", a blank line, then "Count : 51".
                var countt = await database.GetBarcodeScanCountAsync();
                if (countt > 50)
                {
                    TranslateExtension text = new TranslateExtension() { Text = AppResources.FreeWarning };
                    var strMsg = $"{text.Text} {"\n\nCount :"} {countt.ToString()}";
                    await DisplayAlert("No Valid", strMsg);
                    _cameraPreview?.CameraScanningChanged(true);
                    IsControlEnable = true;
                    IsBusy = false;
                    (ImportToExcelCommand as Command).ChangeCanExecute();
                    (ExportToExcelCommand as Command).ChangeCanExecute();
                    (SendToPCCommand as Command).ChangeCanExecute();
                    (LineItemDeleteCommand as Command).ChangeCanExecute();
                    return;
                }
            }

            // Pushes the local lines, then merges what the server sends back into the local
            // database and rebuilds the list from it.
            if (Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamDataShare)
            {
                var localBarcodeItems = await database.GetAllDataLineItemAsync<BarcodeItemsModel>(SelectedHeader.ID);
                BarcodeItemsSetReq bSetReq = new BarcodeItemsSetReq()
                {
                    ServerHeaderID = SelectedHeader.ServerHeaderID,
                    BarcodeItems = localBarcodeItems.ToList()
                };

                var res = await AzureFunctionService.Instance.SetBarcodeItems(bSetReq, _source.Token);
                if (res != null && res.BarcodeItems != null && res.Code == "00")
                {
                    // Server rows marked IsUse "N" go to DelTeamLineItemAsync for removal under
                    // this header. Rows marked "Y" are kept and matched to local rows below.
                    var cloudBarcodeItems = res.BarcodeItems.Where(i => i.IsUse == "N").ToList();

                    database.DelTeamLineItemAsync(cloudBarcodeItems, SelectedHeader.ID);

                    var _saveItems = res.BarcodeItems.Where(i => i.IsUse == "Y").ToList();

                    var localHeaderItems = await database.GetDataLineItemAsync<BarcodeItemsModel>(SelectedHeader.ID);

                    foreach (var item in _saveItems)
                    {
                        // A server row matches a local row when Team, ServerHeaderID and Guid are
                        // equal. A match takes the local ID so the update overwrites that row;
                        // otherwise ID -1 sends it to the insert list. Both are re-bound to
                        // SelectedHeader.ID. For example, Guid g1 stored locally as ID 17 is
                        // updated as 17, while an unknown g2 is inserted.
                        var localItems = localHeaderItems.Where(i => i.Team == item.Team && i.ServerHeaderID == item.ServerHeaderID && i.Guid == item.Guid).FirstOrDefault();
                        if (localItems == null)
                        {
                            item.ID = -1;
                            item.HeaderID = SelectedHeader.ID;
                        }
                        else
                        {
                            item.ID = localItems.ID;
                            item.HeaderID = SelectedHeader.ID;
                        }

                    }

                    // The split on ID > 0 relies on the loop above, which gives every kept row
                    // either a local ID or -1.
                    var updateItems = _saveItems.Where(i => i.ID > 0).ToList();
                    await database.UpdateAllAsync<BarcodeItemsModel>(updateItems);

                    var insertItems = _saveItems.Where(i => i.ID <= 0).ToList();
                    await database.InsertAllAsync<BarcodeItemsModel>(insertItems);

                    // Rebuilds SearchResult from the merged database the same way OnAppearing
                    // does, so the screen shows the server's version afterwards.
                    var ListBarcodeItem = await database.GetDataLineItemAsync<BarcodeItemsModel>(SelectedHeader.ID);

                    SelectedHeader.ItemCount = ListBarcodeItem.Count;
                    PageTitle = SelectedHeader.DisplayName;

                    SearchResult.Clear();
                    var resultItemsToAdd = new List<ProductListItem>();
                    string time = string.Empty;
                    foreach (var item in ListBarcodeItem)
                    {
                        // ScanDateShort is the time part of ScanDate when it matches "yyyy-MM-dd
                        // HH:mm:ss" exactly. Empty ScanDate, as on imported rows, or any other
                        // shape gives an empty string.
                        if (DateTime.TryParseExact(item.ScanDate, "yyyy-MM-dd HH:mm:ss", null, DateTimeStyles.None, out var dateTime))
                        {
                            time = dateTime.ToString("HH:mm:ss");
                        }
                        else
                        {
                            time = string.Empty;
                        }
                        resultItemsToAdd.Add(new ProductListItem
                        {
                            ID = item.ID,
                            HeaderID = item.HeaderID,
                            Barcode = item.Barcode,
                            BarcodeName = item.BarcodeName,
                            OrderQty = item.OrderQty,
                            Location = item.Location,
                            ExpiryDate = item.ExpiryDate,
                            Comment = item.Comment,
                            InstructQty = item.InstructQty,
                            ScanDate = item.ScanDate,
                            ScanDateShort = time,
                            ModifyDate = item.ModifyDate,
                            AddInfo = string.IsNullOrEmpty(item.AddInfo) ? "" : item.AddInfo,
                            Team = item.Team,
                            ServerHeaderID = item.ServerHeaderID,
                            ServerLineID = item.ServerLineID,
                            Guid = item.Guid,
                            IsUse = string.IsNullOrEmpty(item.IsUse) ? "Y" : item.IsUse,
                        });
                    }
                    // The list was cleared above, so a single reset replaces the whole display.
                    SearchResult.AddRange(resultItemsToAdd, NotifyCollectionChangedAction.Reset);
                    // Inspection mode counts rows whose ScanDate is not empty as scanned. With 10
                    // lines of which 3 are scanned, the button reads "Scan (3)" and the title
                    // "(10/3) <Title>".
                    if (SelectedHeader.IsInspection == "Y")
                    {
                        ScanButtonName = $"Scan ({SearchResult.Where(i => i.ScanDate != "").Count()})";
                        PageTitle = $"({SelectedHeader.ItemCount.ToString()}/{SearchResult.Where(i => i.ScanDate != "").Count()}) {SelectedHeader.Title}";
                    }
                    ScanCount4EA = SearchResult.Select(x => x.OrderQty).Sum();
                }
                else
                {
                    string codemsg = string.Empty;
                    if (res?.Code == "21")
                    {
                        var lang = new TranslateExtension() { Text = AppResources.TeamMsg21 }; ;
                        codemsg = $"{res?.Code},{lang.Text}";
                    }
                    else if (res?.Code == "26")
                    {
                        var langText = new TranslateExtension() { Text = AppResources.TeamMsg26 }; ;
                        codemsg = $"{res?.Code},{langText.Text}";
                    }
                    else
                    {
                        var lang = new TranslateExtension() { Text = AppResources.TeamWarning };
                        codemsg = $"{res?.Code},{lang.Text}";
                    }

                    await Application.Current.MainPage.DisplayAlert("Warning", codemsg, "OK");
                }
            }

            // With a server address set, the stored header and its lines are serialized to JSON
            // and sent as a "PUSH" command. Push runs on a pool thread through StartNew, and its
            // returned string becomes the alert text.
            if (!string.IsNullOrEmpty(Settings.ServerIP))
            {
                //DB -> JSON
                BarcodeHeaderModel header = await database.GetDataAsync<BarcodeHeaderModel>(SelectedHeader.ID);
                string jsonHeader = JsonConvert.SerializeObject(header);

                IList<BarcodeItemsModel> lineItem = await database.GetDataLineItemAsync<BarcodeItemsModel>(SelectedHeader.ID);

                string jsonItems = JsonConvert.SerializeObject(lineItem);

                var requestDic = new Dictionary<string, string>()
                {
                    { "CMD", "PUSH" },
                    { "UDID", Settings.UDID },
                    { "USER_NAME", Settings.TeamUserName },
                    { "HEADER", jsonHeader },
                    { "ITEM", jsonItems },
                    { "EOF", "<EOF>" }
                };
                var response = Task<string>.Factory.StartNew(() =>
                {
                    return SocketClient.Instance.Push(requestDic);
                });
                
                await Application.Current.MainPage.DisplayAlert("Send", await response, "OK");
            }

            // Normal completion restores the same state that every early exit restores.
            _cameraPreview?.CameraScanningChanged(true);
            IsControlEnable = true;
            IsBusy = false;
            (ImportToExcelCommand as Command).ChangeCanExecute();
            (ExportToExcelCommand as Command).ChangeCanExecute();
            (SendToPCCommand as Command).ChangeCanExecute();
            (LineItemDeleteCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// 신규 바코드 스캔
        /// </summary>
        private async Task ScannerResultReceived(string scanResult)
        {
            // The whole scan runs inside a catch-all, so any exception ends that scan with no
            // message. This includes a null SelectedHeader, _database or _collectionView.
            try
            {
                if (!string.IsNullOrEmpty(scanResult))
                {
                    var scanResultValue = string.Empty;
                    // Each scan adds 1 by default, or 0 when Settings.IsScanDefaultQuantityZero is
                    // on.
                    var scanQty = Settings.IsScanDefaultQuantityZero ? 0 : 1;

                    // With alternate barcodes on, a master entry that has an AlterBarcode replaces
                    // the scanned code and its AlterQty replaces the quantity. scanResultValue
                    // keeps the replacement for BarcodeDuplicatePage and stays empty otherwise.
                    // This lookup needs the _database field set by the constructor.
                    if (Settings.IsAlterBarcode)
                    {
                        BarcodeModel alterBarcode = await _database.GetBarcodeAsync(scanResult);
                        if (alterBarcode != null && !string.IsNullOrEmpty(alterBarcode.AlterBarcode))
                        {
                            scanResultValue = alterBarcode.AlterBarcode;
                            scanResult = alterBarcode.AlterBarcode;
                            scanQty = alterBarcode.AlterQty;
                        }
                    }
                    //inspect 용
                    if (SelectedHeader.IsInspection == "Y")
                    {
                        // Inspection mode accepts only barcodes already in the list. An unknown
                        // code pauses scanning, shows InspectWarning titled with that code, and
                        // ends the scan without changes.
                        var foundItem = SearchResult.FirstOrDefault(i => i.Barcode == scanResult);
                        if (foundItem == null)
                        {
                            _cameraPreview?.CameraScanningChanged(false);
                            TranslateExtension text = new TranslateExtension() { Text = AppResources.InspectWarning };
                            await DisplayAlert(scanResult, text.Text);
                            _cameraPreview?.CameraScanningChanged(true);
                            return;
                        }
                    }
                    // With IsScanDuplicate on, every scan inserts a new row, even for a barcode
                    // already listed. No popup, repeat beep or over-count check follows.
                    if (Settings.IsScanDuplicate)
                    {
                        await NewItemInsert(scanResult, scanQty);
                    }
                    else
                    {
                        // Otherwise the first row with the same barcode is reused, and a new row
                        // is inserted only when none exists.
                        var productListItem = SearchResult.FirstOrDefault(i => i.Barcode == scanResult);
                        if (productListItem == null)
                        {
                            // A newly inserted row can open the quantity popup. Closing it selects
                            // the item the popup returns.
                            productListItem = await NewItemInsert(scanResult, scanQty);
                            if (Settings.IsQuantityInputPopup)
                            {
                                _cameraPreview?.CameraScanningChanged(false);
                                BarcodeDuplicatePage newItemPage = new BarcodeDuplicatePage(productListItem, scanResultValue, scanQty);
                                newItemPage.ClosedEvent += (barcode) => { SelectedItem = barcode; };
                                await Application.Current.MainPage.Navigation.ShowPopupAsync(newItemPage);
                                _cameraPreview?.CameraScanningChanged(true);
                            }
                        }
                        else
                        {
                            // For an existing row, the popup's returned item replaces the local
                            // reference, so RowChangeProcess below saves the popup's version.
                            if (Settings.IsScanDuplicateInput || Settings.IsQuantityInputPopup)
                            {
                                _cameraPreview?.CameraScanningChanged(false);
                                BarcodeDuplicatePage dupPage = new BarcodeDuplicatePage(productListItem, scanResultValue, scanQty);
                                dupPage.ClosedEvent += (barcode) => { productListItem = barcode; };
                                await Application.Current.MainPage.Navigation.ShowPopupAsync(dupPage);
                                _cameraPreview?.CameraScanningChanged(true);
                            }
                            else
                            {
                                // Without a popup, IsScanDuplicateCount refreshes the timestamps,
                                // marks the row "UPDATE" and adds the scan quantity; a row at 3
                                // becomes 4 with the default quantity 1. With neither setting, the
                                // row is left unmarked, so RowChangeProcess saves nothing.
                                if (Settings.IsScanDuplicateCount)
                                {
                                    var nowDate = DateTime.Now;
                                    productListItem.ScanDate = nowDate.ToString("yyyy-MM-dd HH:mm:ss");
                                    productListItem.ScanDateShort = nowDate.ToString("HH:mm:ss");
                                    productListItem.ModifyDate = nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                    productListItem.ScanStatus = "UPDATE";
                                    productListItem.OrderQty += scanQty;
                                }
                            }

                            // Saving, scrolling and selecting run on every repeat scan of an
                            // existing row, whichever branch above was taken.
                            await RowChangeProcess(productListItem);
                            _collectionView.ScrollTo(productListItem, position: ScrollToPosition.Center);
                            SelectedItem = productListItem;

                            if (Settings.IsDoubleScanBeep)
                            {
                                DependencyService.Get<ICautionBeep>().Play();
                            }

                            // The vibration comes 500 ms after the beep call. A device without
                            // vibration, or any other failure, is ignored.
                            if (Settings.IsDoubleScanVibrate)
                            {
                                try
                                {
                                    await Task.Delay(500);
                                    Vibration.Vibrate();
                                }
                                catch (FeatureNotSupportedException)
                                {
                                }
                                catch (Exception)
                                {
                                }
                            }

                            // Warns only when an instructed quantity exists and the counted
                            // quantity exceeds it. InstructQty 5 with OrderQty 6 shows a red
                            // two-second toast "<instruct label>: 5 < <inspection label>: 6" and
                            // beeps. 5 with 5, or any InstructQty of 0, shows nothing.
                            if(productListItem.InstructQty > 0)
                            {
                                if(productListItem.InstructQty < productListItem.OrderQty)
                                {
                                    TranslateExtension instructQtyMsg = new TranslateExtension() { Text = AppResources.InstructQty };
                                    TranslateExtension inspectionQtyMsg = new TranslateExtension() { Text = AppResources.InspectionQty };
                                    _userDialogs.Toast(new ToastConfig(string.Format("{0}: {1} < {2}: {3}", instructQtyMsg.Text, productListItem.InstructQty, inspectionQtyMsg.Text, productListItem.OrderQty))
                                    {
                                        BackgroundColor = Xamarin.Forms.Color.Red,
                                        Duration = TimeSpan.FromSeconds(2)
                                    });
                                    DependencyService.Get<ICautionBeep>().Play();
                                }
                            }
                        }
                    }

                    // Inspection counters are refreshed after every accepted scan, whichever path
                    // it took.
                    if(SelectedHeader.IsInspection == "Y")
                    {
                        ScanButtonName = $"Scan ({SearchResult.Where(i => i.ScanDate != "").Count()})";

                        PageTitle = $"({SelectedHeader.ItemCount.ToString()}/{SearchResult.Where(i => i.ScanDate != "").Count()}) {SelectedHeader.Title}";
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the new row, or a fresh empty ProductListItem when nothing was inserted. The
        /// empty item has ID 0, and callers receive it either way.
        /// </summary>
        private async Task<ProductListItem> NewItemInsert(string scanResult, int qty)
        {
            ProductListItem resultItem = new ProductListItem();
            try
            {
                string barcodeName = string.Empty;
                string location = string.Empty;
                string addInfo = string.Empty;

                var database = await BarcodeDatabase.Instance;
                BarcodeModel barcodeResult = await database.GetBarcodeAsync(scanResult);
                // Name, location and extra info come from the barcode master when present.
                // Otherwise the fields stay empty, unless Settings.IsOnlyScanBarcodeMaster rejects
                // the scan with a beep and no insert.
                if (barcodeResult != null)
                {
                    barcodeName = barcodeResult.BarcodeName;
                    location = barcodeResult.Location;
                    addInfo = barcodeResult.AddInfo;
                }
                else
                {
                    if (Settings.IsOnlyScanBarcodeMaster)
                    {
                        DependencyService.Get<ICautionBeep>().Play();
                        return resultItem;
                    }
                }

                var nowDate = System.DateTime.Now;
                // A new line has no server line yet (ServerLineID -1), gets a fresh Guid, which
                // the team merge matches on, and is stored with IsUse "Y" and IsChange "N".
                BarcodeItemsModel barcodeItemsModel = new BarcodeItemsModel()
                {
                    HeaderID = SelectedHeader.ID,
                    Barcode = scanResult,
                    BarcodeName = barcodeName,
                    OrderQty = qty,
                    InstructQty = 0,
                    ScanDate = nowDate.ToString("yyyy-MM-dd HH:mm:ss"),
                    Location = location,
                    ExpiryDate = string.Empty,
                    Comment = string.Empty,
                    ModifyDate = nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    AddInfo = addInfo,
                    Team = SelectedHeader.Team,
                    ServerHeaderID = SelectedHeader.ServerHeaderID,
                    ServerLineID = -1,
                    Guid = Guid.NewGuid().ToString(),
                    IsUse = "Y",
                    IsChange = "N"
                };
                // InsertAsync's return is used as the row's ID. A value of 0 or less leaves
                // SearchResult, ItemCount and the title untouched.
                int IdResult = await database.InsertAsync<BarcodeItemsModel>(barcodeItemsModel);
                if (IdResult > 0)
                {
                    ProductListItem productListItem = new ProductListItem
                    {
                        ID = IdResult,
                        HeaderID = SelectedHeader.ID,
                        Barcode = scanResult,
                        BarcodeName = barcodeName,
                        OrderQty = qty,
                        InstructQty = 0,
                        ScanDate = barcodeItemsModel.ScanDate,
                        ScanDateShort = nowDate.ToString("HH:mm:ss"),
                        Location = location,
                        ExpiryDate = string.Empty,
                        Comment = string.Empty,
                        ModifyDate = barcodeItemsModel.ModifyDate,
                        AddInfo = addInfo,
                        Team = barcodeItemsModel.Team,
                        ServerHeaderID = barcodeItemsModel.ServerHeaderID,
                        ServerLineID = barcodeItemsModel.ServerLineID,
                        Guid = barcodeItemsModel.Guid,
                        IsUse = "Y",
                    };
                    // NewBarcodePosition 0 puts the row at the top and 1 at the bottom, each with
                    // a matching scroll. Any other value saves and selects the row without adding
                    // it to SearchResult.
                    switch (Settings.NewBarcodePosition)
                    {
                        case 0:
                            SearchResult.Insert(0, productListItem);
                            _collectionView.ScrollTo(productListItem, position: ScrollToPosition.Start);
                            break;
                        case 1:
                            SearchResult.Add(productListItem);
                            _collectionView.ScrollTo(productListItem, position: ScrollToPosition.End);
                            break;
                    }
                    SelectedItem = productListItem;
                    resultItem = productListItem;

                    // ItemCount is incremented rather than recounted. In inspection mode
                    // ScannerResultReceived then overwrites this PageTitle with its
                    // "(total/scanned)" form.
                    SelectedHeader.ItemCount += 1;
                    PageTitle = SelectedHeader.DisplayName;
                }
            }
            catch (Exception)
            {
            }
            // The total is recomputed after the try, even when an insert failed. Only the
            // master-only early return skips it.
            ScanCount4EA = SearchResult.Select(x => x.OrderQty).Sum();
            
            return resultItem;
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public ICommand RefreshCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Only the exact status "Disconnected" counts as disconnected, and it hides the camera row
        /// only when IsCameraViewHide is set. Every other status is treated as connected and
        /// restores the saved camera height.
        /// </summary>
        private void ScannerStatusChanged(ScannerStatusModel scannerStatusModel)
        {
            if (scannerStatusModel.Status == "Disconnected")
            {
                ScannerStatusColor = Xamarin.Forms.Color.FromHex("#ff4444");
                ScannerStatus = AppResources.NotScannAble;
                if (scannerStatusModel.IsCameraViewHide)
                {
                    MainGridRowHeightForCamera = 0;
                    IsAbleCamera = false;
                }
            }
            else
            {
                ScannerStatusColor = Xamarin.Forms.Color.FromHex("#669900");
                ScannerStatus = AppResources.ScannAble;
                MainGridRowHeightForCamera = Settings.ScanViewHeight;
                IsAbleCamera = true;
            }
        }

        /// <summary>
        /// Bulk-inserts the imported rows. A positive result reloads the screen through
        /// OnAppearing, which replaces SearchResult with the stored lines; an empty list or a zero
        /// result leaves the screen as it was.
        /// </summary>
        private async Task ImportToExcelSave(List<BarcodeItemsModel> lstBarcode)
        {
            var dataBase = await BarcodeDatabase.Instance;
            int result = await dataBase.InsertAllAsync<BarcodeItemsModel>(lstBarcode);
            if (result > 0)
            {
                OnAppearing();
            }
        }

        /// <summary>
        /// 바코드 라인 삭제
        /// </summary>
        private async Task LineItemDelete()
        {
            // Only the delete command gets ChangeCanExecute here, though IsControlEnable governs
            // every command.
            _cameraPreview?.CameraScanningChanged(false);
            IsControlEnable = false;
            IsBusy = true;
            (LineItemDeleteCommand as Command).ChangeCanExecute();
            // ToList never returns null, so an empty selection simply skips the dialog. The prompt
            // starts with the count, as in "3, <question>".
            var list = SearchResult.Where(i => i.IsChecked == true).ToList();
            if (list != null && list.Count() > 0)
            {
                TranslateExtension deleteQuestion = new TranslateExtension() { Text = AppResources.DeleteQuestion };
                if (await Application.Current.MainPage.DisplayAlert("Delete", $"{list.Count()}, {deleteQuestion.Text}", "OK", "CANCEL"))
                {
                    var dataBase = await BarcodeDatabase.Instance;
                    var result = dataBase.DeleteLineItemAsync(list);
                    // Only a positive result from DeleteLineItemAsync removes the same rows from
                    // SearchResult, with one reset notification.
                    if (result > 0)
                    {
                        SearchResult.RemoveRange(list, NotifyCollectionChangedAction.Reset);
                    }
                }
            }
            // These run whether rows were deleted, the dialog was cancelled or nothing was
            // checked. ItemCount is reset to the list length and the total recomputed.
            SelectedItem = null;
            SelectedHeader.ItemCount = SearchResult.Count;
            PageTitle = SelectedHeader.DisplayName;
            ScanCount4EA = SearchResult.Select(x => x.OrderQty).Sum();
            IsControlEnable = true;
            IsBusy = false;
            (LineItemDeleteCommand as Command).ChangeCanExecute();
            _cameraPreview?.CameraScanningChanged(true);
        }

        /// <summary>
        /// 바코드 라인 에디트
        /// </summary>
        private async Task LineItemEdit(int obj)
        {
            // obj is a row ID and must exist in SearchResult, because the found item is
            // dereferenced at once. EditItemPage receives the list, IDs and collection view so it
            // can change rows itself.
            _cameraPreview?.CameraScanningChanged(false);
            IsControlEnable = false;
            (LineItemEditCommand as Command).ChangeCanExecute();
            Console.WriteLine("Edit : " + obj);
            ProductListItem productListItem = SearchResult.FirstOrDefault(i => i.ID == obj);
            SelectedItem = productListItem;
            EditItemPage editPage = new EditItemPage(SearchResult, productListItem.HeaderID, productListItem.ID, _collectionView);
            editPage.EditItemClosedEvent += EditItemClosedEvent;
            await Application.Current.MainPage.Navigation.ShowPopupAsync(editPage);
            IsControlEnable = true;
            (LineItemEditCommand as Command).ChangeCanExecute();
            _cameraPreview?.CameraScanningChanged(true);
        }

        public void EditItemClosedEvent()
        {
        }

        /// <summary>
        /// 입력 바코드 라인 업데이트 로직
        /// </summary>
        private async Task RowChangeProcess(ProductListItem item)
        {
            // Saves only when one of the three status flags is exactly "UPDATE". The flags are
            // cleared before the write, so calling again for the same row does not save it twice.
            if (item != null)
            {
                if (item.QtyStatus == "UPDATE" || item.ButtonStatus == "UPDATE" || item.ScanStatus == "UPDATE")
                {
                    item.QtyStatus = string.Empty;
                    item.ButtonStatus = string.Empty;
                    item.ScanStatus = string.Empty;

                    var qty = 0.0;
                    // OrderQty goes through text and StringToDouble before saving; a quantity of 4
                    // is written as 4.0.
                    qty = StringToDouble.Instance.ConvertToDouble(item.OrderQty.ToString());
                    BarcodeDatabase dataBase = await BarcodeDatabase.Instance;
                    // The whole row is rewritten with a new ModifyDate and IsChange "Y". New
                    // inserts use "N", so this marks the line as edited.
                    var model = new BarcodeItemsModel()
                    {
                        ID = item.ID,
                        HeaderID = item.HeaderID,
                        Barcode = item.Barcode,
                        BarcodeName = item.BarcodeName,
                        OrderQty = qty,
                        InstructQty = item.InstructQty,
                        ScanDate = item.ScanDate,
                        Location = item.Location,
                        ExpiryDate = item.ExpiryDate,
                        Comment = item.Comment,
                        ModifyDate = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                        AddInfo = item.AddInfo,
                        Team = item.Team,
                        ServerHeaderID = item.ServerHeaderID,
                        ServerLineID = item.ServerLineID,
                        Guid = item.Guid,
                        IsUse = "Y",
                        IsChange = "Y"
                    };
                    await dataBase.UpdateAsync<BarcodeItemsModel>(model);
                    ScanCount4EA = SearchResult.Select(x => x.OrderQty).Sum();
                }
            }
        }

        /// <summary>
        /// Null is ignored. Any non-empty flag passes this check, but RowChangeProcess saves only
        /// on "UPDATE", so another value leaves the row unsaved and its flags uncleared.
        /// </summary>
        private async Task OrderQtyEntryTextChanged(ProductListItem obj)
        {
            if (obj == null) return;
            if (!string.IsNullOrEmpty(obj.QtyStatus) || !string.IsNullOrEmpty(obj.ButtonStatus) || !string.IsNullOrEmpty(obj.ScanStatus))
            {
                IsControlEnable = false;
                (OrderQtyEntryTextChangedCommand as Command).ChangeCanExecute();
                await RowChangeProcess(obj);
                IsControlEnable = true;
                (OrderQtyEntryTextChangedCommand as Command).ChangeCanExecute();
            }
        }
       
        /// <summary>
        /// 엑셀 받아오기
        /// </summary>
        #region -ImportToExcel-
        private async Task ImportToExcel()
        {
            _cameraPreview?.CameraScanningChanged(false);
            IsControlEnable = false;
            IsBusy = true;
            (ImportToExcelCommand as Command).ChangeCanExecute();

            // Without storage permission the app settings open and the import ends. With
            // permission, cancelling the file picker later restores the controls.
            var permissionResult = await PermissionMethods.AskForRequiredStoragePermission();
            if (!permissionResult)
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
                IsControlEnable = true;
                IsBusy = false;
                (ImportToExcelCommand as Command).ChangeCanExecute();
                _cameraPreview?.CameraScanningChanged(true);
                return;
            }

            Dictionary<DevicePlatform, IEnumerable<string>> customExcelFileTypes = new Dictionary<DevicePlatform, IEnumerable<string>>
            {
                { DevicePlatform.iOS, new[] { "com.microsoft.excel.xls", "org.openxmlformats.spreadsheetml.sheet" } },
                { DevicePlatform.Android, new[] { "application/excel", "application/vnd.ms-excel", "application/x-excel", "application/x-msexcel", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" } }
            };
            FilePickerFileType customFileType = new FilePickerFileType(customExcelFileTypes);
            PickOptions options = new PickOptions
            {
                PickerTitle = "Please select a file",
                FileTypes = customFileType,
            };

            var result = await FilePicker.PickAsync(options);
            if (result != null)
            {
                try
                {
                    // UTF-8 is the fallback encoding. UseHeaderRow makes the first sheet row the
                    // column names, so it is never imported as data, and only the first table is
                    // read.
                    ExcelReaderConfiguration configuration = new ExcelReaderConfiguration()
                    {
                        FallbackEncoding = Encoding.UTF8
                    };
                    using (Stream stream = await result.OpenReadAsync())
                    using (IExcelDataReader excelDataReader = ExcelReaderFactory.CreateReader(stream, configuration))
                    {
                        ExcelDataSetConfiguration ds = new ExcelDataSetConfiguration()
                        {
                            ConfigureDataTable = (_) => new ExcelDataTableConfiguration()
                            {
                                UseHeaderRow = true
                            }
                        };

                        DataSet resultDataSet = excelDataReader.AsDataSet(ds);
                        if (resultDataSet.Tables.Count == 0)
                        {
                            IsControlEnable = true;
                            IsBusy = false;
                            (ImportToExcelCommand as Command).ChangeCanExecute();
                            _cameraPreview?.CameraScanningChanged(true);
                            return;
                        }
                        List<BarcodeItemsModel> lstBarcode = new List<BarcodeItemsModel>();

                        // The column count picks the layout. From 3 to 6 columns, only barcode,
                        // name and quantity are read, so "Barcode, Name, Qty, Note" ignores Note.
                        // Exactly 9 columns also reads instruct quantity, location, expiry and
                        // comment from columns 3 to 6. More than 9 adds extra info, and counts
                        // below 3, 7 or 8 show "File Error".
                        if (resultDataSet.Tables[0].Columns.Count >= 3 &&  resultDataSet.Tables[0].Columns.Count <= 6)
                        {
                            double orderQty = 0;
                            foreach (DataRow dr in resultDataSet.Tables[0].Rows)
                            {
                                // Rows with an empty first cell are skipped. The barcode is
                                // trimmed, and the quantity cell is converted with StringToDouble.
                                if (!string.IsNullOrEmpty(dr[0].ToString()))
                                {
                                    orderQty = StringToDouble.Instance.ConvertToDouble(dr[2].ToString());
                                    lstBarcode.Add(new BarcodeItemsModel
                                    {
                                        HeaderID = SelectedHeader.ID,
                                        Barcode = dr[0].ToString()?.Trim(),
                                        BarcodeName = dr[1].ToString(),
                                        OrderQty = orderQty,
                                        ScanDate = string.Empty,
                                        Location = string.Empty,
                                        ExpiryDate = string.Empty,
                                        Comment = string.Empty,
                                        InstructQty = 0,
                                        ModifyDate = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                                        Team = SelectedHeader.Team,
                                        ServerHeaderID = SelectedHeader.ServerHeaderID,
                                        ServerLineID = -1,
                                        Guid = Guid.NewGuid().ToString(),
                                        IsUse = "Y"
                                    });
                                }
                            }
                            await ImportToExcelSave(lstBarcode);
                        }
                        else if (resultDataSet.Tables[0].Columns.Count == 9)
                        {
                            double orderQty = 0;
                            double instructQty = 0;
                            foreach (DataRow dr in resultDataSet.Tables[0].Rows)
                            {
                                if (!string.IsNullOrEmpty(dr[0].ToString()))
                                {
                                    orderQty = StringToDouble.Instance.ConvertToDouble(dr[2].ToString());
                                    instructQty = StringToDouble.Instance.ConvertToDouble(dr[3].ToString());
                                    
                                    var _expireDate = string.Empty;
                                    // The expiry cell is parsed with Convert.ToDateTime in the
                                    // current culture and stored as "yyyy-MM-dd". An unparseable
                                    // value is stored empty instead of failing the import.
                                    if (!string.IsNullOrEmpty(dr[5].ToString()))
                                    {
                                        try
                                        {
                                            var dateTime = Convert.ToDateTime(dr[5].ToString());
                                            _expireDate = dateTime.ToString("yyyy-MM-dd");
                                        }
                                        catch (Exception)
                                        {
                                            _expireDate = string.Empty;
                                        }
                                    }

                                    lstBarcode.Add(new BarcodeItemsModel
                                    {
                                        HeaderID = SelectedHeader.ID,
                                        Barcode = dr[0].ToString()?.Trim(),
                                        BarcodeName = dr[1].ToString(),
                                        OrderQty = orderQty,
                                        ScanDate = string.Empty,
                                        Location = dr[4].ToString(),
                                        ExpiryDate = _expireDate,
                                        Comment = dr[6].ToString(),
                                        InstructQty = instructQty,
                                        ModifyDate = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                                        Team = SelectedHeader.Team,
                                        ServerHeaderID = SelectedHeader.ServerHeaderID,
                                        ServerLineID = -1,
                                        Guid = Guid.NewGuid().ToString(),
                                        IsUse = "Y"
                                    });
                                }
                            }
                            await ImportToExcelSave(lstBarcode);
                        }
                        else if (resultDataSet.Tables[0].Columns.Count > 9)
                        {
                            // Configured barcode columns from GetBarcodeColumnAsync decide which
                            // extra sheet columns go into AddInfo.
                            var database = await BarcodeDatabase.Instance;
                            
                            var columns = await database.GetBarcodeColumnAsync();

                            double orderQty = 0;
                            double instructQty = 0;
                            foreach (DataRow dr in resultDataSet.Tables[0].Rows)
                            {
                                if (!string.IsNullOrEmpty(dr[0].ToString()))
                                {
                                    orderQty = StringToDouble.Instance.ConvertToDouble(dr[2].ToString());
                                    instructQty = StringToDouble.Instance.ConvertToDouble(dr[3].ToString());

                                    var expireDate = string.Empty;
                                    if (!string.IsNullOrEmpty(dr[5].ToString()))
                                    {
                                        try
                                        {
                                            var dateTime = Convert.ToDateTime(dr[5].ToString());
                                            expireDate = dateTime.ToString("yyyy-MM-dd");
                                        }
                                        catch (Exception)
                                        {
                                            expireDate = string.Empty;
                                        }
                                    }
                                    // Columns are matched by name but read by position. The
                                    // configured columns are walked in their returned order, and
                                    // each one found in the sheet takes the next cell from index 9
                                    // on, so the sheet's extra columns must follow that same
                                    // order. For example, Color (ID 3) then Size (ID 5) gives
                                    // {"3": cell 9, "5": cell 10}.
                                    var dic = new Dictionary<int, string>();
                                    int columnValueIndex = 9;
                                    foreach (var column in columns)
                                    {
                                        if (resultDataSet.Tables[0].Columns.Contains(column.ColumnName))
                                        {
                                            dic.Add(column.ID, dr[columnValueIndex].ToString());
                                            columnValueIndex += 1;
                                        }
                                    }

                                    var jsonDic = JsonConvert.SerializeObject(dic);

                                    lstBarcode.Add(new BarcodeItemsModel
                                    {
                                        HeaderID = SelectedHeader.ID,
                                        Barcode = dr[0].ToString()?.Trim(),
                                        BarcodeName = dr[1].ToString(),
                                        OrderQty = orderQty,
                                        ScanDate = string.Empty,
                                        Location = dr[4].ToString(),
                                        ExpiryDate = expireDate,
                                        Comment = dr[6].ToString(),
                                        InstructQty = instructQty,
                                        ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                                        AddInfo = jsonDic,
                                        Team = SelectedHeader.Team,

                                        ServerHeaderID = SelectedHeader.ServerHeaderID,
                                        ServerLineID = -1,
                                        Guid = Guid.NewGuid().ToString(),
                                        IsUse = "Y"
                                    });
                                }
                            }
                            await ImportToExcelSave(lstBarcode);
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Error", "File Error", "OK");
                        }

                        resultDataSet = null;
                        lstBarcode = null;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while opening, reading or saving shows its message under
                    // "Excel". The finally block restores the controls and scanning on every path
                    // through the try.
                    await Application.Current.MainPage.DisplayAlert("Excel", ex.Message, "OK");
                }
                finally
                {
                    IsControlEnable = true;
                    IsBusy = false;
                    (ImportToExcelCommand as Command).ChangeCanExecute();
                    _cameraPreview?.CameraScanningChanged(true);
                }
            }
            else
            {
                // The picker was cancelled, so only the restore runs.
                IsControlEnable = true;
                IsBusy = false;
                (ImportToExcelCommand as Command).ChangeCanExecute();
                _cameraPreview?.CameraScanningChanged(true);
            }
        }
        #endregion

        /// <summary>
        /// 엑셀 내보내기
        /// </summary>
        #region -ExportToExcel-
        private async Task ExportToExcel()
        {
            // Uses the same gates as SendToPC: internet, AppUpdate.Run, then validation or the
            // free-count limit. Storage permission and a non-empty list come after, and each gate
            // restores the controls and scanning before returning.
            _cameraPreview?.CameraScanningChanged(false);
            IsControlEnable = false;
            IsBusy = true;
            (ExportToExcelCommand as Command).ChangeCanExecute();
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                TranslateExtension text = new TranslateExtension() { Text = AppResources.InternetCheck };
                await DisplayAlert("No internet", text.Text);
                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                _cameraPreview?.CameraScanningChanged(true);
                return;
            }

            var resultUpdate = await AppUpdate.Run();
            if (!resultUpdate)
            {
                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                _cameraPreview?.CameraScanningChanged(true);
                return;
            }

            if (Settings.IsSubValid)
            {
                try
                {
                    var resultValidateCheck = await UserValidateService.Run();
                    if (resultValidateCheck != null)
                    {
                        if (resultValidateCheck.Code != "00")
                        {
                            if (resultValidateCheck.Code == "10")
                            {
                                string aaa = new TranslateExtension() { Text = AppResources.ValidateWarning }.Text + "\n\n" + "Wait Time : " + resultValidateCheck.WaitTime.ToString();
                                await DisplayAlert("No Valid", aaa);
                                IsControlEnable = true;
                                IsBusy = false;
                                (ExportToExcelCommand as Command).ChangeCanExecute();
                                _cameraPreview?.CameraScanningChanged(true);
                                return;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            else if (Settings.IsSubValidTeam)
            {
                try
                {
                    var resultTeamValidateCheck = await UserValidateServiceTeam.Run();
                    if (resultTeamValidateCheck != null)
                    {
                        if (resultTeamValidateCheck.Code != "00")
                        {
                            if (resultTeamValidateCheck.Code == "10")
                            {
                                string aaa = new TranslateExtension() { Text = AppResources.ValidateWarning }.Text + "\n\n" + "Wait Time : " + resultTeamValidateCheck.WaitTime.ToString();
                                await DisplayAlert("No Valid", aaa);
                                IsControlEnable = true;
                                IsBusy = false;
                                (ExportToExcelCommand as Command).ChangeCanExecute();
                                _cameraPreview?.CameraScanningChanged(true);
                                return;
                            }
                            else if (resultTeamValidateCheck.Code == "29")
                            {
                                TranslateExtension text = new TranslateExtension() { Text = AppResources.PayTeamWarning29 };
                                await DisplayAlert("No Valid", text.Text);
                                IsControlEnable = true;
                                IsBusy = false;
                                (ExportToExcelCommand as Command).ChangeCanExecute();
                                _cameraPreview?.CameraScanningChanged(true);
                                return;
                            }
                            else if (resultTeamValidateCheck.Code == "30")
                            {
                                TranslateExtension texts = new TranslateExtension() { Text = AppResources.PayTeamWarning30 };
                                await DisplayAlert("No Valid", texts.Text);
                                IsControlEnable = true;
                                IsBusy = false;
                                (ExportToExcelCommand as Command).ChangeCanExecute();
                                _cameraPreview?.CameraScanningChanged(true);
                                return;
                            }
                            else if (resultTeamValidateCheck.Code == "34")
                            {
                                TranslateExtension texts = new TranslateExtension() { Text = AppResources.PayTeamWarning34 };
                                await DisplayAlert("No Valid", texts.Text);
                                IsControlEnable = true;
                                IsBusy = false;
                                (ExportToExcelCommand as Command).ChangeCanExecute();
                                _cameraPreview?.CameraScanningChanged(true);
                                return;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            else if (Settings.IsPayTeam)
            {
                Task.Run(async () =>
                {
                    try
                    {
                        SyncSubsStatusService SyncSub = SyncSubsStatusService.GetInstance();
                        await SyncSub.CheckTeam();
                        await SyncSub.CheckPayTeamInfo();
                    }
                    catch (Exception)
                    {
                    }
                });
            }
            else
            {
                var database = await BarcodeDatabase.Instance;
                var countt = await database.GetBarcodeScanCountAsync();
                if (countt > 50)
                {
                    TranslateExtension text = new TranslateExtension() { Text = AppResources.FreeWarning };
                    var strMsg = $"{text.Text} {"\n\nCount :"} {countt.ToString()}";
                    await DisplayAlert("No Valid", strMsg);
                    IsControlEnable = true;
                    IsBusy = false;
                    (ExportToExcelCommand as Command).ChangeCanExecute();
                    _cameraPreview?.CameraScanningChanged(true);
                    return;
                }
            }

            // As with import, a refused permission opens the app settings instead of exporting.
            var permissionResult = await PermissionMethods.AskForRequiredStoragePermission();
            if (!permissionResult)
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                _cameraPreview?.CameraScanningChanged(true);
                return;
            }

            // An empty list ends the export quietly, with no file and no message.
            if (SearchResult.Count == 0)
            {
                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                _cameraPreview?.CameraScanningChanged(true);
                return;
            }

            // ToExcel returns the file path. A missing path or file skips sharing without a
            // message but still reaches the restore and review request.
            string filePath = await ExportToShare.Instance.ToExcel(SearchResult, SelectedHeader.Title);
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                // Android passes the file and the xlsx MIME type to the platform
                // IShareFilePermission service. Other platforms use the Essentials share sheet,
                // showing the error text if it throws.
                if (Device.RuntimePlatform == "Android")
                {
                    try
                    {
                        DependencyService.Get<IShareFilePermission>().GrantPermission(filePath, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
                    }
                    catch (Exception)
                    {
                        IsControlEnable = true;
                        IsBusy = false;
                        (ExportToExcelCommand as Command).ChangeCanExecute();
                        _cameraPreview?.CameraScanningChanged(true);
                    }
                }
                else
                {
                    try
                    {
                        await Share.RequestAsync(new ShareFileRequest
                        {
                            Title = SelectedHeader.Title,
                            File = new ShareFile(filePath)
                        });
                    }
                    catch (Exception ex)
                    {
                        await Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                        IsControlEnable = true;
                        IsBusy = false;
                        (ExportToExcelCommand as Command).ChangeCanExecute();
                        _cameraPreview?.CameraScanningChanged(true);
                    }
                }
            }

            IsControlEnable = true;
            IsBusy = false;
            (ExportToExcelCommand as Command).ChangeCanExecute();
            _cameraPreview?.CameraScanningChanged(true);

            try
            {
                // The store review request runs after every export that got this far, and any
                // failure is ignored.
                await DependencyService.Get<IStoreReview>().RequestReview(false);
            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// The work is queued on the main thread and the method returns at once, so callers such as
        /// ImportToExcelSave cannot await the reload. The finally block re-enables controls, but it
        /// raises no ChangeCanExecute and does not touch the camera.
        /// </summary>
        public void OnAppearing()
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                IsControlEnable = false;
                IsBusy = true;
                try
                {
                    BarcodeDatabase localDB = await BarcodeDatabase.Instance;

                    // Pulls the server's lines first only when team sharing is on and the header
                    // already has a server ID above 0. Otherwise it loads local data only.
                    if (Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamDataShare && SelectedHeader.ServerHeaderID > 0)
                    {
                        var getData = new BarcodeItemsGetReq();
                        getData.Team = Settings.Team;
                        getData.ServerHeaderID = SelectedHeader.ServerHeaderID;

                        //서버랑 로컬 LineItem 통합.. Merge Async
                        var barcodeItemsData = await AzureFunctionService.Instance.GetBarcodeItems(getData, _source.Token);
                        // The merge follows the same rules as SendToPC: IsUse "N" rows are
                        // removed, and "Y" rows are updated or inserted by Team, ServerHeaderID
                        // and Guid. On failure a "code,text" warning is shown, and the local
                        // reload still runs.
                        if (barcodeItemsData != null && barcodeItemsData.BarcodeItems != null && barcodeItemsData.Code == "00")
                        {
                            var cloudBarcodeItems = barcodeItemsData.BarcodeItems.Where(i => i.IsUse == "N").ToList();

                            localDB.DelTeamLineItemAsync(cloudBarcodeItems, SelectedHeader.ID);

                            var _saveItems = barcodeItemsData.BarcodeItems.Where(i => i.IsUse == "Y").ToList();

                            var localHeaderItems = await localDB.GetDataLineItemAsync<BarcodeItemsModel>(SelectedHeader.ID);

                            foreach (var item in _saveItems)
                            {
                                var localItems = localHeaderItems.Where(i => i.Team == item.Team && i.ServerHeaderID == item.ServerHeaderID && i.Guid == item.Guid).FirstOrDefault();
                                if (localItems == null)
                                {
                                    item.ID = -1;
                                    item.HeaderID = SelectedHeader.ID;
                                }
                                else
                                {
                                    item.ID = localItems.ID;
                                    item.HeaderID = SelectedHeader.ID;
                                }

                            }

                            var updateItems = _saveItems.Where(i => i.ID > 0).ToList();
                            await localDB.UpdateAllAsync<BarcodeItemsModel>(updateItems);

                            var insertItems = _saveItems.Where(i => i.ID <= 0).ToList();
                            await localDB.InsertAllAsync<BarcodeItemsModel>(insertItems);
                        }
                        else
                        {
                            string codemsg = string.Empty;
                            if (barcodeItemsData?.Code == "21")
                            {
                                var lang = new TranslateExtension() { Text = AppResources.TeamMsg21 }; ;
                                codemsg = $"{barcodeItemsData?.Code},{lang.Text}";
                            }
                            else if (barcodeItemsData?.Code == "26")
                            {
                                var langText = new TranslateExtension() { Text = AppResources.TeamMsg26 }; ;
                                codemsg = $"{barcodeItemsData?.Code},{langText.Text}";
                            }
                            else
                            {
                                var lang = new TranslateExtension() { Text = AppResources.TeamWarning };
                                codemsg = $"{barcodeItemsData?.Code},{lang.Text}";
                            }

                            await Application.Current.MainPage.DisplayAlert("Warning", codemsg, "OK");
                        }
                    }

                    // Replaces SearchResult with the stored lines, fills ScanDateShort and
                    // defaults, sets ItemCount and the title, and recomputes the inspection
                    // counters and ScanCount4EA.
                    var localBarcodeItems = await localDB.GetDataLineItemAsync<BarcodeItemsModel>(SelectedHeader.ID);
                    if (localBarcodeItems != null)
                    {
                        SelectedHeader.ItemCount = localBarcodeItems.Count;
                        PageTitle = SelectedHeader.DisplayName;

                        SearchResult.Clear();
                        List<ProductListItem> resultItemsToAdd = new List<ProductListItem>();
                        string time = string.Empty;
                        foreach (var item in localBarcodeItems)
                        {
                            if (DateTime.TryParseExact(item.ScanDate, "yyyy-MM-dd HH:mm:ss", null, DateTimeStyles.None, out var dateTime))
                            {
                                time = dateTime.ToString("HH:mm:ss");
                            }
                            else
                            {
                                time = string.Empty;
                            }
                            resultItemsToAdd.Add(new ProductListItem
                            {
                                ID = item.ID,
                                HeaderID = item.HeaderID,
                                Barcode = item.Barcode,
                                BarcodeName = item.BarcodeName,
                                OrderQty = item.OrderQty,
                                Location = item.Location,
                                ExpiryDate = item.ExpiryDate,
                                Comment = item.Comment,
                                InstructQty = item.InstructQty,
                                ScanDate = item.ScanDate,
                                ScanDateShort = time,
                                ModifyDate = item.ModifyDate,
                                AddInfo = string.IsNullOrEmpty(item.AddInfo) ? "" : item.AddInfo,
                                Team = item.Team,
                                ServerHeaderID = item.ServerHeaderID,
                                ServerLineID = item.ServerLineID,
                                Guid = item.Guid,
                                IsUse = string.IsNullOrEmpty(item.IsUse) ? "Y" : item.IsUse,
                            });
                        }
                        SearchResult.AddRange(resultItemsToAdd, NotifyCollectionChangedAction.Reset);
                        if (SelectedHeader.IsInspection == "Y")
                        {
                            ScanButtonName = $"Scan ({SearchResult.Where(i => i.ScanDate != "").Count()})";
                            PageTitle = $"({SelectedHeader.ItemCount.ToString()}/{SearchResult.Where(i => i.ScanDate != "").Count()}) {SelectedHeader.Title}";
                        }
                        ScanCount4EA = SearchResult.Select(x => x.OrderQty).Sum();
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Reached even when loading threw inside the swallowing catch, which leaves
                    // the previous list on screen.
                    IsControlEnable = true;
                    IsBusy = false;
                }
            });
        }
    }
}
