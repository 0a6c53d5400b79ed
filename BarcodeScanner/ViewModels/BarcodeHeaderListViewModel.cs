/*
 * Backs the screen listing barcode scan headers. It loads headers for a date window from the local
 * database and, in team data-share mode, first merges the team's headers from the remote service.
 * It also exposes commands to open, create, edit and delete headers, export scans to Excel, and
 * share a database backup. Most commands set IsControlEnable to false and re-query their own
 * CanExecute while they run, then restore it. The owning page must assign Navigation and
 * _collectionView before commands that use them run. Child pages and popups report back through
 * Closed, ClosedNewEvent and ClosedEditEvent, which add or replace entries in SearchResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using BarcodeScanner.Models;
using Xamarin.CommunityToolkit.ObjectModel;
using BarcodeScanner.Data;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using BarcodeScanner.Views;
using BarcodeScanner.Helpers;
using System.Threading.Tasks;
using Xamarin.Essentials;
using System.IO;
using System.Threading;
using BarcodeScanner.Services;
using BarcodeScanner.Models.Request;
using System.Diagnostics;
using ExcelDataReader;
using System.Data;
using BarcodeScanner.Models.Response;
using BarcodeScanner.Resources;

namespace BarcodeScanner.ViewModels
{
    public class BarcodeHeaderListViewModel : ViewModelBase
    {
        /// <summary>
        /// Its token goes to every remote request made here, both the team sync and the team
        /// delete, so all of them share one cancellation source.
        /// </summary>
        CancellationTokenSource _source = new CancellationTokenSource();
        /// <summary>
        /// Assigned from outside; LineItemTapped, HeaderEdit and HeaderNew dereference it, so it
        /// must be set before those commands fire.
        /// </summary>
        public INavigation Navigation;

        #region Binding
        public ICommand HeaderEditCommand { get; private set; }
        public ICommand HeaderNewCommand { get; private set; }
        public ICommand HeaderDeleteCommand { get; private set; }
        public ICommand ScannerSettingCommand { get; private set; }
        public ICommand ItemsImportCommand { get; private set; }
        public ICommand ExportToExcelCommand { get; private set; }
        public ICommand BackupCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }
        public ICommand SearchCommand { get; }
        public ICommand LineItemTappedCommand { get; }

        string _newListTitle;
        public string NewListTitle
        {
            get { return _newListTitle; }
            set { SetProperty(ref _newListTitle, value); }
        }
        string _groupName;
        BarcodeHeaderModel _selectedItem;

        public string GroupName
        {
            get { return _groupName; }
            set { SetProperty(ref _groupName, value); }
        }

        /// <summary>
        /// Assigned from outside; HeaderEdit and ClosedNewEvent use it to select and scroll the row
        /// on screen.
        /// </summary>
        public CollectionView _collectionView;

        /// <summary>
        /// Reloads replace its whole contents with Clear followed by AddRange. Single rows are
        /// added or replaced in place by the Closed handlers.
        /// </summary>
        ObservableRangeCollection<BarcodeHeaderModel> _searchResult = new ObservableRangeCollection<BarcodeHeaderModel>();

        /// <summary>
        /// 콜렉션의 자료를 표시할 컬렉션
        /// </summary>
        public ObservableRangeCollection<BarcodeHeaderModel> SearchResult
        {
            get { return _searchResult; }
            set { SetProperty(ref _searchResult, value); }
        }

        /// <summary>
        /// 선택한 헤더값
        /// </summary>
        public BarcodeHeaderModel SelectedItem
        {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value); }
        }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }

        /// <summary>
        /// Only the date part is used. It is formatted as yyyy-MM-dd for both the local list
        /// queries and the remote sync request.
        /// </summary>
        DateTime _dateFrom;
        public DateTime DateFrom
        {
            get { return _dateFrom; }
            set { SetProperty(ref _dateFrom, value); }
        }

        DateTime _dateTo;
        public DateTime DateTo
        {
            get { return _dateTo; }
            set { SetProperty(ref _dateTo, value); }
        }
        #endregion
        /// <summary>
        /// Starts as "N" and changes only when a team sync succeeds and copies the server's value.
        /// Every GetDataMainListAsync call passes it as the third argument.
        /// </summary>
        string _isTeamMemberSeparation = "N";

        public BarcodeHeaderListViewModel()
        {
            // The default window runs from seven days before now to now; the time of day is
            // dropped once the dates are formatted.
            _dateFrom = DateTime.Now.AddDays(-7.0);
            _dateTo = DateTime.Now;

            // The guarded commands read IsControlEnable in CanExecute. ScannerSettingCommand and
            // ItemsImportCommand have no guard.
            HeaderEditCommand = new Command<BarcodeHeaderModel>(async Obj => await HeaderEdit(Obj), Obj => IsControlEnable);
            HeaderNewCommand = new Command(async () => { await HeaderNew(); }, () => IsControlEnable);
            HeaderDeleteCommand = new Command<int>(async Obj => await HeaderDelete(Obj), Obj => IsControlEnable);
            ScannerSettingCommand = new Command<string>(Obj => ScannerSetting(Obj));
            ItemsImportCommand = new Command(() => ItemsImport());
            ExportToExcelCommand = new Command(async () => { await ExportToExcel(); },() => IsControlEnable);
            BackupCommand = new Command(async () => { await Backup(); },() => IsControlEnable);
            RefreshCommand = new Command(async () => { await RefreshAsync(); },() => IsControlEnable);
            SearchCommand = new Command(async () => { await Search(); },() => IsControlEnable);

            LineItemTappedCommand = new Command<BarcodeHeaderModel>(async Obj => await LineItemTapped(Obj), Obj => IsControlEnable);

            // A constructor cannot await, so the first load is queued on the main thread. The sync
            // runs first so that inserted or updated team headers, and any new separation flag,
            // are in place before the local query.
            MainThread.BeginInvokeOnMainThread(async () => {
                if (Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamDataShare)
                {
                    await TeamHeaderSync();
                }

                var connector = await BarcodeDatabase.Instance;
                SearchResult.Clear();
                var barcodeHeaderModel = await connector.GetDataMainListAsync<BarcodeHeaderModel>(DateFrom.ToString("yyyy-MM-dd"), DateTo.ToString("yyyy-MM-dd"),_isTeamMemberSeparation);

                // AddRange with Reset raises one collection notification for the whole batch
                // instead of one per header.
                SearchResult.AddRange(barcodeHeaderModel, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
            });
        }

        /// <summary>
        /// 행을 터치했을 경우의 이벤트
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        async Task LineItemTapped(BarcodeHeaderModel obj)
        {
            // Disabling before the permission prompt is awaited keeps a second tap from pushing
            // another page while the first is still pending.
            IsControlEnable = false;
            (LineItemTappedCommand as Command).ChangeCanExecute();

            SelectedItem = obj;

            if (await PermissionMethods.AskForRequiredCameraPermission())
            {
                // The ScannerDevice setting picks one of three line-item page types. Any other
                // value pushes nothing and just restores the guard at the end.
                if (Settings.ScannerDevice == "10")
                {
                    // A page is matched by the end of its ToString text. If a page of this type is
                    // already on the stack, the guard is restored and nothing new is pushed.
                    foreach (Page item in Navigation.NavigationStack)
                    {
                        if (item != null)
                        {
                            if (item.ToString().EndsWith("BarcodeLineItemView"))
                            {
                                IsControlEnable = true;
                                (LineItemTappedCommand as Command).ChangeCanExecute();

                                return;
                            }
                        }
                    }


                    var editView = new BarcodeLineItemView(obj);
                    // When the line page closes, Closed recounts the header's items so the list
                    // row shows the new totals.
                    editView.Closed += Closed;
                    await Navigation.PushAsync(editView, false);
                }
                else if (Settings.ScannerDevice == "20")
                {
                    foreach (Page item in Navigation.NavigationStack)
                    {
                        if (item != null)
                        {
                            if (item.ToString().EndsWith("BarcodeLineItemHIDPage"))
                            {
                                IsControlEnable = true;
                                (LineItemTappedCommand as Command).ChangeCanExecute();

                                return;
                            }
                        }
                    }


                    var editView = new BarcodeLineItemHIDPage(obj);
                    editView.Closed += Closed;
                    await Navigation.PushAsync(editView, false);
                }
                else if (Settings.ScannerDevice == "30" || Settings.ScannerDevice == "40")
                {
                    foreach (Page item in Navigation.NavigationStack)
                    {
                        if (item != null)
                        {
                            if (item.ToString().EndsWith("BarcodeLineItemBLEPage"))
                            {
                                IsControlEnable = true;
                                (LineItemTappedCommand as Command).ChangeCanExecute();

                                return;
                            }
                        }
                    }


                    var editView = new BarcodeLineItemBLEPage(obj);
                    editView.Closed += Closed;
                    await Navigation.PushAsync(editView, false);
                }
            }
            else
            {
                // When camera permission is refused, the system settings for the app are opened.
                // Control then falls through to restore the guard.
                DependencyService.Get<Interfaces.IPermissionSettingsService>().OpenAppSettings();
            }

            // Reached after a push completes or when no page was pushed, so the command is never
            // left disabled on these paths.
            IsControlEnable = true;
            (LineItemTappedCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// It is async void because it serves as the line page's Closed event handler. It finds the
        /// row with the same ID, re-reads the item count and scanned count from the database, and
        /// swaps in a rebuilt model at that index. For example, if header 5 sits at index 2, row 2
        /// is replaced and also becomes SelectedItem. A null item, or an ID no longer in the list,
        /// changes nothing.
        /// </summary>
        public async void Closed(BarcodeHeaderModel item)
        {
            if (item == null)
                return;

            try
            {
                var result = SearchResult.FirstOrDefault(t => t.ID == item.ID);
                if (result != null)
                {
                    var connector = await BarcodeDatabase.Instance;

                    var QueryRowCount = await connector.ExecuteScalarRowCountAsync<BarcodeItemsModel>(item.ID);
                    var QueryScanRowCount = await connector.ExecuteScalarScanRowCountAsync<BarcodeItemsModel>(item.ID);

                   

                    // A new instance is built and assigned by index, which gives the collection a
                    // replace notification for that row. Only the properties listed here are
                    // carried over from the closed item.
                    var resultItem = new BarcodeHeaderModel
                    {
                        ID = item.ID,
                        Title = item.Title,
                        ItemCount = QueryRowCount,
                        ScanCount = QueryScanRowCount,
                        HeaderDate = item.HeaderDate,
                        CreateDate = item.CreateDate,
                        IsInspection = item.IsInspection,
                        Team = item.Team,
                        ServerHeaderID = item.ServerHeaderID,
                        IsUse = item.IsUse
                    };

                    //인덱스 찾기
                    var index = SearchResult.IndexOf(result);
                    SearchResult[index] = resultItem;
                    SelectedItem = resultItem;
                }
            }
            catch (ArgumentOutOfRangeException exArg)
            {
                Debug.WriteLine(exArg.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Runs the same sync-then-reload sequence as the constructor, with IsBusy raised while it
        /// runs.
        /// </summary>
        private async Task Search()
        {
            IsControlEnable = false;
            IsBusy = true;
            (SearchCommand as Command).ChangeCanExecute();

            if (Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamDataShare)
            {
                await TeamHeaderSync();
            }

            var connector = await BarcodeDatabase.Instance;
            SearchResult.Clear();
            var barcodeHeaderModel = await connector.GetDataMainListAsync<BarcodeHeaderModel>(DateFrom.ToString("yyyy-MM-dd"), DateTo.ToString("yyyy-MM-dd"),_isTeamMemberSeparation);
            SearchResult.AddRange(barcodeHeaderModel, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);

            IsControlEnable = true;
            IsBusy = false;
            (SearchCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Fetches the team's headers for the current date window and merges them into the local
        /// table, keyed by Team and ServerHeaderID. A missing local row is inserted only when the
        /// remote IsUse is "Y". An existing row is overwritten only when the local IsUse is "Y".
        /// Any exception is only logged, so the caller still goes on to the local query.
        /// </summary>
        private async Task TeamHeaderSync()
        {
            try
            {
                var request = new BarcodeHeaderGetReq
                {
                    Team = Settings.Team,
                    User = Settings.TeamUserName,
                    DateFrom = DateFrom.ToString("yyyy-MM-dd"),
                    DateTo = DateTo.ToString("yyyy-MM-dd"),
                    IsTeamAdmin = Settings.IsTeamAdmin,
                };
                var res = await AzureFunctionService.Instance.GetBarcodeHeader(request, _source.Token);

                // A null response falls to the else branch. There res?.Code is null and
                // string.Format renders it as empty, so the alert reads ",<warning text>".
                if (res != null && res.BarcodeHeaders != null && res.Code == "00")
                {
                    var connector = await BarcodeDatabase.Instance;

                    // Stored before the merge, so the list query that follows uses the server's
                    // setting.
                    _isTeamMemberSeparation = res.IsTeamMemberSeparation;

                    foreach (var remoteBarcodeHeader in res.BarcodeHeaders)
                    {
                        var localBarcodeHeader = await connector.GetTeamBarcodeHeaderAsync(remoteBarcodeHeader.Team, remoteBarcodeHeader.ServerHeaderID);
                        if (localBarcodeHeader == null)
                        {
                            // A remote header whose IsUse is not "Y" and has no local copy is
                            // skipped.
                            if(remoteBarcodeHeader.IsUse == "Y")
                            {
                                await connector.InsertAsync(remoteBarcodeHeader);
                            }
                        }
                        else
                        {
                            // A local copy whose IsUse is not "Y" is left as it is, whatever the
                            // remote data says.
                            if(localBarcodeHeader.IsUse == "Y")
                            {
                                // Copying the local primary key onto the remote object makes
                                // UpdateAsync overwrite the existing row instead of missing it.
                                remoteBarcodeHeader.ID = localBarcodeHeader.ID;
                                await connector.UpdateAsync(remoteBarcodeHeader);
                            }
                        }
                    }
                }
                else
                {
                    string MSG = string.Empty;

                    // Codes 21 and 26 get their own translated text. Any other code, including a
                    // "00" that came with a null header list, gets the generic team warning.
                    if (res?.Code == "21")
                    {
                        var translation = new TranslateExtension { Text = AppResources.TeamMsg21 };

                        MSG = string.Format("{0},{1}", res.Code, translation.Text);
                    }
                    else if (res?.Code == "26")
                    {
                        var translation = new TranslateExtension { Text = AppResources.TeamMsg26 };

                        MSG = string.Format("{0},{1}", res.Code, translation.Text);
                    }
                    else
                    {
                        var translation = new TranslateExtension { Text = AppResources.TeamWarning };

                        MSG = string.Format("{0},{1}", res?.Code, translation.Text);
                    }

                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Warning", MSG, "OK");
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Same as Search, but also raises IsRefreshing for the pull-to-refresh indicator and
        /// clears it at the end.
        /// </summary>
        private async Task RefreshAsync()
        {
            IsControlEnable = false;
            IsBusy = true;
            IsRefreshing = true;
            (RefreshCommand as Command).ChangeCanExecute();

            if (Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamDataShare)
            {
                await TeamHeaderSync();
            }

            var connector = await BarcodeDatabase.Instance;
            SearchResult.Clear();
            var barcodeHeaderModel = await connector.GetDataMainListAsync<BarcodeHeaderModel>(DateFrom.ToString("yyyy-MM-dd"), DateTo.ToString("yyyy-MM-dd"), _isTeamMemberSeparation);
            SearchResult.AddRange(barcodeHeaderModel, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);

            IsControlEnable = true;
            IsBusy = false;
            IsRefreshing = false;
            (RefreshCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Asks ExportToShare for a database export path and opens the share sheet only if that
        /// file exists. If it does not, the command just finishes with no message.
        /// </summary>
        private async Task Backup()
        {
            IsControlEnable = false;
            IsBusy = true;
            (BackupCommand as Command).ChangeCanExecute();

            var DB = await ExportToShare.Instance.DBToExport();

            if (File.Exists(DB))
            {
                try
                {
                    // A failure in the share sheet is shown as an alert instead of escaping the
                    // command.
                    await Share.RequestAsync(new ShareFileRequest { Title = "DB File", File = new ShareFile(DB) });
                }
                catch (Exception ex)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                }
            }

            IsControlEnable = true;
            IsBusy = false;
            (BackupCommand as Command).ChangeCanExecute();
        }

        private void ItemsImport()
        {
            Console.WriteLine("상품마스터 import");
        }

        /// <summary>
        /// Checks a series of gates in order: internet access, the app update check, the plan or
        /// subscription check, storage permission and a non-empty list. It then writes the scan
        /// rows for the date window to a file and shares it. Every early return restores
        /// IsControlEnable and IsBusy and re-queries CanExecute first.
        /// </summary>
        private async Task ExportToExcel()
        {
            IsControlEnable = false;
            IsBusy = true;
            (ExportToExcelCommand as Command).ChangeCanExecute();

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                var translation = new TranslateExtension { Text = AppResources.InternetCheck };
                await DisplayAlert("No internet", translation.Text);
                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            // A false result from AppUpdate.Run stops the export.
            if (!await AppUpdate.Run())
            {
                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            // The plan branches are exclusive and are tested in this order. In this branch only
            // code "10" blocks, with the wait time added to the message. Other non-"00" codes, a
            // null result or a thrown exception let the export continue.
            if (Settings.IsSubValid)
            {
                try
                {
                    var vGb = await UserValidateService.Run();

                    if (vGb != null && vGb.Code != "00")
                    {
                        if (vGb.Code == "10")
                        {
                            var translation = new TranslateExtension { Text = AppResources.ValidateWarning };
                            string vMsg = translation.Text + "\n\nWait Time : " + vGb.WaitTime.ToString();
                            await DisplayAlert("No Valid", vMsg);
                            IsControlEnable = true;
                            IsBusy = false;
                            (ExportToExcelCommand as Command).ChangeCanExecute();
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
            else if (Settings.IsSubValidTeam)
            {
                try
                {
                    var vGb = await UserValidateServiceTeam.Run();

                    // For the team plan, codes 10, 29, 30 and 34 block with their own messages.
                    // Any other code, or an exception, lets the export continue.
                    if (vGb != null && vGb.Code != "00")
                    {
                        if (vGb.Code == "10")
                        {
                            var translation = new TranslateExtension { Text = AppResources.ValidateWarning };
                            string vMsg = translation.Text + "\n\nWait Time : " + vGb.WaitTime.ToString();
                            await DisplayAlert("No Valid", vMsg);
                            IsControlEnable = true;
                            IsBusy = false;
                            (ExportToExcelCommand as Command).ChangeCanExecute();
                            return;
                        }
                        else if (vGb.Code == "29")
                        {
                            var translation = new TranslateExtension { Text = AppResources.PayTeamWarning29 };
                            await DisplayAlert("No Valid", translation.Text);
                            IsControlEnable = true;
                            IsBusy = false;
                            (ExportToExcelCommand as Command).ChangeCanExecute();
                            return;
                        }
                        else if (vGb.Code == "30")
                        {
                            var translation = new TranslateExtension { Text = AppResources.PayTeamWarning30 };
                            await DisplayAlert("No Valid", translation.Text);
                            IsControlEnable = true;
                            IsBusy = false;
                            (ExportToExcelCommand as Command).ChangeCanExecute();
                            return;
                        }
                        else if (vGb.Code == "34")
                        {
                            var translation = new TranslateExtension { Text = AppResources.PayTeamWarning34 };
                            await DisplayAlert("No Valid", translation.Text);
                            IsControlEnable = true;
                            IsBusy = false;
                            (ExportToExcelCommand as Command).ChangeCanExecute();
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
            else if (Settings.IsPayTeam)
            {
                // The status refresh is started without being awaited, so the export goes on at
                // once and does not see its result.
                Task.Run(async () => {
                    try
                    {
                        var SyncSub = SyncSubsStatusService.GetInstance();
                        await SyncSub.CheckTeam();
                        await SyncSub.CheckPayTeamInfo();
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                    }
                });
            }
            else
            {
                var connector = await BarcodeDatabase.Instance;
                var Cnt = await connector.GetBarcodeScanCountAsync();

                // The free-plan limit compares the stored scan count with 50. A count of 51 blocks
                // the export, and 50 is still allowed.
                if (Cnt > 50)
                {
                    var translation = new TranslateExtension { Text = AppResources.FreeWarning };
                    string vMsg = string.Format("{0} {1} {2}", translation.Text, "\n\nCount :", Cnt.ToString());
                    await DisplayAlert("No Valid", vMsg);
                    IsControlEnable = true;
                    IsBusy = false;
                    (ExportToExcelCommand as Command).ChangeCanExecute();
                    return;
                }
            }

            // If storage permission is refused, the app's settings screen is opened and the export
            // stops.
            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                DependencyService.Get<Interfaces.IPermissionSettingsService>().OpenAppSettings();

                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            // An empty visible list ends the export. The exported rows come from a separate scan
            // query over the date window, not from SearchResult.
            if (SearchResult.Count == 0)
            {
                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            var dbConnector = await BarcodeDatabase.Instance;
            var toExcelResults = await dbConnector.GetDataBarcodeScanListAsync(DateFrom.ToString("yyyy-MM-dd"), DateTo.ToString("yyyy-MM-dd"));
            var filePath = await ExportToShare.Instance.ToExcel(toExcelResults);

            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                // On Android the file is passed to a platform permission service along with the
                // xlsx MIME type. Other platforms open the Essentials share sheet.
                if (Device.RuntimePlatform == Device.Android)
                {
                    try
                    {
                        DependencyService.Get<Interfaces.IShareFilePermission>().GrantPermission(filePath, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
                    }
                    catch (Exception ex)
                    {
                        // The guard is restored here and again after this block, so doing it twice
                        // does no harm.
                        IsControlEnable = true;
                        IsBusy = false;
                        (ExportToExcelCommand as Command).ChangeCanExecute();
                        Debug.WriteLine(ex.Message);
                    }
                }
                else
                {
                    try
                    {
                        await Share.RequestAsync(new ShareFileRequest { Title = "Scan List", File = new ShareFile(filePath) });

                    }
                    catch (Exception ex)
                    {
                        IsControlEnable = true;
                        IsBusy = false;
                        (ExportToExcelCommand as Command).ChangeCanExecute();
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                    }
                }
            }

            IsControlEnable = true;
            IsBusy = false;
            (ExportToExcelCommand as Command).ChangeCanExecute();

            try
            {
                // A store review is requested after each run that gets this far, even if no file
                // was produced. Any failure is ignored.
                await DependencyService.Get<Interfaces.IStoreReview>().RequestReview(false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The argument is not used. The page is pushed on the application's main page navigation,
        /// not on the Navigation field.
        /// </summary>
        private async void ScannerSetting(string e)
        {
            await Application.Current.MainPage.Navigation.PushAsync(new ScannerSettingView());
        }

        /// <summary>
        /// The header is selected both here and in the collection view, because ClosedEditEvent
        /// finds the row to replace through SelectedItem. The guard stays off until the popup is
        /// dismissed.
        /// </summary>
        private async Task HeaderEdit(BarcodeHeaderModel obj)
        {
            IsControlEnable = false;
            IsBusy = true;
            (HeaderEditCommand as Command).ChangeCanExecute();

            SelectedItem = obj;
            _collectionView.SelectedItem = obj;
            var editPopup = new EditHeaderPage(obj, "EDIT");
            editPopup.ClosedEditEvent += ClosedEditEvent;
            await Navigation.ShowPopupAsync(editPopup);

            IsControlEnable = true;
            IsBusy = false;
            (HeaderEditCommand as Command).ChangeCanExecute();
        }

        private async Task HeaderNew()
        {
            IsControlEnable = false;
            IsBusy = true;
            (HeaderNewCommand as Command).ChangeCanExecute();

            // The popup starts in "NEW" mode. A saved header comes back through ClosedNewEvent.
            var editPopup = new EditHeaderPage("NEW");
            editPopup.ClosedNewEvent += ClosedNewEvent;
            await Navigation.ShowPopupAsync(editPopup);

            IsControlEnable = true;
            IsBusy = false;
            (HeaderNewCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// 새로운 헤더 아이템 입력 후 이벤트가 발생
        /// </summary>
        /// <param name="item"></param>
        private void ClosedNewEvent(BarcodeHeaderModel item)
        {
            if (item == null)
                return;

            try
            {
                // The new header is appended to the end of the list whether or not its date falls
                // inside the current window. It is then scrolled into view and selected.
                SearchResult.Add(item);
                _collectionView.ScrollTo(item, null, ScrollToPosition.MakeVisible, true);
                _collectionView.SelectedItem = item;
            }
            catch (ArgumentOutOfRangeException exArg)
            {
                Debug.WriteLine(exArg.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 헤더 수정 후 이벤트 발생
        /// </summary>
        /// <param name="item"></param>
        private void ClosedEditEvent(BarcodeHeaderModel item)
        {
            if (item == null)
                return;

            try
            {
                //인덱스 찾기
                var index = SearchResult.IndexOf(SelectedItem);
                // This relies on SelectedItem having been set by HeaderEdit. If it is not in the
                // list, IndexOf returns -1, the indexer throws ArgumentOutOfRangeException, and
                // the handler only logs it and leaves the list unchanged.
                SearchResult[index] = item;
                SelectedItem = item;
            }
            catch (ArgumentOutOfRangeException exArg)
            {
                Debug.WriteLine(exArg.Message);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Deletes the header with the given ID after the user confirms. The child item rows are
        /// deleted first, then the header. The row leaves the list only if the header delete
        /// reports affected rows. In team data-share mode, the server is then asked to delete the
        /// header as well.
        /// </summary>
        private async Task HeaderDelete(int obj)
        {
            Console.WriteLine("Delete : " + obj.ToString());
            var selectedItem = SearchResult.Where(i => i.ID == obj).FirstOrDefault();
            SelectedItem = selectedItem;

            var translation = new TranslateExtension { Text = AppResources.DeleteQuestion };

            // Short-circuiting means the confirmation dialog appears only when a row with that ID
            // exists and its ID is positive. Cancelling skips every delete.
            if (selectedItem != null && selectedItem.ID > 0 && await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Delete", string.Format("{0}\n{1}", translation.Text, selectedItem.DisplayName), "OK", "CANCEL"))
            {
                var connector = await BarcodeDatabase.Instance;

                // The header's item rows are removed before the header itself, so no lines remain
                // that point to a deleted header.
                await connector.ExecuteDeleteSubTableAsync<BarcodeItemsModel>(selectedItem.ID);

                if (await connector.DeleteAsync<BarcodeHeaderModel>(selectedItem.ID) > 0)
                {
                    SearchResult.Remove(selectedItem);
                }

                if (Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamDataShare)
                {
                    // SelectedItem is the same object assigned from selectedItem above. The server
                    // request is sent whether or not the local delete affected a row.
                    var request = new BarcodeHeaderDelReq
                    {
                        BarcodeHeader = SelectedItem
                    };
                    var res = await AzureFunctionService.Instance.DelBarcodeHeader(request, _source.Token);

                    // Codes other than "00" are shown as code plus translated text. Codes 21 and
                    // 26 have their own text, and every other code gets the generic team warning.
                    if (res.Code != "00")
                    {
                        string MSG = string.Empty;
                        if (res.Code == "21")
                        {
                            var teamMessage = new TranslateExtension { Text = AppResources.TeamMsg21 };
                            MSG = string.Format("{0},{1}", res.Code, teamMessage.Text);
                        }
                        else if (res.Code == "26")
                        {
                            var teamMessage = new TranslateExtension { Text = AppResources.TeamMsg26 };

                            MSG = string.Format("{0},{1}", res.Code, teamMessage.Text);
                        }
                        else
                        {
                            var teamMessage = new TranslateExtension { Text = AppResources.TeamWarning };

                            MSG = string.Format("{0},{1}", res.Code, teamMessage.Text);

                        }
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Warning", MSG, "OK");
                    }
                }
            }
        }
    }
}
