/*
 * Backs the barcode master screen: every BarcodeModel row is loaded from BarcodeDatabase into a
 * cached list, which is copied into the bound SearchResult collection and filtered there as the
 * search text changes. Rows are added or edited through a popup whose close events patch
 * SearchResult in place, and are deleted singly, by selection or all at once. Bulk changes (Excel
 * import, pulls from the cloud or a PC server, multi and full delete) write to the database and
 * then call Search, which reloads both lists from the table. Most command handlers clear
 * IsControlEnable and set IsBusy on entry, re-query CanExecute, and restore both before returning.
 */
using BarcodeScanner.Models;
using BarcodeScanner.Services;
using BarcodeScanner.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using BarcodeScanner.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using ExcelDataReader;
using BarcodeScanner.Helpers;
using Xamarin.CommunityToolkit.UI.Views;
using BarcodeScanner.Interfaces;
using BarcodeScanner.Data;

namespace BarcodeScanner.ViewModels
{
    public class BarcodeMasterViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Assigned from outside the class; BarcodeAddColumn pushes its page through it, so it must
        /// be set before that command runs or the call throws a NullReferenceException.
        /// </summary>
        public INavigation Navigation;

        public ICommand ImportBarcodeCommand { get; private set; }
        public ICommand ExportBarcodeCommand { get; private set; }
        public ICommand SaveBarcodeCommand { get; private set; }
        public ICommand NewBarcodeViewCommand { get; private set; }
        public ICommand MultiDeleteBarcodeCommand { get; private set; }
        public ICommand AllSelectedBarcodeCommand { get; private set; }
        public ICommand DeleteTappedCommand { get; private set; }
        public ICommand EditTappedCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }
        public ICommand SearchBarTextChangedCommand { get; private set; }
        public ICommand BarcodeAddColumnCommand { get; }
        public ICommand DeleteAllLongPressCommand { get; private set; }
        public ICommand SendToPCCommand { get; }

        /// <summary>
        /// Its token is handed to the cloud barcode fetch in SendToPC.
        /// </summary>
        private CancellationTokenSource _source = new CancellationTokenSource();
        private bool _isRefreshing;
        private bool _isAddView;
        private string _barcode;
        private string _barcodeName;
        private string _searchText;
        private int _selectedID;
        private int _addBarcodeHeight;
        private int _barcodeCount;
        private double _progress;

        /// <summary>
        /// The collection the list view shows: the cached master list, possibly narrowed by the
        /// search text, plus rows put in directly by the save and popup handlers.
        /// </summary>
        private ObservableRangeCollection<BarcodeModel> _searchResult = new ObservableRangeCollection<BarcodeModel>();
        /// <summary>
        /// Typed as object to match the view's selection; MultiDeleteBarcode casts each entry to
        /// BarcodeModel and deletes it by ID. Search clears it, because after a reload its entries
        /// no longer belong to the list on screen.
        /// </summary>
        private ObservableRangeCollection<object> _selectedBarcodes = new ObservableRangeCollection<object>();

        public ObservableRangeCollection<object> SelectedBarcodes
        {
            get => _selectedBarcodes;
            set => SetProperty(ref _selectedBarcodes, value);
        }

        /// <summary>
        /// Full copy of the table as of the last read; the search filter runs against this and
        /// never queries the database. It is re-read after a save, a single delete and every
        /// Search.
        /// </summary>
        private IList<BarcodeModel> _barcodeMasterList = new List<BarcodeModel>();
        private BarcodeModel selectedBarcode = new BarcodeModel();

        public BarcodeModel SelectedBarcode
        {
            get { return selectedBarcode; }
            set { SetProperty(ref selectedBarcode, value); }
        }

        public ObservableRangeCollection<BarcodeModel> SearchResult
        {
            get => _searchResult;
            set => SetProperty(ref _searchResult, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public bool IsAddView
        {
            get => _isAddView;
            set => SetProperty(ref _isAddView, value);
        }

        public string Barcode
        {
            get => _barcode;
            set => SetProperty(ref _barcode, value);
        }

        public string BarcodeName
        {
            get => _barcodeName;
            set => SetProperty(ref _barcodeName, value);
        }

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        public int SelectedID
        {
            get => _selectedID;
            set => SetProperty(ref _selectedID, value);
        }

        public int AddBarcodeHeight
        {
            get => _addBarcodeHeight;
            set => SetProperty(ref _addBarcodeHeight, value);
        }

        /// <summary>
        /// Only Search and ImportBarcode write this, so adds and deletes made through the popup or
        /// a swipe leave it unchanged until the next reload.
        /// </summary>
        public int BarcodeCount
        {
            get => _barcodeCount;
            set => SetProperty(ref _barcodeCount, value);
        }

        public double Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        /// <summary>
        /// Raised at the start of ImportBarcode and lowered on the import's failure and finish
        /// paths and at the end of every Search.
        /// </summary>
        private bool _isImportBarcodeCommandState;

        #endregion Properties

        /// <summary>
        /// Commands with a CanExecute of IsControlEnable go inert while any handler runs;
        /// AllSelected, DeleteTapped and SearchBarTextChanged have none and stay active during busy
        /// periods.
        /// </summary>
        public BarcodeMasterViewModel()
        {
            ImportBarcodeCommand = new Command(async () => await ImportBarcode(), () => IsControlEnable);
            ExportBarcodeCommand = new Command(async () => await ExportBarcode(), () => IsControlEnable);
            MultiDeleteBarcodeCommand = new Command(async () => await MultiDeleteBarcode(), () => IsControlEnable);
            AllSelectedBarcodeCommand = new Command(() => AllSelectedBarcode());
            DeleteTappedCommand = new Command<BarcodeModel>(obj => DeleteTapped(obj));
            EditTappedCommand = new Command<BarcodeModel>(async obj => await EditTapped(obj), obj => IsControlEnable);
            RefreshCommand = new Command(async () => await RefreshAsync(), () => IsControlEnable);
            NewBarcodeViewCommand = new Command(async () => await NewBarcodeView(), () => IsControlEnable);
            SaveBarcodeCommand = new Command(async () => await SaveBarcode(), () => IsControlEnable);
            SearchBarTextChangedCommand = new Command<TextChangedEventArgs>(obj => SearchBarTextChanged(obj));
            BarcodeAddColumnCommand = new Command(async () => await BarcodeAddColumn(), () => IsControlEnable);
            DeleteAllLongPressCommand = new Command(async () => await DeleteAllLongPress(), () => IsControlEnable);
            SendToPCCommand = new Command(async () => await SendToPC(), () => IsControlEnable);

            // The first load is queued on the UI thread instead of awaited, so the constructor
            // returns with an empty list and the rows appear when Search completes.
            MainThread.BeginInvokeOnMainThread(async () => await Search());
        }

        /// <summary>
        /// Pulls the master list from the cloud and then from a PC server, merging both into the
        /// local table. Only this command's CanExecute is re-queried around the work, although
        /// IsControlEnable is shared by the other commands.
        /// </summary>
        private async Task SendToPC()
        {
            IsControlEnable = false;
            IsBusy = true;
            (SendToPCCommand as Command).ChangeCanExecute();

            var database = await BarcodeDatabase.Instance;
            // Copied to a local so the cloud branch can switch it off without touching the
            // setting.
            var isDeleteInsert = Settings.IsBarcodeMasterDeleteInsert;

            //クラウドの全バーコード取得
            if (Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamDataShare)
            {
                // A non-null response whose Code is "00" is the only case in which cloud rows are
                // written.
                var res = await AzureFunctionService.Instance.GetBarcodeMaster(_source.Token);
                if (res != null && res.Code == "00")
                {
                    // The table is wiped once here; setting the local flag to false keeps the PC
                    // branch below from wiping the cloud rows just saved. For example, with
                    // replace mode on and a "00" reply, the table ends up holding cloud rows plus
                    // PC rows; if the reply is null or another code, the flag stays true and the
                    // PC branch does the wipe instead.
                    if (isDeleteInsert)
                    {
                        SearchResult.Clear();
                        await database.DeleteAllAsync<BarcodeModel>();
                        //PCのバーコードはクラウドのバーコードに追加
                        isDeleteInsert = false;
                    }
                    database.SaveBarcodeMasterTvpAsync(res.BarcodeModels);
                }
            }

            // The PC server is only contacted when an address is configured.
            if (!string.IsNullOrEmpty(Settings.ServerIP))
            {
                if (isDeleteInsert)
                {
                    SearchResult.Clear();
                    await database.DeleteAllAsync<BarcodeModel>();
                }

                // PullBarcodeMaster is called synchronously, so the UI thread waits for the
                // transfer.
                var barcodeAll = SocketClient.Instance.PullBarcodeMaster();
                database.SaveBarcodeMasterTvpAsync(barcodeAll);
            }

            // Reloads both lists and BarcodeCount from the table, which is the only place the
            // pulled rows reach the screen.
            await Search();

            IsControlEnable = true;
            IsBusy = false;
            (SendToPCCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// 全て消す
        /// </summary>
        private async Task DeleteAllLongPress()
        {
            IsControlEnable = false;
            IsBusy = true;
            (DeleteAllLongPressCommand as Command).ChangeCanExecute();

            // Nothing is touched unless the user confirms; on Cancel the handler just re-enables
            // the controls.
            bool answer = await Application.Current.MainPage.DisplayAlert("All Delete", "Do you want All Delete?", "OK", "Cancel");
            if (answer == true)
            {
                SelectedBarcodes.Clear();
                // The displayed rows and selection are dropped before the table is wiped so the
                // view never offers rows that are already gone.
                SearchResult.Clear();

                var db = await BarcodeDatabase.Instance;
                await db.DeleteAllAsync<BarcodeModel>();

                SelectedBarcodes.Clear();
                // Reloading after the wipe also brings BarcodeCount back to the table's size.
                await Search();
            }

            IsControlEnable = true;
            IsBusy = false;
            (DeleteAllLongPressCommand as Command).ChangeCanExecute();
        }

        private async Task BarcodeAddColumn()
        {
            IsControlEnable = false;
            IsBusy = true;
            (BarcodeAddColumnCommand as Command).ChangeCanExecute();

            // PushAsync completes once the page is shown, not when it closes, so the controls are
            // re-enabled while the column page is still open.
            await Navigation.PushAsync(new BarcodeAddColumnsView(), false);

            IsControlEnable = true;
            IsBusy = false;
            (BarcodeAddColumnCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Filters the cached master list into SearchResult on each keystroke. A null new text is
        /// ignored and an empty one restores the full list.
        /// </summary>
        private void SearchBarTextChanged(TextChangedEventArgs e)
        {
            if (e.NewTextValue == null)
            {
                return;
            }

            if (e.NewTextValue == "")
            {
                SearchResult.Clear();
                // AddRange with Reset raises one collection notification for the whole batch
                // instead of one per item.
                SearchResult.AddRange(_barcodeMasterList, NotifyCollectionChangedAction.Reset);
            }
            else
            {
                SearchResult.Clear();
                // string.Contains here is an ordinal, case-sensitive match on either field: typing
                // "AB" keeps a barcode "XABY" but not "xaby". With no match SearchResult is simply
                // left empty.
                var list = _barcodeMasterList
                    .Where(f => f.Barcode.Contains(e.NewTextValue) ||
                                f.BarcodeName.Contains(e.NewTextValue)).ToList();
                if (list.Count > 0)
                {
                    SearchResult.AddRange(list, NotifyCollectionChangedAction.Reset);
                }
            }
        }

        /// <summary>
        /// Inserts or updates the barcode and name typed on the page. If either is empty it returns
        /// at once, before any control is disabled.
        /// </summary>
        private async Task SaveBarcode()
        {
            if (string.IsNullOrEmpty(Barcode) || string.IsNullOrEmpty(BarcodeName))
            {
                return;
            }

            IsControlEnable = false;
            IsBusy = true;
            (SaveBarcodeCommand as Command).ChangeCanExecute();

            // The lookup covers only what is displayed, so with an active filter a barcode already
            // in the table but filtered out goes down the insert path.
            var existingBarcode = SearchResult.FirstOrDefault(i => i.Barcode == Barcode);
            var database = await BarcodeDatabase.Instance;
            int rec = 0;
            if (existingBarcode == null)
            {
                // No ID is set, so SaveUpdateAsync treats the row as new; its return value is then
                // read as the new row ID.
                rec = await database.SaveUpdateAsync(new BarcodeModel()
                {
                    Barcode = Barcode,
                    BarcodeName = BarcodeName,
                });
            }
            else
            {
                // Reusing the ID of the displayed match lets SaveUpdateAsync update that row
                // rather than add another.
                rec = await database.SaveUpdateAsync(new BarcodeModel()
                {
                    ID = existingBarcode.ID,
                    Barcode = Barcode,
                    BarcodeName = BarcodeName,
                });
                //重複エラーだったら Listにupdataかけて Overrapエラー
                if (rec == -2)
                {
                    // For a -2 result, the displayed item with the matching ID is swapped for a
                    // fresh model holding the entered values; assigning by index raises a Replace
                    // notification so only that row redraws.
                    for (int i = 0; i < SearchResult.Count; i++)
                    {
                        if (SearchResult[i].ID == existingBarcode.ID)
                        {
                            SearchResult[i] = new BarcodeModel()
                            {
                                ID = existingBarcode.ID,
                                Barcode = Barcode,
                                BarcodeName = BarcodeName,
                            };
                            break;
                        }
                    }
                }
            }

            // Any positive result, from either branch, is taken as a row ID and a new item goes to
            // the top of the list; for example a return of 15 adds an item with ID 15 at index 0.
            if (rec > 0)
            {
                SearchResult.Insert(0, new BarcodeModel()
                {
                    ID = rec,
                    Barcode = Barcode,
                    BarcodeName = BarcodeName,
                });
            }

            // Refreshing the cache lets later filtering find the saved row; BarcodeCount is not
            // updated here.
            _barcodeMasterList = await database.GetDataAsync<BarcodeModel>();

            IsControlEnable = true;
            IsBusy = false;
            (SaveBarcodeCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// バーコードマスター入力（新規）を呼び出す
        /// </summary>
        private async Task NewBarcodeView()
        {
            //run on spinner loading
            IsControlEnable = false;
            // The popup is awaited below, so these commands stay disabled for as long as it is
            // open.
            IsBusy = true;
            (ImportBarcodeCommand as Command).ChangeCanExecute();
            (ExportBarcodeCommand as Command).ChangeCanExecute();
            (MultiDeleteBarcodeCommand as Command).ChangeCanExecute();
            (NewBarcodeViewCommand as Command).ChangeCanExecute();
            // A popup built without a model opens in new-entry mode.
            var inputPopup = new BarcodeMasterInput();
            // Both close handlers are attached to each freshly created popup, so whichever event
            // it raises is handled.
            inputPopup.NewClosedEvent += NewClosedEvent;
            inputPopup.EditClosedEvent += EditClosedEvent;
            await Application.Current.MainPage.Navigation.ShowPopupAsync(inputPopup);
            IsControlEnable = true;
            IsBusy = false;
            (ImportBarcodeCommand as Command).ChangeCanExecute();
            (ExportBarcodeCommand as Command).ChangeCanExecute();
            (MultiDeleteBarcodeCommand as Command).ChangeCanExecute();
            (NewBarcodeViewCommand as Command).ChangeCanExecute();
        }

        //ポップアップは上のビューメソッドから作成し、閉じた時にここに来る
        private void NewClosedEvent(BarcodeModel obj)
        {
            // The new row is shown at the top but is not added to the cached master list, so
            // clearing the search text hides it until the next reload.
            SearchResult.Insert(0, obj);
        }

        //プルダウン
        private async Task RefreshAsync()
        {
            //run on spinner loading
            IsControlEnable = false;
            IsBusy = true;
            (RefreshCommand as Command).ChangeCanExecute();

            // IsRefreshing drives the pull-down spinner; setting it false after Search is what
            // stops the spinner.
            IsRefreshing = true;
            SelectedBarcodes.Clear();

            await Search();

            IsRefreshing = false;

            //run on spinner loading
            IsControlEnable = true;
            IsBusy = false;
            (RefreshCommand as Command).ChangeCanExecute();
        }

        private async Task EditTapped(BarcodeModel obj)
        {
            //run on spinner loading
            IsControlEnable = false;
            IsBusy = true;
            (EditTappedCommand as Command).ChangeCanExecute();

            // Passing the tapped model opens the popup in edit mode for that row.
            var inputPopup = new BarcodeMasterInput(obj);
            inputPopup.EditClosedEvent += EditClosedEvent;
            inputPopup.NewClosedEvent += NewClosedEvent;
            await Application.Current.MainPage.Navigation.ShowPopupAsync(inputPopup);

            //run on spinner loading
            IsControlEnable = true;
            IsBusy = false;
            (EditTappedCommand as Command).ChangeCanExecute();
        }

        //ポップアップは上のビューメソッドから作成し、閉じた時にここに来る
        private void EditClosedEvent(BarcodeModel obj)
        {
            // Replaces the first displayed item with the same ID; if the edited row is filtered
            // out of view, nothing on screen changes.
            for (int i = 0; i < SearchResult.Count; i++)
            {
                if (SearchResult[i].ID == obj.ID)
                {
                    SearchResult[i] = obj;
                    break;
                }
            }
        }

        //１バーコード削除
        private async void DeleteTapped(BarcodeModel obj)
        {
            Console.WriteLine(obj.Barcode);
            var deleteQuestion = AppResources.DeleteQuestion;
            // The prompt shows the localized question followed by the barcode and name so the user
            // can check which row goes.
            if (obj != null && await Application.Current.MainPage.DisplayAlert("Delete", $"{deleteQuestion}\n{obj.Barcode}\n{obj.BarcodeName}", "OK", "CANCEL"))
            {
                var database = await BarcodeDatabase.Instance;
                // The item leaves the list and the cache is re-read only when the database reports
                // at least one deleted row.
                if (await database.DeleteAsync<BarcodeModel>(obj.ID) > 0)
                {
                    SearchResult.Remove(obj);
                    _barcodeMasterList = await database.GetDataAsync<BarcodeModel>();
                }
            }
        }

        //全選択
        private void AllSelectedBarcode()
        {
            Console.WriteLine("test");
        }

        /// <summary>
        /// チェックボックスを選んだバーコードをまとめて削除
        /// </summary>
        private async Task MultiDeleteBarcode()
        {
            // An empty selection returns before any control is disabled, so nothing needs
            // restoring.
            if (SelectedBarcodes.Count == 0)
            {
                return;
            }

            //run on spinner loading
            IsControlEnable = false;
            IsBusy = true;
            (ImportBarcodeCommand as Command).ChangeCanExecute();
            (ExportBarcodeCommand as Command).ChangeCanExecute();
            (MultiDeleteBarcodeCommand as Command).ChangeCanExecute();
            (NewBarcodeViewCommand as Command).ChangeCanExecute();

            var deleteQuestion = AppResources.DeleteQuestion;
            // The prompt includes the selection size, e.g. three ticked rows give "... 3
            // barcodes".
            if (await Application.Current.MainPage.DisplayAlert("Delete ", $"{deleteQuestion} {SelectedBarcodes.Count} barcodes", "OK", "CANCEL"))
            {
                Console.WriteLine(SelectedBarcodes);
                var database = await BarcodeDatabase.Instance;

                // Rows are deleted one at a time, each awaited before the next; the list is then
                // reloaded in full instead of removing items one by one.
                foreach (BarcodeModel item in SelectedBarcodes)
                {
                    await database.DeleteAsync<BarcodeModel>(item.ID);
                }

                SelectedBarcodes.Clear();
                await Search();
            }

            IsControlEnable = true;
            IsBusy = false;
            (ImportBarcodeCommand as Command).ChangeCanExecute();
            (ExportBarcodeCommand as Command).ChangeCanExecute();
            (MultiDeleteBarcodeCommand as Command).ChangeCanExecute();
            (NewBarcodeViewCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// バーコードマスターリストにセット
        /// </summary>
        public async Task Search()
        {
            // Zeroing the count first means a failed read leaves it at 0.
            BarcodeCount = 0;
            try
            {
                // Both awaits are needed: the first gets the shared database instance, the second
                // reads all its rows.
                _barcodeMasterList = await (await BarcodeDatabase.Instance).GetDataAsync<BarcodeModel>();
                SearchResult.Clear();
                // The selection is dropped along with the old rows, since its entries would no
                // longer match anything displayed.
                SelectedBarcodes.Clear();
                if (_barcodeMasterList != null)
                {
                    SearchResult.AddRange(_barcodeMasterList, NotifyCollectionChangedAction.Reset);
                    BarcodeCount = SearchResult.Count;
                }
            }
            catch (Exception ex)
            {
                // Failures are only written to the console, so the list can be left empty with no
                // message to the user.
                Console.WriteLine(ex.Message);
            }
            finally
            {
                // Runs whether or not the reload succeeded, so the import flag always ends lowered
                // here.
                _isImportBarcodeCommandState = false;
            }
        }

        /// <summary>
        /// SQLite TblBarcodeMasterからExcelダウンロード
        /// </summary>
        private async Task ExportBarcode()
        {
            //spinnerを回してロード中
            IsControlEnable = false;
            IsBusy = true;
            (ImportBarcodeCommand as Command).ChangeCanExecute();
            (ExportBarcodeCommand as Command).ChangeCanExecute();
            (MultiDeleteBarcodeCommand as Command).ChangeCanExecute();
            (NewBarcodeViewCommand as Command).ChangeCanExecute();

            // Without storage permission an alert is shown, the app settings page is opened so the
            // user can grant it, and the controls are restored before leaving.
            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Storage Permission Check", "OK");
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
                IsControlEnable = true;
                IsBusy = false;
                (ImportBarcodeCommand as Command).ChangeCanExecute();
                (ExportBarcodeCommand as Command).ChangeCanExecute();
                (MultiDeleteBarcodeCommand as Command).ChangeCanExecute();
                (NewBarcodeViewCommand as Command).ChangeCanExecute();
                return;
            }

            //テーブルからリスト化データ取得
            var list = await (await BarcodeDatabase.Instance).GetDataAsync<BarcodeModel>();

            // An empty table produces no file and no message; the handler just re-enables the
            // controls.
            if (list.Count == 0)
            {
                IsControlEnable = true;
                IsBusy = false;
                (ImportBarcodeCommand as Command).ChangeCanExecute();
                (ExportBarcodeCommand as Command).ChangeCanExecute();
                (MultiDeleteBarcodeCommand as Command).ChangeCanExecute();
                (NewBarcodeViewCommand as Command).ChangeCanExecute();
                return;
            }

            // ToExcel writes the rows and returns a file path; sharing is attempted only if that
            // path is non-empty and the file exists on disk.
            var filePath = await ExportToShare.Instance.ToExcel(list);

            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                try
                {
                    // Hands the file to the platform share sheet under the title "Barcode List".
                    await Share.RequestAsync(new ShareFileRequest
                    {
                        Title = "Barcode List",
                        File = new ShareFile(filePath)
                    });
                }
                catch (Exception ex)
                {
                    // Controls are restored before the alert is awaited, so the screen is usable
                    // while the error message is up; the lines after the catch then restore them
                    // again.
                    IsControlEnable = true;
                    IsBusy = false;
                    (ImportBarcodeCommand as Command).ChangeCanExecute();
                    (ExportBarcodeCommand as Command).ChangeCanExecute();
                    (MultiDeleteBarcodeCommand as Command).ChangeCanExecute();
                    (NewBarcodeViewCommand as Command).ChangeCanExecute();
                    await App.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                }
            }

            IsControlEnable = true;
            IsBusy = false;
            (ImportBarcodeCommand as Command).ChangeCanExecute();
            (ExportBarcodeCommand as Command).ChangeCanExecute();
            (MultiDeleteBarcodeCommand as Command).ChangeCanExecute();
            (NewBarcodeViewCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// EXCELファイルをImport
        /// </summary>
        private async Task ImportBarcode()
        {
            // Imports the first sheet of an Excel file picked by the user into the barcode table,
            // choosing the column mapping from the sheet's column count, and then reloads the
            // list.
            var database = await BarcodeDatabase.Instance;
            _isImportBarcodeCommandState = true;
            BarcodeCount = 0;

            //spinnerを回してロード中
            IsControlEnable = false;
            IsBusy = true;
            (ImportBarcodeCommand as Command).ChangeCanExecute();
            (ExportBarcodeCommand as Command).ChangeCanExecute();
            (MultiDeleteBarcodeCommand as Command).ChangeCanExecute();
            (NewBarcodeViewCommand as Command).ChangeCanExecute();

            //Android permission check. do not touch.
            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Storage Permission Check", "OK");
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
                IsControlEnable = true;
                IsBusy = false;
                (ImportBarcodeCommand as Command).ChangeCanExecute();
                (ExportBarcodeCommand as Command).ChangeCanExecute();
                (MultiDeleteBarcodeCommand as Command).ChangeCanExecute();
                (NewBarcodeViewCommand as Command).ChangeCanExecute();
                _isImportBarcodeCommandState = false;
                return;
            }

            // Limits the picker to Excel types by iOS uniform type identifiers and Android MIME
            // types.
            var excelFileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>> {
                { DevicePlatform.iOS, new[] { "com.microsoft.excel.xls", "org.openxmlformats.spreadsheetml.sheet" } },
                { DevicePlatform.Android, new[] { "application/excel", "application/vnd.ms-excel", "application/x-excel", "application/x-msexcel", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" } }
            });

            // Cancelling the picker returns null, which skips the whole import and goes straight
            // to re-enabling the controls.
            var result = await FilePicker.PickAsync(new PickOptions
            {
                PickerTitle = "Please select a file",
                FileTypes = excelFileTypes
            });

            if (result != null)
            {
                try
                {
                    // UTF-8 is the encoding ExcelDataReader falls back to when the file does not
                    // declare one.
                    var config = new ExcelReaderConfiguration { FallbackEncoding = System.Text.Encoding.UTF8 };
                    using (var stream = await result.OpenReadAsync())
                    using (var reader = ExcelReaderFactory.CreateReader(stream, config))
                    {
                        // With a header row, the first sheet row becomes the column names and is
                        // not imported; the column count checked below is therefore the width of
                        // that header.
                        var excelDataTableConfiguration = new ExcelDataTableConfiguration { UseHeaderRow = true };
                        var excelDataSetConfiguration = new ExcelDataSetConfiguration
                        {
                            //This will handle our DataTable column creation
                            ConfigureDataTable = _ => excelDataTableConfiguration
                        };
                        var newDataSet = reader.AsDataSet(excelDataSetConfiguration);

                        if (newDataSet.Tables.Count == 0)
                        {
                            IsControlEnable = true;
                            IsBusy = false;
                            (ImportBarcodeCommand as Command).ChangeCanExecute();
                            (ExportBarcodeCommand as Command).ChangeCanExecute();
                            (MultiDeleteBarcodeCommand as Command).ChangeCanExecute();
                            (NewBarcodeViewCommand as Command).ChangeCanExecute();
                            _isImportBarcodeCommandState = false;

                            return;
                        }

                        var lstBarcode = new List<BarcodeModel>();
                        // Two columns mean barcode and name, both trimmed; the remaining text
                        // fields are stored as empty strings and AlterQty as 0.
                        if (newDataSet.Tables[0].Columns.Count == 2)
                        {
                            foreach (DataRow dr in newDataSet.Tables[0].Rows)
                            {
                                // Rows with an empty first cell are skipped; an empty cell reads
                                // as DBNull, whose ToString is an empty string.
                                if (!string.IsNullOrEmpty(dr[0].ToString()))
                                {
                                    lstBarcode.Add(new BarcodeModel()
                                    {
                                        Barcode = dr[0].ToString().Trim(),
                                        BarcodeName = dr[1].ToString().Trim(),
                                        Category = "",
                                        Location = "",
                                        Comment = "",
                                        AddInfo = "",
                                        AlterBarcode = "",
                                        AlterQty = 0,
                                    });
                                }
                            }

                            // In replace mode the table and displayed list are cleared only after
                            // every row has been parsed, so an error while reading the sheet
                            // leaves the old data in place.
                            if (Settings.IsBarcodeMasterDeleteInsert)
                            {
                                SearchResult.Clear();
                                await database.DeleteAllAsync<BarcodeModel>();
                            }

                            database.SaveBarcodeMasterTvpAsync(lstBarcode);
                        }
                        else if (newDataSet.Tables[0].Columns.Count == 5)
                        {
                            foreach (DataRow dr in newDataSet.Tables[0].Rows)
                            {
                                if (!string.IsNullOrEmpty(dr[0].ToString()))
                                {
                                    lstBarcode.Add(new BarcodeModel()
                                    {
                                        Barcode = dr[0].ToString().Trim(),
                                        BarcodeName = dr[1].ToString(),
                                        Category = dr[2].ToString(),
                                        Location = dr[3].ToString(),
                                        Comment = dr[4].ToString(),
                                        AddInfo = "",
                                        AlterBarcode = "",
                                        AlterQty = 0,
                                    });
                                }
                            }

                            if (Settings.IsBarcodeMasterDeleteInsert)
                            {
                                SearchResult.Clear();
                                await database.DeleteAllAsync<BarcodeModel>();
                            }

                            database.SaveBarcodeMasterTvpAsync(lstBarcode);
                        }
                        else if (newDataSet.Tables[0].Columns.Count > 5)
                        {
                            // The extra column definitions, each with an ID and ColumnName, decide
                            // which sheet values go into AddInfo.
                            var columns = await database.GetBarcodeColumnAsync();
                            var alterQty = 0;
                            foreach (DataRow dr in newDataSet.Tables[0].Rows)
                            {
                                if (!string.IsNullOrEmpty(dr[0].ToString()))
                                {
                                    var dicData = new Dictionary<int, string> { };

                                    //追加列とExcelの列マッチング
                                    //追加列,Excelの列
                                    //ID   ,Excel開始列位置７番目から
                                    int i = 7;

                                    // Values are read by position, not looked up by header: each
                                    // configured column found among the sheet headers takes the
                                    // next cell from position 7 on, so the extra columns must sit
                                    // in the sheet in the same order as the configured list. For
                                    // example, with configured columns 1 "Color", 2 "Size" and 3
                                    // "Weight" and a sheet holding only Color and Weight, position
                                    // 7 goes under key 1 and position 8 under key 3.
                                    foreach (var column in columns)
                                    {
                                        if (newDataSet.Tables[0].Columns.Contains(column.ColumnName))
                                        {
                                            //ID=Key string Value
                                            dicData.Add(column.ID, dr[i].ToString());
                                            i++;
                                        }
                                    }
                                    var jsonDic = JsonConvert.SerializeObject(dicData);
                                    // TryParse writes 0 when the text is not a whole number, so a
                                    // blank or non-numeric cell stores AlterQty as 0 and no value
                                    // carries over from the previous row.
                                    int.TryParse(dr[6].ToString().Trim(), out alterQty);

                                    //今のところJsonで
                                    //{"1":"test1","2":"test2","3":"test3"}
                                    //のStringでtblの[AddInfo]に保存している

                                    lstBarcode.Add(new BarcodeModel()
                                    {
                                        Barcode = dr[0].ToString().Trim(),
                                        BarcodeName = dr[1].ToString(),
                                        Category = dr[2].ToString(),
                                        Location = dr[3].ToString(),
                                        Comment = dr[4].ToString(),
                                        AlterBarcode = dr[5].ToString(),
                                        AlterQty = alterQty,
                                        AddInfo = jsonDic,
                                    });
                                }
                            }

                            if (Settings.IsBarcodeMasterDeleteInsert)
                            {
                                SearchResult.Clear();
                                await database.DeleteAllAsync<BarcodeModel>();
                            }

                            database.SaveBarcodeMasterTvpAsync(lstBarcode);
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Error", "File Error", "OK");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reading or saving errors restore the controls and show the exception text;
                    // the finally block below still reloads the list.
                    IsControlEnable = true;
                    IsBusy = false;
                    (ImportBarcodeCommand as Command).ChangeCanExecute();
                    (ExportBarcodeCommand as Command).ChangeCanExecute();
                    (MultiDeleteBarcodeCommand as Command).ChangeCanExecute();
                    (NewBarcodeViewCommand as Command).ChangeCanExecute();
                    _isImportBarcodeCommandState = false;
                    await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                }
                finally
                {
                    _isImportBarcodeCommandState = false;
                    // Reloads from the table on every path through the try, so the screen and
                    // BarcodeCount show whatever the import managed to save.
                    await Search();
                }
            }

            // Reached after a successful import, after an error, and after the picker was
            // cancelled; restoring controls that are already enabled has no further effect.
            IsControlEnable = true;
            IsBusy = false;
            (ImportBarcodeCommand as Command).ChangeCanExecute();
            (ExportBarcodeCommand as Command).ChangeCanExecute();
            (MultiDeleteBarcodeCommand as Command).ChangeCanExecute();
            (NewBarcodeViewCommand as Command).ChangeCanExecute();
        }
    }
}
