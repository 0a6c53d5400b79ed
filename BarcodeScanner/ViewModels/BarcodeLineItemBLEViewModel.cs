/*
 * Runs a barcode scanning page whose scans arrive from a Bluetooth LE scanner, are stored in the
 * local BarcodeDatabase, and are shown through the SearchResult collection. BleAutoConnect or
 * ConnectEvent connects the scanner, picks a write and a notify characteristic, sends a two-write
 * command sequence and subscribes Characteristic_ValueUpdated. That handler turns each
 * notification into a string and passes it on the main thread to ScannerResultReceived.
 * ScannerResultReceived either inserts a new line through NewItemInsert or updates an existing one
 * through RowChangeProcess, and keeps SelectedHeader.ItemCount, PageTitle and ScanCount4EA in step
 * with the list. Import, export, sort, delete, edit and send-to-PC run as bound commands that
 * clear IsControlEnable while they work. OnAppearing reloads the list from the database, first
 * merging team data from the server when team sharing is on.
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
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.Extensions;
using Plugin.SimpleAudioPlayer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.ViewModels
{
    /// <summary>
    /// View model for the BLE scanning page. The connection methods share _device, Characteristic,
    /// CharacteristicWrite and _tokenSource. The list methods share _searchResult, SelectedHeader
    /// and the derived counters. A maintainer changing one connection path should check the others,
    /// because BleAutoConnect and ConnectEvent repeat the same characteristic discovery and command
    /// sequence. OnAppearing and SendToPC likewise repeat the same team merge and list rebuild.
    /// </summary>
    public class BarcodeLineItemBLEViewModel : ViewModelBase
    {
        #region INavigation
        /// <summary>
        /// Assigned from outside the class. ScanListSort shows its popup through this field, so it
        /// must be set before the sort command runs. Other popups go through
        /// Application.Current.MainPage.Navigation instead.
        /// </summary>
        public INavigation Navigation;
        #endregion

        /// <summary>
        /// Supplies the token for the team server calls (GetBarcodeItems and SetBarcodeItems) in
        /// OnAppearing, SendToPC and TeamDataSync. It is created once with the view model and is
        /// separate from _tokenSource, which belongs to BLE connection attempts.
        /// </summary>
        private CancellationTokenSource _source = new CancellationTokenSource();

        #region 속성 관련
        private ProductListItem _selectedItem;
        private string _bleLastName;
        private string _bluetoothLeState;
        private string _scannerStatus;
        /// <summary>
        /// Backing store for SearchResult and the list the page binds to. Rows are replaced in bulk
        /// with Clear followed by AddRange with a Reset notification, rather than item by item.
        /// Code that changes rows must also recompute ScanCount4EA and the header counters, as the
        /// methods here do.
        /// </summary>
        private readonly ObservableRangeCollection<ProductListItem> _searchResult = new ObservableRangeCollection<ProductListItem>();
        /// <summary>
        /// Public field the page assigns. NewItemInsert and ScannerResultReceived call ScrollTo on
        /// it after a scan. LineItemEdit hands it to EditItemPage. It must be set before scans
        /// arrive; in the scan paths a failure raised here is caught by their try blocks.
        /// </summary>
        public CollectionView _collectionView;
        private int _mainGridRowHeightForCamera;
        private bool _isAbleCamera;
        private bool _isEnableKeyboard;
        private int _barcodeScanButtonHeight;
        private BarcodeHeaderModel _selectedHeader;
        private string _pageTitle;
        public string _scanButtonName;
        /// <summary>
        /// Sum of OrderQty over every row in _searchResult. It is recomputed after inserts,
        /// quantity updates, deletes and reloads; it is never adjusted incrementally. For example,
        /// rows with quantities 1, 2.5 and 3 give 6.5.
        /// </summary>
        public double _scanCount4EA;
        /// <summary>
        /// Last sort chosen in the sort popup. It is passed back into BarcodeLineItemSortPage so
        /// the popup opens on the current choice. OnAppearing rebuilds the list in database order
        /// and does not reapply this sort.
        /// </summary>
        private SortingType _sortingType;
        private string _newProduct = string.Empty;

        /// <summary>
        /// Cancellation source for a single connection attempt. BleAutoConnect and ConnectEvent
        /// each create it, give it to the progress dialog's Cancel button and to the connect call,
        /// then dispose it and set it to null in finally. _adapter_ScanTimeoutElapsed uses ?.Cancel
        /// because the field is null between attempts.
        /// </summary>
        CancellationTokenSource _tokenSource;

        /// <summary>
        /// Scanner currently in use. ConnectEvent and BleAutoConnect set it. BleDisconnect disposes
        /// it and sets it to null. DisConnectEvent disconnects but leaves it set, so
        /// BluetothScannerSearch passes the same device back to the popup.
        /// </summary>
        private IDevice _device;
        private readonly IBluetoothLE _bluetoothLe;
        private IAdapter _adapter;
        private readonly IUserDialogs _userDialogs;

        /// <summary>
        /// Services from the last ConnectEvent discovery. Characteristic is the notify
        /// characteristic that carries scan data to Characteristic_ValueUpdated.
        /// CharacteristicWrite is where the command bytes are written. Before either is replaced,
        /// the old one is released and, for Characteristic, unsubscribed, so only one ValueUpdated
        /// handler stays attached.
        /// </summary>
        IList<IService> Services;
        ICharacteristic Characteristic;
        ICharacteristic CharacteristicWrite;

        /// <summary>
        /// Assigned asynchronously by the constructor's main-thread callback. ScannerResultReceived
        /// reads it for the alternate-barcode lookup. The other methods await
        /// BarcodeDatabase.Instance directly and do not depend on this field.
        /// </summary>
        private BarcodeDatabase _database;

        /// <summary>
        /// Beep player for received scans. SoundInit loads its sound, and
        /// Characteristic_ValueUpdated plays it when Settings.IsScanBeep is on. The caution player
        /// next to it is loaded by SoundInit too.
        /// </summary>
        ISimpleAudioPlayer _playerBeep = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
        ISimpleAudioPlayer _playerCaution = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();

        /// <summary>
        /// Shown as the page title. It is set to SelectedHeader.DisplayName after reloads, inserts
        /// and deletes. In inspection mode it is overwritten as "(items/scanned) Title".
        /// </summary>
        public string PageTitle
        {
            get { return _pageTitle; }
            set { SetProperty(ref _pageTitle, value); }
        }

        /// <summary>
        /// Header whose lines this page shows. Almost every list, import, export and sync method
        /// reads its ID, Title, Team, ServerHeaderID or IsInspection, so it must be assigned before
        /// OnAppearing or any command runs.
        /// </summary>
        public BarcodeHeaderModel SelectedHeader
        {
            get { return _selectedHeader; }
            set { SetProperty(ref _selectedHeader, value); }
        }

        public bool IsAbleCamera
        {
            get { return _isAbleCamera; }
            set { SetProperty(ref _isAbleCamera, value); }
        }

        public bool IsEnableKeyboard
        {
            get { return _isEnableKeyboard; }
            set { SetProperty(ref _isEnableKeyboard, value); }
        }

        public int MainGridRowHeightForCamera
        {
            get { return _mainGridRowHeightForCamera; }
            set { SetProperty(ref _mainGridRowHeightForCamera, value); }
        }

        /// <summary>
        /// Row highlighted in the list. It is set to the row just scanned or inserted and cleared
        /// before a sort rebuilds the rows.
        /// </summary>
        public ProductListItem SelectedItem
        {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value); }
        }

        public string NewProduct
        {
            get { return _newProduct; }
            set { SetProperty(ref _newProduct, value); }
        }

        public string ScannerStatus
        {
            get { return _scannerStatus; }
            set { SetProperty(ref _scannerStatus, value); }
        }

        /// <summary>
        /// Getter only: bindings keep the same collection instance for the life of the view model,
        /// and its contents are swapped through Clear and AddRange.
        /// </summary>
        public ObservableRangeCollection<ProductListItem> SearchResult
        {
            get => _searchResult;
        }

        public int BarcodeScanButtonHeight
        {
            get => _barcodeScanButtonHeight;
            set => SetProperty(ref _barcodeScanButtonHeight, value);
        }
        #endregion

        #region 명령어 관련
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
        public ICommand ScanListSortCommand { get; }
        /// <summary>
        /// These two commands have private setters, unlike the other get-only commands. The
        /// constructor assigns both.
        /// </summary>
        public ICommand BluetothScannerSearchCommand { get; private set; }
        public ICommand BleScannerTypeCommand { get; private set; }


        #endregion

        /// <summary>
        /// Wires every command to its handler, attaches this view model to the process-wide
        /// CrossBluetoothLE adapter events, and shows the last saved scanner name. The database
        /// handle is fetched asynchronously, so it is not ready when the constructor returns.
        /// </summary>
        public BarcodeLineItemBLEViewModel()
        {
            // The database is fetched in a main-thread callback, so _database stays null until
            // that callback has run. Only ScannerResultReceived relies on the field.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                _database = await BarcodeDatabase.Instance;
            });

            // Creates the collection instance again before synchronization is registered, so the
            // collection registered below is the one SearchResult returns.
            _searchResult = new ObservableRangeCollection<ProductListItem>();
            // Lets Xamarin.Forms read the collection safely when it is changed off the UI thread.
            // Forms routes each access through ObservableCollectionCallback, which takes a lock on
            // the collection.
            BindingBase.EnableCollectionSynchronization(_searchResult, null, ObservableCollectionCallback);

            // Each can-execute predicate reads IsControlEnable when it is evaluated. Changing the
            // property does not refresh the button state by itself, which is why every handler
            // calls ChangeCanExecute after it toggles the flag.
            ImportToExcelCommand = new Command(async () => await ImportToExcel(), () => { return IsControlEnable; });
            ExportToExcelCommand = new Command(async () => await ExportToExcel(), () => { return IsControlEnable; });
            SendToPCCommand = new Command(async () => await SendToPC(), () => { return IsControlEnable; });
            LineItemEditCommand = new Command<int>(async (int obj) => await LineItemEdit(obj), (obj) => { return IsControlEnable; });
            // This command has no can-execute predicate, so the ChangeCanExecute calls made on it
            // do not disable the delete button.
            LineItemDeleteCommand = new Command(async () => await LineItemDelete());
            ScanListSortCommand = new Command(async () => await ScanListSort(), () => { return IsControlEnable; });
            BluetothScannerSearchCommand = new Command(async () => await BluetothScannerSearch(), () => { return IsControlEnable; });
            OrderQtyEntryTextChangedCommand = new Command<ProductListItem>(async (ProductListItem obj) => await OrderQtyEntryTextChanged(obj), (obj) => { return IsControlEnable; });
            BleScannerTypeCommand = new Command(async () => await BleScannerType(),()=> { return IsControlEnable; });

            // CrossBluetoothLE.Current and its Adapter are shared across the process. The handlers
            // attached here receive state changes and connection events for any device, and each
            // handler here writes BluetoothLeState for the page.
            _bluetoothLe = CrossBluetoothLE.Current;
            _bluetoothLe.StateChanged += Ble_StateChanged;
            _adapter = CrossBluetoothLE.Current.Adapter;
            _adapter.ScanTimeoutElapsed += _adapter_ScanTimeoutElapsed;

            _userDialogs = UserDialogs.Instance;

            _adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
            _adapter.DeviceConnectionLost += Adapter_DeviceConnectionLost;
            _adapter.DeviceConnected += Adapter_DeviceConnected;


            // Restores the name saved by the last ConnectEvent, so the page can show it before any
            // connection exists. BleScannerType treats an empty name as "no scanner known".
            BleLastName = Settings.BleLastName;
        }
        /// <summary>
        /// Sends the same two command writes that follow a successful connection, but on the
        /// already chosen write characteristic. It does nothing useful unless a connection has set
        /// CharacteristicWrite. The controls are disabled and the busy indicator shown for the
        /// duration.
        /// </summary>
        private async Task BleScannerType() 
        {
            IsControlEnable = false;
            IsBusy = true;
            (BleScannerTypeCommand as Command).ChangeCanExecute();
            // No scanner has been connected before, so the method returns at once. It restores the
            // flags it has just cleared, otherwise the command would stay disabled.
            if (string.IsNullOrEmpty(BleLastName)) 
            {
                IsControlEnable = true;
                IsBusy = false;
                (BleScannerTypeCommand as Command).ChangeCanExecute();
                return;

            }
            try
            {


                // CharacteristicWrite is null until a connection has discovered a write
                // characteristic. In that case nothing is sent and the method just restores the
                // controls.
                if (CharacteristicWrite != null)
                {

                    // Each write is preceded by a 500 ms pause, matching the sequence in
                    // BleAutoConnect and ConnectEvent, so "W" and then "M" reach the scanner about
                    // half a second apart.
                    await Task.Delay(500);
                    await CharacteristicWrite.WriteAsync(Encoding.Default.GetBytes("W"));

                    await Task.Delay(500);
                    await CharacteristicWrite.WriteAsync(Encoding.Default.GetBytes("M"));
                }

            }
            catch (Exception ex)
            {
                // A failed write is logged. The flags are restored here and set again after the
                // try block, because execution continues past the catch.
                Console.WriteLine(ex.Message);
                IsControlEnable = true;
                IsBusy = false;
                (BleScannerTypeCommand as Command).ChangeCanExecute();
            }

            IsControlEnable = true;
            IsBusy = false;
            (BleScannerTypeCommand as Command).ChangeCanExecute();
        }
        /// <summary>
        /// Only updates the status text. Characteristic discovery and subscription happen in
        /// BleAutoConnect and ConnectEvent, after their connect calls return.
        /// </summary>
        private void Adapter_DeviceConnected(object sender, DeviceEventArgs e)
        {
            BluetoothLeState = "Device Connected";
        }

        /// <summary>
        /// 블루투스 연결 Lost, 이미 연결되어 있는 경우에 상태확인 용도로 사용하면 될 것 같음
        /// </summary>
        private void Adapter_DeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            // Only updates the status text. The characteristic references are left in place;
            // BleDisconnect or DisConnectEvent clears them.
            BluetoothLeState = "Device Connection Lost";
        }

        /// <summary>
        /// 블루투스 연결 Lost, 이미 연결되어 있는 경우에 스캐너에 연결을 종료 해 주는 역할
        /// </summary>
        private async void Adapter_DeviceDisconnected(object sender, DeviceEventArgs e)
        {
            // The adapter raises this event for any device. The handler then disconnects the
            // stored _device if the library still reports it as connected, so the adapter and this
            // view model agree on its state.
            BluetoothLeState = "Device Disconnected";

            if (_device != null)
            {
                if (_device.State == DeviceState.Connected) //연결되어 있으면
                {
                    await _adapter.DisconnectDeviceAsync(_device);
                }
            }
        }

        /// <summary>
        /// Cancels a connection attempt that is still in progress, through the same token the
        /// progress dialog's Cancel button uses. Between attempts _tokenSource is null and the call
        /// does nothing.
        /// </summary>
        private void _adapter_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            _tokenSource?.Cancel();
        }

        private void Ble_StateChanged(object sender, BluetoothStateChangedArgs e)
        {
            // Turns the new adapter state into the status text the page shows.
            BluetoothLeState = GetStateText(e.NewState);
        }

        /// <summary>
        /// Maps each BluetoothState value to a fixed message. Any value not listed falls to the
        /// default branch and gets the same text as Unknown.
        /// </summary>
        string GetStateText(BluetoothState state)
        {
            switch (state)
            {
                case BluetoothState.Unknown: return "Unknown BLE state.";
                case BluetoothState.Unavailable: return "BLE is not available on this device.";
                case BluetoothState.Unauthorized: return "You are not allowed to use BLE.";
                case BluetoothState.TurningOn: return "BLE is warming up, please wait.";
                case BluetoothState.On: return "BLE is on.";
                case BluetoothState.TurningOff: return "BLE is turning off. That's sad!";
                case BluetoothState.Off: return "BLE is off. Turn it on!";
                default:
                    return "Unknown BLE state.";
            }
        }
        /// <summary>
        /// Opens the scanner search popup, seeded with a device when one is available. It passes
        /// the current _device if there is one, otherwise the device the system already knows under
        /// the saved Guid. The popup's view model calls ConnectEvent and DisConnectEvent back, so
        /// connections made in the popup end up in this view model's fields.
        /// </summary>
        private async Task BluetothScannerSearch()
        {
            this.IsControlEnable = false;

            (BluetothScannerSearchCommand as Command).ChangeCanExecute();

            // Stays null when there is no current device, no usable saved Guid, or the lookup
            // fails. The popup then opens without a preselected scanner.
            IDevice _scannerDevice = null;

            if (_device == null)
            {
                // Uses the same condition as BleAutoConnect: a saved Guid that is not empty and
                // not Guid.Empty's string, plus a non-empty saved name.
                if (!string.IsNullOrEmpty(Settings.BleLastGuid) && Settings.BleLastGuid != Guid.Empty.ToString() && !string.IsNullOrEmpty(Settings.BleLastName))
                {
                    Guid[] guids = { Guid.Parse(Settings.BleLastGuid) };
                    try
                    {
                        // Asks the adapter for devices the system already knows under that Guid,
                        // without scanning. Only the first match is used. A failed lookup is
                        // logged and the popup still opens.
                        IReadOnlyList<IDevice> _deviceList = _adapter.GetKnownDevicesByIds(guids);
                        if (_deviceList != null && _deviceList.Count > 0)
                        {
                            _scannerDevice = _deviceList[0];
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }
            else 
            {
                _scannerDevice = _device;
            }

            // The popup gets the same _bluetoothLe and _adapter instances, so the adapter events
            // subscribed in the constructor also fire for connections made in the popup.
            var _viewModel = new BluetoothScannerViewModel(_bluetoothLe, _adapter, _scannerDevice);
            _viewModel.ConnectEvent += ConnectEvent;
            _viewModel.DisConnectEvent += DisConnectEvent;
           

            var bluetoothScannerSearchPage = new Views.BluetoothScannerSearchPage
            {
                BindingContext = _viewModel
            };

            // Awaits until the popup closes. IsControlEnable stays false meanwhile, so the other
            // commands that use the predicate stay disabled while the user is choosing a scanner.
            await Application.Current.MainPage.Navigation.ShowPopupAsync(bluetoothScannerSearchPage);

            this.IsControlEnable = true;

            (BluetothScannerSearchCommand as Command).ChangeCanExecute();
        }
        /// <summary>
        /// 블루투스 스캐너 연결 시도
        /// </summary>
        public async Task BleAutoConnect()
        {

            // Reconnects to the scanner whose Guid and name Settings hold, showing a cancellable
            // progress dialog. If the connect call returns a connected device, it rediscovers the
            // write and notify characteristics here and sends the command writes. Otherwise it
            // hands the device to ConnectEvent. Without a saved Guid and name the method does
            // nothing.
            if (!string.IsNullOrEmpty(Settings.BleLastGuid) && Settings.BleLastGuid != Guid.Empty.ToString() && !string.IsNullOrEmpty(Settings.BleLastName))
            {
                // A new source for this attempt. The dialog's Cancel button and the adapter's
                // scan-timeout handler both cancel it.
                _tokenSource = new CancellationTokenSource();
                try
                {
                    Acr.UserDialogs.ProgressDialogConfig progressDialogConfig = new Acr.UserDialogs.ProgressDialogConfig
                    {
                        Title = $"Searching for '{Settings.BleLastName}'",
                        CancelText = $"[{new TranslateExtension { Text = AppResources.Cancel }.Text}]",
                        IsDeterministic = false,
                        OnCancel = _tokenSource.Cancel
                    };
                    // Disposing the progress handle closes the dialog, whether the connect call
                    // returns or throws.
                    using (var progress = _userDialogs.Progress(progressDialogConfig))
                    {
                        progress.Show();

                        // Connects by Guid with autoConnect off and the BLE transport forced. The
                        // device returned replaces _device. If the call throws, _device keeps its
                        // previous value and the check below works on that value.
                        _device = await _adapter.ConnectToKnownDeviceAsync(Guid.Parse(Settings.BleLastGuid),new ConnectParameters(autoConnect: false, forceBleTransport: true), _tokenSource.Token);

                    }

                }
                catch (DeviceConnectionException ex)
                {
                    // Connection errors and any other exception are both shown as a red toast for
                    // three seconds. Control then continues to the checks below.
                    _userDialogs.Toast(new ToastConfig(ex.Message)
                    {
                        BackgroundColor = Color.Red,
                        Duration = TimeSpan.FromSeconds(3)
                    });
                }
                catch (Exception ex)
                {
                    _userDialogs.Toast(new ToastConfig(ex.Message)
                    {
                        BackgroundColor = Color.Red,
                        Duration = TimeSpan.FromSeconds(3)
                    });
                }
                finally
                {
                    // The source is disposed and the field set to null, so a later scan timeout
                    // does not cancel anything and ConnectEvent can create its own source.
                    _tokenSource.Dispose();
                    _tokenSource = null;
                }

                // _device can still hold an older device here if the connect call failed. The
                // state check below decides which path it takes.
                if (_device != null)
                {
                    // A connected device only needs its characteristics refreshed. The else branch
                    // gives a device that is not connected to ConnectEvent, which connects it
                    // first.
                    if (_device.State == DeviceState.Connected)
                    {
                        //이미 연결되어 있는 사이트가 잇으면 Characteristic 만 갱신해주면됨
                        IReadOnlyList<IService> _services = await _device.GetServicesAsync();

                        // Walks every service and characteristic. When more than one
                        // characteristic matches, the last one found is kept.
                        foreach (var service in _services)
                        {
                            IReadOnlyList<ICharacteristic> characteristics = await service.GetCharacteristicsAsync();
                            foreach (var characteristic in characteristics)
                            {
                                //쓰기 특성
                                if (characteristic.CanWrite && characteristic.Properties == CharacteristicPropertyType.Write)
                                {
                                    // Properties must equal Write exactly, so a characteristic
                                    // flagged Write together with another flag, such as
                                    // WriteWithoutResponse, is not chosen. The previous write
                                    // characteristic's service is disposed before it is replaced.
                                    if (CharacteristicWrite != null)
                                    {
                                        CharacteristicWrite.Service.Dispose();
                                        CharacteristicWrite = null;
                                    }

                                    CharacteristicWrite = characteristic;

                                }

                                //수신특성
                                if (characteristic.CanUpdate && characteristic.Properties == (CharacteristicPropertyType.Notify))
                                {
                                    // Unsubscribes the previous notify characteristic before
                                    // replacing it, so Characteristic_ValueUpdated is attached
                                    // only once and does not keep firing for an old
                                    // characteristic.
                                    if (Characteristic != null)
                                    {
                                        Characteristic.ValueUpdated -= Characteristic_ValueUpdated;
                                        Characteristic.Service.Dispose();
                                        Characteristic = null;
                                    }

                                    Characteristic = characteristic;

                                    // The subscription is added before notifications are started,
                                    // so the first value the scanner sends is not missed.
                                    Characteristic.ValueUpdated += Characteristic_ValueUpdated;

                                    // StartUpdatesAsync turns notifications on. Without it
                                    // ValueUpdated never fires and no scans arrive.
                                    if (Characteristic != null)
                                        await Characteristic.StartUpdatesAsync();

                                }
                            }
                        }

                        try
                        {
                            // IsBusy shows the busy indicator during the roughly one-second write
                            // sequence. The catch clears it as well, so a failed write does not
                            // leave the page looking busy.
                            IsBusy = true;
                            if (CharacteristicWrite != null)
                            {
                                System.Console.WriteLine("명령 보내기");
                                await Task.Delay(500);
                                await CharacteristicWrite.WriteAsync(Encoding.Default.GetBytes("W"));

                                await Task.Delay(500);
                                await CharacteristicWrite.WriteAsync(Encoding.Default.GetBytes("M"));
                            }

                            IsBusy = false;
                        }
                        catch (Exception ex)
                        {
                            IsBusy = false;
                            Console.WriteLine(ex.Message);
                        }
                    }
                    else
                    {
                        //이미 연결은 되어 잇는데, 다시 명령을 보내는 경우 연결이 튕기게 됨, 그러므로 체크 후 명렁을 보낸다
                        ConnectEvent(_device);
                    }


                }

            }
        }

        /// <summary>
        /// Called by the popup's view model on disconnect. It unsubscribes the scan handler, drops
        /// both characteristic references and disconnects a connected device, but it keeps _device.
        /// That way the next BluetothScannerSearch offers the same scanner, which BleDisconnect
        /// does not do.
        /// </summary>
        private async void DisConnectEvent()
        {
            try
            {
                if (_device != null)
                {
                    // Unsubscribing first means no scan can reach ScannerResultReceived while the
                    // disconnect is still running.
                    if (Characteristic != null)
                        Characteristic.ValueUpdated -= Characteristic_ValueUpdated;

                    Characteristic = null;

                    if (CharacteristicWrite != null)
                        CharacteristicWrite = null;

                    // Only a device in the Connected state is disconnected. A device in any other
                    // state is left as it is.
                    if (_device.State == DeviceState.Connected)
                        await _adapter.DisconnectDeviceAsync(_device);

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }
        /// <summary>
        /// Connects the device chosen in the popup or passed by BleAutoConnect, saves it as the
        /// last scanner, discovers its characteristics the same way BleAutoConnect does, and sends
        /// the two command writes. The method is async void, so callers cannot await it or see its
        /// exceptions. Every failure is logged to the console.
        /// </summary>
        public async void ConnectEvent(IDevice device)
        {
            // Each call creates a new source and assigns it to the shared field. That source feeds
            // this attempt's dialog Cancel button and the connect call.
            _tokenSource = new CancellationTokenSource();

            try
            {
                if (device != null)
                {
                    // _device is set before the connect call. The disconnect handlers and
                    // BleDisconnect therefore refer to this device even if the connection fails.
                    _device = device;

                    try
                    {
                        Acr.UserDialogs.ProgressDialogConfig progressDialogConfig = new Acr.UserDialogs.ProgressDialogConfig
                        {
                            Title = $"Connecting to '{device.Id}'",
                            CancelText = $"[{new TranslateExtension { Text = AppResources.Cancel }.Text}]",
                            IsDeterministic = false,
                            OnCancel = _tokenSource.Cancel
                        };
                        using (var progress = _userDialogs.Progress(progressDialogConfig))
                        {
                            progress.Show();

                            // Connects with autoConnect off and the BLE transport forced. A
                            // failure or cancellation is logged by the catch below, and the method
                            // then goes on to save the settings and run discovery.
                            await _adapter.ConnectToDeviceAsync(device, new ConnectParameters(autoConnect: false, forceBleTransport: true), cancellationToken: _tokenSource.Token);

                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);

                    }
                    finally
                    {
                        // The token is disposed and the field set to null right after the attempt,
                        // so a scan timeout that fires later does nothing.
                        _tokenSource.Dispose();
                        _tokenSource = null;
                    }

                    // Saves the device Id and name after the attempt, whatever its outcome.
                    // BleAutoConnect and BluetothScannerSearch read these settings on later runs,
                    // and BleLastName is updated so the page shows the new name.
                    Settings.BleLastGuid = device.Id.ToString();
                    Settings.BleLastName = device.Name;
                    BleLastName = device.Name;

                    if (_device !=null)
                    {
                        // Any exception from service discovery, characteristic discovery or the
                        // writes is caught by the outer catches and only logged.
                        IReadOnlyList<IService> Services = await _device.GetServicesAsync();

                        // Keeps the discovered services in the Services field. Discovery below
                        // iterates the local list.
                        this.Services = (IList<IService>)Services;

                        foreach (var service in Services)
                        {
                            IReadOnlyList<ICharacteristic> characteristics  = await service.GetCharacteristicsAsync();
                            foreach(var characteristic in characteristics)
                            {
                                //쓰기 특성
                                if (characteristic.CanWrite && characteristic.Properties == CharacteristicPropertyType.Write)
                                {
                                    // Properties must equal Write exactly, and the last matching
                                    // characteristic wins. The old write characteristic's service
                                    // is disposed before replacement.
                                    if (CharacteristicWrite != null)
                                    {
                                        CharacteristicWrite.Service.Dispose();
                                        CharacteristicWrite = null;
                                    }

                                    CharacteristicWrite = characteristic;

                                }

                                //수신특성
                                if (characteristic.CanUpdate && characteristic.Properties == (CharacteristicPropertyType.Notify))
                                {
                                    // The old notify characteristic is unsubscribed and its
                                    // service disposed first. Reconnecting therefore never leaves
                                    // two ValueUpdated handlers delivering the same scan.
                                    if (Characteristic != null)
                                    {
                                        Characteristic.ValueUpdated -= Characteristic_ValueUpdated;
                                        Characteristic.Service.Dispose();
                                        Characteristic = null;
                                    }

                                    Characteristic = characteristic;

                                    Characteristic.ValueUpdated += Characteristic_ValueUpdated;

                                    // Notifications start only after the handler is attached, as
                                    // in BleAutoConnect.
                                    if (Characteristic != null)
                                        await Characteristic.StartUpdatesAsync();

                                }
                                
                            }
                        }

                        try
                        {
                            // IsBusy covers the two writes, each preceded by a 500 ms pause. A
                            // failed write is logged and IsBusy is cleared in the catch.
                            IsBusy = true;
                            if (CharacteristicWrite != null)
                            {
                                System.Console.WriteLine("명령어 보내기");
                                await Task.Delay(500);
                                await CharacteristicWrite.WriteAsync(Encoding.Default.GetBytes("W"));

                                await Task.Delay(500);
                                await CharacteristicWrite.WriteAsync(Encoding.Default.GetBytes("M"));
                            }

                            IsBusy = false;
                        }
                        catch (Exception ex)
                        {
                            IsBusy = false;
                            Console.WriteLine(ex.Message);
                        }

                    }

                }
            }
            catch (DeviceConnectionException ex)
            {
                Console.WriteLine(ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// Runs on the BLE notification callback, not the UI thread. The payload is turned into
        /// dash-separated hex and sorted by its leading bytes. Some payloads are ignored. Some only
        /// record the scanner type in Settings.BleScannerType. Framed payloads have a fixed header
        /// and trailer stripped. Anything else is read as plain text. Only the last two kinds
        /// produce a scan, which is sent to ScannerResultReceived on the main thread.
        /// </summary>
        private void Characteristic_ValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            try
            {
                // The value held by the characteristic when the event fires, that is, the payload
                // of this notification.
                byte[] data = e.Characteristic.Value;

                // Hex pairs joined by dashes, one pair per byte. Every check below compares
                // prefixes of this string, and the framed branch splits it on '-'.
                var hext = data.ToHexString();


                // A payload that is exactly this single byte produces no scan, no beep and no
                // vibration.
                if (hext == "40")
                {
                    return;
                }

                // Payloads starting with either of these two byte pairs only set the scanner type.
                // The third byte becomes a one-character string: a third item of "41" gives
                // Convert.ToInt32 65 and ConvertFromUtf32 the character for code point 65. The
                // framed branch below reads that type. No scan is produced.
                if (hext.StartsWith("32-31") || hext.StartsWith("32-32"))
                {

                    Settings.BleScannerType = Char.ConvertFromUtf32(Convert.ToInt32(hext.Split('-')[2], 16));

                    return;
                }

                // Framed packets: leading header bytes and the final six bytes are dropped, and
                // each remaining byte becomes one character. For a 20-byte packet with type "k",
                // indices 7 to 13 are kept, giving 7 characters; for any other type, indices 6 to
                // 13, giving 8. If a packet is too short to keep any bytes, the result is an empty
                // string, which ScannerResultReceived ignores.
                if (hext.StartsWith("03-00-00"))
                {

                    StringBuilder stringBuilder = new StringBuilder();

                    string[] items = hext.Split('-');

                    // The header is one byte longer when the stored type is "k". The type comes
                    // from a previous type payload, or from whatever Settings already held.
                    if (Settings.BleScannerType == "k")
                    {
                        for (int i = 0; i < items.Length; i++)
                        {
                            if (i >= 7 && i < items.Length - 6)
                            {
                                string item = Char.ConvertFromUtf32(Convert.ToInt32(items[i], 16));
                                stringBuilder.Append(item);
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < items.Length; i++)
                        {
                            if (i >= 6 && i < items.Length - 6)
                            {
                                string item = Char.ConvertFromUtf32(Convert.ToInt32(items[i], 16));
                                stringBuilder.Append(item);
                            }
                        }

                    }

                    // If the beep is still playing, it is stopped and restarted, so scans in quick
                    // succession each produce a sound rather than being swallowed by the one
                    // already playing.
                    if (Settings.IsScanBeep)
                    {
                        if (_playerBeep.IsPlaying)
                        {
                            _playerBeep.Stop();
                            _playerBeep.Play();
                        }
                        else { _playerBeep.Play(); }
                    }

                    if (Settings.IsScanVibrate)
                    {
                        Vibration.Vibrate();
                    }

                    // ScannerResultReceived updates bound properties, scrolls the collection view
                    // and can open popups, so it is queued on the main thread. The decoded text is
                    // captured by the lambda.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await this.ScannerResultReceived(stringBuilder.ToString());
                    });
                }
                else
                {
                    // Non-framed payloads are taken whole as text with every CR and LF removed. A
                    // scanner that sends a code followed by CR LF therefore yields just the code.
                    string decodeString = Encoding.Default.GetString(data).Replace("\r", "").Replace("\n", "");

                    if (Settings.IsScanBeep)
                    {
                        if (_playerBeep.IsPlaying)
                        {
                            _playerBeep.Stop();
                            _playerBeep.Play();
                        }
                        else { _playerBeep.Play(); }
                    }

                    if (Settings.IsScanVibrate)
                    {
                        Vibration.Vibrate();
                    }

                    // Queued on the main thread for the same reasons as the framed branch. The
                    // beep and vibration have already run on the callback thread.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await this.ScannerResultReceived(decodeString);
                    });
                }
            }
            catch (Exception ex)
            {
                // A malformed payload, for example a hex item Convert.ToInt32 cannot parse, is
                // logged and dropped. The connection and subscription stay in place.
                Console.WriteLine(ex.Message);
            }
        }
        private string BytesToStringConversion(byte[] bytes)
        {
            using (Stream stream = new MemoryStream(bytes))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Full teardown, for use by the page. It unsubscribes, drops both characteristics,
        /// disconnects a connected device, then disposes _device and sets it to null. After this,
        /// BluetothScannerSearch falls back to the saved Guid, and BleAutoConnect connects afresh.
        /// </summary>
        public async Task BleDisconnect()
        {
            try
            {
                if (_device != null)
                {
                    if (Characteristic != null)
                        Characteristic.ValueUpdated -= Characteristic_ValueUpdated;

                    Characteristic = null;

                    if (CharacteristicWrite != null)
                        CharacteristicWrite = null;


                    if (_device.State == DeviceState.Connected)
                        await _adapter.DisconnectDeviceAsync(_device);

                    // Runs whether or not the device was connected, so a device in any state is
                    // released.
                    _device.Dispose();
                    _device = null;

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }
        /// <summary>
        /// Opens the sort popup with the current choice through the Navigation field. The popup
        /// reports the chosen type through ClosedEvent, and ScanListSortClosedEvent applies it.
        /// </summary>
        private async Task ScanListSort()
        {
            IsControlEnable = false;
            (ScanListSortCommand as Command).ChangeCanExecute();


            BarcodeLineItemSortPage sortPage = new BarcodeLineItemSortPage(_sortingType);
            sortPage.ClosedEvent += ScanListSortClosedEvent;

            await Navigation.ShowPopupAsync(sortPage);

            IsControlEnable = true;
            (ScanListSortCommand as Command).ChangeCanExecute();

        }
        /// <summary>
        /// Sorts a snapshot of the rows by the chosen key and replaces the list in one Reset. For
        /// example, OrderQtyDesc on quantities 2, 5 and 3 rebuilds the list as 5, 3, 2. Any type
        /// not listed leaves the order unchanged.
        /// </summary>
        public void ScanListSortClosedEvent(SortingType sortingType)
        {
            // Selection is cleared because the Reset rebuilds the rows, and the old selected row
            // may end up anywhere.
            SelectedItem = null;

            // The snapshot is needed because OrderBy is lazy. Enumerated straight from
            // _searchResult after Clear, it would yield nothing, and AddRange would empty the
            // list.
            List<ProductListItem> copy = _searchResult.ToList();
            IEnumerable<ProductListItem> sortCopy = new List<ProductListItem>(); ;
            // Stored before any rebuild, so the next popup opens on this choice even when it is
            // None.
            _sortingType = sortingType;

            // None keeps the current order. It is remembered, but the list is not rebuilt.
            if (sortingType == SortingType.None)
            {
                sortCopy = copy;
            }
            else if (sortingType == SortingType.BarcodeAsc) sortCopy = copy.OrderBy(t => t.Barcode);
            else if (sortingType == SortingType.BarcodeDesc) sortCopy = copy.OrderByDescending(t => t.Barcode);
            else if (sortingType == SortingType.BarcodeNameAsc) sortCopy = copy.OrderBy(t => t.BarcodeName);
            else if (sortingType == SortingType.BarcodeNameDesc) sortCopy = copy.OrderByDescending(t => t.BarcodeName);
            else if (sortingType == SortingType.LocationAsc) sortCopy = copy.OrderBy(t => t.Location);
            else if (sortingType == SortingType.LocationDesc) sortCopy = copy.OrderByDescending(t => t.Location);
            else if (sortingType == SortingType.ExpiryDateAsc) sortCopy = copy.OrderBy(t => t.ExpiryDate);
            else if (sortingType == SortingType.ExpiryDateDesc) sortCopy = copy.OrderByDescending(t => t.ExpiryDate);
            else if (sortingType == SortingType.OrderQtyAsc) sortCopy = copy.OrderBy(t => t.OrderQty);
            else if (sortingType == SortingType.OrderQtyDesc) sortCopy = copy.OrderByDescending(t => t.OrderQty);
            else if (sortingType == SortingType.InstructQtyAsc) sortCopy = copy.OrderBy(t => t.InstructQty);
            else if (sortingType == SortingType.InstructQtyDesc) sortCopy = copy.OrderByDescending(t => t.InstructQty);
            else if (sortingType == SortingType.ScannedAsc) sortCopy = copy.OrderBy(t => t.ScanDate);
            else if (sortingType == SortingType.ScannedDesc) sortCopy = copy.OrderByDescending(t => t.ScanDate);
            else if (sortingType == SortingType.DiffQtyAsc) sortCopy = copy.OrderBy(t => t.DiffQty);
            else if (sortingType == SortingType.DiffQtyDesc) sortCopy = copy.OrderByDescending(t => t.DiffQty);
            else sortCopy = copy;

            // Only real sorts replace the rows. Strings use the default comparer, so yyyy-MM-dd
            // style ExpiryDate and ScanDate values sort by date, and empty values come first in
            // ascending order.
            if (sortingType != SortingType.None)
            {
                _searchResult.Clear();
                _searchResult.AddRange(sortCopy, NotifyCollectionChangedAction.Reset);
            }
        }

        /// <summary>
        /// Called by Xamarin.Forms whenever it needs to access the collection. It runs the supplied
        /// access delegate under a lock on the collection instance, so that access cannot overlap
        /// with another access made through this callback.
        /// </summary>
        private void ObservableCollectionCallback(IEnumerable collection, object context, Action accessMethod,
        bool writeAccess)
        {
            // `lock` ensures that only one thread access the collection at a time
            lock (collection)
            {
                if (accessMethod != null)
                {
                    accessMethod();
                }
            }
        }

        /// <summary>
        /// Checks the subscription and then uploads every line of the current header to the team
        /// server. Nothing local is merged and the list is not rebuilt; only failures are reported,
        /// as an alert. A failed subscription check, and a free user with more than 50 scans, end
        /// the method silently or after an alert.
        /// </summary>
        public async Task TeamDataSync()
        {
            // Taken from BarcodeDatabase.Instance rather than _database, so the method works even
            // before the constructor's callback has run.
            var database = await BarcodeDatabase.Instance;
            // Exactly one branch runs, in this order: IsSubValid, IsSubValidTeam, IsPayTeam,
            // otherwise the free tier. In the two validation branches "00", any code not listed, a
            // null result and an exception all let the method continue. Only the listed codes show
            // an alert and stop.
            if (Settings.IsSubValid)
            {
                try
                {
                    HttpResult validResult = await UserValidateService.Run();
                    if (validResult != null)
                    {
                        if (validResult.Code == "00") { }
                        else if (validResult.Code == "10")
                        {
                            // Code "10" appends the server's WaitTime to the translated warning,
                            // separated by a blank line.
                            string msg = new TranslateExtension() { Text = AppResources.ValidateWarning }.Text + "\n\nWait Time : " + validResult.WaitTime.ToString();

                            await DisplayAlert("No Valid", msg);
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex);
                }
            }
            else if (Settings.IsSubValidTeam)
            {
                try
                {
                    HttpResult validResult = await UserValidateServiceTeam.Run();
                    if (validResult != null)
                    {
                        if (validResult.Code == "00") { }
                        else if (validResult.Code == "10")
                        {
                            string msg = new TranslateExtension() { Text = AppResources.ValidateWarning }.Text + "\n\nWait Time : " + validResult.WaitTime.ToString();

                            await DisplayAlert("No Valid", msg);
                            return;

                        }
                        else if (validResult.Code == "29")
                        {
                            var warningMessage = new TranslateExtension { Text = AppResources.PayTeamWarning29 };
                            await DisplayAlert("No Valid", warningMessage.Text);
                            return;
                        }
                        else if (validResult.Code == "30")
                        {
                            var warningMessage = new TranslateExtension { Text = AppResources.PayTeamWarning30 };
                            await DisplayAlert("No Valid", warningMessage.Text);
                            return;
                        }
                        else if (validResult.Code == "34")
                        {
                            var warningMessage = new TranslateExtension { Text = AppResources.PayTeamWarning34 };
                            await DisplayAlert("No Valid", warningMessage.Text);
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex);
                }
            }
            else if (Settings.IsPayTeam)
            {
                // Started without awaiting. The team status refresh runs in the background while
                // this method goes straight on to the upload.
                Task.Run(async () =>
                {
                    try
                    {
                        var SyncSub = SyncSubsStatusService.GetInstance();
                        await SyncSub.CheckTeam();
                        await SyncSub.CheckPayTeamInfo();
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex);
                    }
                });
            }
            else
            {
                // Free tier: more than 50 stored scans ends the method without uploading or
                // showing a message. With 50 the method continues; with 51 it returns.
                int cnt = await database.GetBarcodeScanCountAsync();
                if (cnt > 50)
                {
                    return;
                }
            }

            // The upload happens only when team mode, team membership and data sharing are all on.
            // Otherwise the method ends after the subscription check.
            if (Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamDataShare)
            {
                // Sends all lines of the header, identified to the server by ServerHeaderID. The
                // server's reply is not merged back here, unlike in SendToPC.
                IList<BarcodeItemsModel> allItems = await database.GetAllDataLineItemAsync<BarcodeItemsModel>(SelectedHeader.ID);

                BarcodeItemsSetReq req = new BarcodeItemsSetReq()
                {
                    ServerHeaderID = SelectedHeader.ServerHeaderID,
                    BarcodeItems = allItems.ToList()
                };
                var result = await AzureFunctionService.Instance.SetBarcodeItems(req, _source.Token);

                // Failure means no result, no item list, or a code other than "00". With no
                // result, result?.Code is null, so the message starts with just a comma followed
                // by the warning text.
                if (result == null || result.BarcodeItems == null || result.Code != "00")
                {

                    string msg = string.Empty;

                    if (result?.Code == "21")
                    {
                        var msg21 = new TranslateExtension { Text = AppResources.TeamMsg21 };
                        msg = $"{result?.Code},{msg21.Text}";
                    }
                    else if (result?.Code == "26")
                    {
                        var msg26 = new TranslateExtension { Text = AppResources.TeamMsg26 };
                        msg = $"{result?.Code},{msg26.Text}";
                    }
                    else
                    {
                        var warningMessage = new TranslateExtension { Text = AppResources.TeamWarning };
                        msg = $"{result?.Code},{warningMessage.Text}";
                    }

                    await Application.Current.MainPage.DisplayAlert("Warning", msg, "OK");
                }
            }
        }

        //전송 버튼 눌렀을 때 이벤트
        private async Task SendToPC()
        {

            // Runs the send sequence in order: internet check, app update check, subscription
            // check, team upload with local merge, then a push to the PC server if one is
            // configured. Each failed gate shows its message where there is one, restores the four
            // commands' state and returns. A failed team upload only shows a warning, and the PC
            // push still runs.
            IsControlEnable = false;
            IsBusy = true;
            (ImportToExcelCommand as Command).ChangeCanExecute();
            (ExportToExcelCommand as Command).ChangeCanExecute();
            (SendToPCCommand as Command).ChangeCanExecute();
            (LineItemDeleteCommand as Command).ChangeCanExecute();

            //인터넷 연결 확인
            BarcodeDatabase database = await BarcodeDatabase.Instance;
            // Without internet access nothing is sent. The alert uses the translated InternetCheck
            // text.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                TranslateExtension network = new TranslateExtension();
                network.Text = AppResources.InternetCheck;
                await DisplayAlert("No internet", network.Text);
                IsControlEnable = true;
                IsBusy = false;
                (ImportToExcelCommand as Command).ChangeCanExecute();
                (ExportToExcelCommand as Command).ChangeCanExecute();
                (SendToPCCommand as Command).ChangeCanExecute();
                (LineItemDeleteCommand as Command).ChangeCanExecute();

                return;
            }

            //VersionUp 되었는지 확인
            if (!await AppUpdate.Run())
            {
                // AppUpdate.Run returning false stops the send. Any prompt for that is left to
                // AppUpdate itself.
                IsControlEnable = true;
                IsBusy = false;
                (ImportToExcelCommand as Command).ChangeCanExecute();
                (ExportToExcelCommand as Command).ChangeCanExecute();
                (SendToPCCommand as Command).ChangeCanExecute();
                (LineItemDeleteCommand as Command).ChangeCanExecute();
                return;
            }

            //구독기능 확인
            if (Settings.IsSubValid)
            {
                // Same validation rules as TeamDataSync. Code "10" shows WaitTime and stops; "00",
                // unlisted codes, a null result or an exception let the send continue.
                try
                {
                    HttpResult validResult = await UserValidateService.Run();
                    if (validResult != null)
                    {
                        if (validResult.Code == "00") { }
                        else if (validResult.Code == "10")
                        {
                            string msg = new TranslateExtension() { Text = AppResources.ValidateWarning }.Text + "\n\nWait Time : " + validResult.WaitTime.ToString();

                            await DisplayAlert("No Valid", msg);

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
                catch (Exception ex)
                {
                    Debug.WriteLine(ex);
                }
            }
            else if (Settings.IsSubValidTeam)
            {
                try
                {
                    // Team subscribers get three more stopping codes, each with its own translated
                    // warning, on top of the WaitTime case.
                    HttpResult validResult = await UserValidateServiceTeam.Run();
                    if (validResult != null)
                    {
                        if (validResult.Code == "00") { }
                        else if (validResult.Code == "10")
                        {
                            string msg = new TranslateExtension() { Text = AppResources.ValidateWarning }.Text + "\n\nWait Time : " + validResult.WaitTime.ToString();

                            await DisplayAlert("No Valid", msg);

                            IsControlEnable = true;
                            IsBusy = false;
                            (ImportToExcelCommand as Command).ChangeCanExecute();
                            (ExportToExcelCommand as Command).ChangeCanExecute();
                            (SendToPCCommand as Command).ChangeCanExecute();
                            (LineItemDeleteCommand as Command).ChangeCanExecute();
                            return;

                        }
                        else if (validResult.Code == "29")
                        {
                            var warningMessage = new TranslateExtension { Text = AppResources.PayTeamWarning29 };
                            await DisplayAlert("No Valid", warningMessage.Text);

                            IsControlEnable = true;
                            IsBusy = false;
                            (ImportToExcelCommand as Command).ChangeCanExecute();
                            (ExportToExcelCommand as Command).ChangeCanExecute();
                            (SendToPCCommand as Command).ChangeCanExecute();
                            (LineItemDeleteCommand as Command).ChangeCanExecute();
                            return;
                        }
                        else if (validResult.Code == "30")
                        {
                            var warningMessage = new TranslateExtension { Text = AppResources.PayTeamWarning30 };
                            await DisplayAlert("No Valid", warningMessage.Text);

                            IsControlEnable = true;
                            IsBusy = false;
                            (ImportToExcelCommand as Command).ChangeCanExecute();
                            (ExportToExcelCommand as Command).ChangeCanExecute();
                            (SendToPCCommand as Command).ChangeCanExecute();
                            (LineItemDeleteCommand as Command).ChangeCanExecute();
                            return;
                        }
                        else if (validResult.Code == "34")
                        {
                            var warningMessage = new TranslateExtension { Text = AppResources.PayTeamWarning34 };
                            await DisplayAlert("No Valid", warningMessage.Text);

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
                catch (Exception ex)
                {
                    Debug.WriteLine(ex);
                }
            }
            else if (Settings.IsPayTeam)
            {
                // Not awaited: the team status refresh runs in the background and the send goes on
                // immediately.
                Task.Run(async () =>
                {
                    try
                    {
                        var SyncSub = SyncSubsStatusService.GetInstance();
                        await SyncSub.CheckTeam();
                        await SyncSub.CheckPayTeamInfo();
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex);
                    }
                });
            }
            else
            {
                // Free tier with more than 50 stored scans stops the send without showing an
                // alert. ExportToExcel shows a count in the same case.
                int cnt = await database.GetBarcodeScanCountAsync();
                if (cnt > 50)
                {
                    TranslateExtension validMsg = new TranslateExtension { Text = AppResources.FreeWarning };

                    IsControlEnable = true;
                    IsBusy = false;
                    (ImportToExcelCommand as Command).ChangeCanExecute();
                    (ExportToExcelCommand as Command).ChangeCanExecute();
                    (SendToPCCommand as Command).ChangeCanExecute();
                    (LineItemDeleteCommand as Command).ChangeCanExecute();
                    return;

                }
            }

            // The team upload needs all three team flags. It uses the same request shape as
            // TeamDataSync, but on success the server's reply is merged into the local database.
            if (Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamDataShare)
            {
                IList<BarcodeItemsModel> allItems = await database.GetAllDataLineItemAsync<BarcodeItemsModel>(SelectedHeader.ID);

                BarcodeItemsSetReq req = new BarcodeItemsSetReq()
                {
                    ServerHeaderID = SelectedHeader.ServerHeaderID,
                    BarcodeItems = allItems.ToList()
                };
                var result = await AzureFunctionService.Instance.SetBarcodeItems(req, _source.Token);

                if (result != null && result.BarcodeItems != null && result.Code == "00")
                {
                    // Lines the server marks IsUse "N" are deleted locally for this header before
                    // the kept lines are matched.
                    var delItems = result.BarcodeItems.Where(i => i.IsUse == "N").ToList();
                    database.DelTeamLineItemAsync(delItems, SelectedHeader.ID);

                    var _saveItems = result.BarcodeItems.Where(i => i.IsUse == "Y").ToList();

                    var allLocalItems = await database.GetDataLineItemAsync<BarcodeItemsModel>(SelectedHeader.ID);

                    foreach (var item in _saveItems)
                    {

                        // A server line matches a local row when Team, ServerHeaderID and Guid are
                        // all equal. For example, the server returns lines with guids g1 and g2,
                        // and only g1 exists locally, at ID 7. The g1 line gets ID 7 and is
                        // updated; the g2 line gets -1 and is inserted. Both get this header's ID.
                        var findItem = allLocalItems.Where(i => i.Team == item.Team && i.ServerHeaderID == item.ServerHeaderID && i.Guid == item.Guid).FirstOrDefault();
                        if (findItem == null)
                        {
                            item.ID = -1;
                            item.HeaderID = SelectedHeader.ID;

                        }
                        else
                        {
                            item.ID = findItem.ID;
                            item.HeaderID = SelectedHeader.ID;
                        }

                    }
                    // The ID sign set above decides the operation: positive IDs are updates of
                    // existing rows, and zero or negative IDs are inserts.
                    var updateItems = _saveItems.Where(i => i.ID > 0).ToList();
                    await database.UpdateAllAsync<BarcodeItemsModel>(updateItems);

                    var insertItems = _saveItems.Where(i => i.ID <= 0).ToList();
                    await database.InsertAllAsync<BarcodeItemsModel>(insertItems);


                    // Reloaded from the database after the merge, so the list shows exactly what
                    // is stored, including rows changed by the server.
                    var updAllItems = await database.GetDataLineItemAsync<BarcodeItemsModel>(SelectedHeader.ID);

                    SelectedHeader.ItemCount = updAllItems.Count;
                    PageTitle = SelectedHeader.DisplayName;

                    // Cleared before the rebuild. The single AddRange below then raises one Reset
                    // instead of a notification per row.
                    _searchResult.Clear();

                    List<ProductListItem> allLocalProductItems = new List<ProductListItem>();
                    string scanShort = string.Empty;

                    foreach (var item in updAllItems)
                    {
                        // Only a ScanDate in exactly yyyy-MM-dd HH:mm:ss form gets a short
                        // HH:mm:ss display. Any other form, including one with milliseconds, shows
                        // an empty short time.
                        if (DateTime.TryParseExact(item.ScanDate, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out DateTime dateTime))
                        {
                            scanShort = dateTime.ToString("HH:mm:ss");
                        }
                        else { scanShort = string.Empty; }


                        // Empty AddInfo becomes "" and empty IsUse becomes "Y", so bindings and
                        // later saves never see those fields empty.
                        allLocalProductItems.Add(new ProductListItem()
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
                            ScanDateShort = scanShort,
                            ModifyDate = item.ModifyDate,
                            AddInfo = string.IsNullOrEmpty(item.AddInfo) ? "" : item.AddInfo,
                            Team = item.Team,
                            ServerHeaderID = item.ServerHeaderID,
                            ServerLineID = item.ServerLineID,
                            Guid = item.Guid,
                            IsUse = string.IsNullOrEmpty(item.IsUse) ? "Y" : item.IsUse,

                        });
                    }

                    _searchResult.AddRange(allLocalProductItems, NotifyCollectionChangedAction.Reset);

                    // Inspection headers show how many rows have a ScanDate set. For example, 10
                    // items with 4 scanned give "Scan (4)" on the button and "(10/4) Title" as the
                    // page title.
                    if (SelectedHeader.IsInspection == "Y")
                    {
                        ScanButtonName = $"{"Scan"} ({_searchResult.Where(i => i.ScanDate != "").Count()})";
                        PageTitle = $"({SelectedHeader.ItemCount.ToString()}/{_searchResult.Where(i => i.ScanDate != "").Count()}) {SelectedHeader.Title}";
                    }

                    // Recomputed from the rebuilt list, so it matches the merged data.
                    ScanCount4EA = _searchResult.Select(x => x.OrderQty).Sum();
                }
                else
                {

                    // Same message rules as TeamDataSync. The failure is only reported, and the PC
                    // push below still runs.
                    string msg = string.Empty;

                    if (result?.Code == "21")
                    {
                        var msg21 = new TranslateExtension { Text = AppResources.TeamMsg21 };
                        msg = $"{result?.Code},{msg21.Text}";
                    }
                    else if (result?.Code == "26")
                    {
                        var msg26 = new TranslateExtension { Text = AppResources.TeamMsg26 };
                        msg = $"{result?.Code},{msg26.Text}";
                    }
                    else
                    {
                        var warningMessage = new TranslateExtension { Text = AppResources.TeamWarning };
                        msg = $"{result?.Code},{warningMessage.Text}";
                    }

                    await Application.Current.MainPage.DisplayAlert("Warning", msg, "OK");
                }
            }

            // The PC push runs only when a server address is configured. The header and its lines
            // are serialized to JSON strings and sent inside a string dictionary, together with a
            // command, the device UDID, the team user name and an end marker.
            if (!string.IsNullOrEmpty(Settings.ServerIP))
            {
                var header = await database.GetDataAsync<BarcodeHeaderModel>(SelectedHeader.ID);
                string jsonHeader = JsonConvert.SerializeObject(header);

                var items = await database.GetDataLineItemAsync<BarcodeItemsModel>(SelectedHeader.ID);
                var jsonItems = JsonConvert.SerializeObject(items);

                Dictionary<string, string> requestDic = new Dictionary<string, string>()
                    {
                        { "CMD", "PUSH" },
                        { "UDID", Settings.UDID },
                        { "USER_NAME", Settings.TeamUserName },
                        { "HEADER", jsonHeader },
                        { "ITEM", jsonItems },
                        { "EOF", "<EOF>" }
                    };

                // SocketClient.Push is called synchronously inside a thread-pool task, so the UI
                // thread is not blocked. The string it returns is shown as the alert text once the
                // task completes.
                var result = Task<string>.Factory.StartNew(() => SocketClient.Instance.Push(requestDic));
                await Application.Current.MainPage.DisplayAlert("Send", await result, "OK");
            }

            // Reached after a successful send, a failed team upload, or when no PC server is
            // configured. The four commands become available again.
            IsControlEnable = true;
            IsBusy = false;
            (ImportToExcelCommand as Command).ChangeCanExecute();
            (ExportToExcelCommand as Command).ChangeCanExecute();
            (SendToPCCommand as Command).ChangeCanExecute();
            (LineItemDeleteCommand as Command).ChangeCanExecute();



        }
        /// <summary>
        /// Handler for edits in a row's quantity entry. It saves the row only when one of its
        /// status fields has been set. Rows with all three statuses empty return at once, without
        /// touching the controls.
        /// </summary>
        private async Task OrderQtyEntryTextChanged(ProductListItem obj)
        {
            if (obj == null) return;

            // Text changes that did not mark the row as updated, for example when the list is
            // first filled, are ignored here, so loading the list does not write every row back.
            if (string.IsNullOrEmpty(obj.QtyStatus) && string.IsNullOrEmpty(obj.ButtonStatus) && string.IsNullOrEmpty(obj.ScanStatus)) { return; }


            IsControlEnable = false;
            (OrderQtyEntryTextChangedCommand as Command).ChangeCanExecute();

            await RowChangeProcess(obj);

            IsControlEnable = true;
            (OrderQtyEntryTextChangedCommand as Command).ChangeCanExecute();
        }

        //수량 변경 확인
        private async Task RowChangeProcess(ProductListItem item)
        {
            // Writes a row back to the database when any of its three status fields reads
            // "UPDATE", then recomputes ScanCount4EA. Both the quantity entry and the
            // duplicate-scan path in ScannerResultReceived rely on it to save. A row whose
            // statuses are not "UPDATE" is left unsaved.
            if (item != null)
            {
                if (item.QtyStatus == "UPDATE" || item.ButtonStatus == "UPDATE" || item.ScanStatus == "UPDATE")
                {
                    // The statuses are cleared before the write, so a later call for the same row
                    // does not save it again unless the row is marked afresh.
                    item.QtyStatus = string.Empty;
                    item.ButtonStatus = string.Empty;
                    item.ScanStatus = string.Empty;

                    double scanCnt = 0;
                    // The quantity goes through its string form and StringToDouble rather than
                    // being copied directly, so it is stored using that converter's rules.
                    scanCnt = StringToDouble.Instance.ConvertToDouble(item.OrderQty.ToString());

                    // Every field is copied from the row. IsChange is set to "Y" to mark an edited
                    // line, whereas NewItemInsert writes "N". ModifyDate carries milliseconds.
                    BarcodeItemsModel model = new BarcodeItemsModel()
                    {
                        ID = item.ID,
                        HeaderID = item.HeaderID,
                        Barcode = item.Barcode,
                        BarcodeName = item.BarcodeName,
                        OrderQty = scanCnt,
                        InstructQty = item.InstructQty,
                        ScanDate = item.ScanDate,
                        Location = item.Location,
                        ExpiryDate = item.ExpiryDate,
                        Comment = item.Comment,
                        ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                        AddInfo = item.AddInfo,
                        Team = item.Team,
                        ServerHeaderID = item.ServerHeaderID,
                        ServerLineID = item.ServerLineID,
                        Guid = item.Guid,
                        IsUse = "Y",
                        IsChange = "Y"
                    };

                    var database = await BarcodeDatabase.Instance;
                    int row = await database.UpdateAsync(model);

                    // Summed from the in-memory rows, which already hold the new quantity.
                    ScanCount4EA = _searchResult.Select(x => x.OrderQty).Sum();
                }
            }

        }

        /// <summary>
        /// Deletes the checked rows after a confirmation. Whether or not anything was deleted, it
        /// then recomputes the item count, title and total quantity from the list and clears the
        /// selection.
        /// </summary>
        private async Task LineItemDelete()
        {
            IsControlEnable = false;
            IsBusy = true;
            (LineItemDeleteCommand as Command).ChangeCanExecute();

            // Only rows whose checkbox is set are deleted. With none checked, no prompt is shown
            // and only the counters are refreshed.
            List<ProductListItem> result = _searchResult.Where(i => i.IsChecked).ToList();

            if (result != null && result.Count() > 0)
            {
                TranslateExtension message = new TranslateExtension();
                message.Text = AppResources.DeleteQuestion;

                // The prompt puts the number of rows in front of the translated question, for
                // example "3, " followed by the question text.
                var check = await Application.Current.MainPage.DisplayAlert("Delete", $"{result.Count()}, {message.Text}", "OK", "CANCEL");
                if (check)
                {
                    var database = await BarcodeDatabase.Instance;
                    int delRow = database.DeleteLineItemAsync(result);
                    if (delRow > 0)
                    {
                        // Rows leave the list only when the database reports at least one deleted
                        // row. The removal raises a single Reset.
                        _searchResult.RemoveRange(result, NotifyCollectionChangedAction.Reset);
                    }
                }
            }


            SelectedItem = null;
            // Taken from the list rather than decremented. The header count therefore matches the
            // visible rows after a deletion, and a cancelled prompt changes nothing.
            SelectedHeader.ItemCount = _searchResult.Count;
            PageTitle = SelectedHeader.DisplayName;

            ScanCount4EA = _searchResult.Select(x => x.OrderQty).Sum();

            IsControlEnable = true;
            IsBusy = false;
            (LineItemDeleteCommand as Command).ChangeCanExecute();



        }
        /// <summary>
        /// The parameter is a row ID. The matching row is selected, then EditItemPage opens with
        /// the live collection, the header and row IDs, and the collection view, so the page can
        /// update the row in place. The method awaits until the popup closes.
        /// </summary>
        private async Task LineItemEdit(int obj)
        {
            this.IsControlEnable = false;
            (LineItemEditCommand as Command).ChangeCanExecute();

            System.Console.WriteLine("Edit : " + obj.ToString());

            ProductListItem productListItem = _searchResult.Where(i => i.ID == obj).FirstOrDefault();

            SelectedItem = productListItem;

            EditItemPage editPage = new EditItemPage(_searchResult, productListItem.HeaderID, productListItem.ID, _collectionView);
            editPage.EditItemClosedEvent += EditItemClosedEvent;

            await Application.Current.MainPage.Navigation.ShowPopupAsync(editPage);

            this.IsControlEnable = true;
            (LineItemEditCommand as Command).ChangeCanExecute();
        }
        public void EditItemClosedEvent()
        {
        }
        /// <summary>
        /// Builds an Excel file from the visible rows and hands it to the platform. The gates run
        /// in order: internet, app update, subscription, storage permission, then a non-empty list.
        /// Android receives the file through the IShareFilePermission service; other platforms use
        /// the share sheet.
        /// </summary>
        private async Task ExportToExcel()
        {
            IsControlEnable = false;
            IsBusy = true;
            (ExportToExcelCommand as Command).ChangeCanExecute();

            // The export is stopped when there is no internet, even though the file is built
            // locally, because the update and subscription checks below need the network.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                TranslateExtension network = new TranslateExtension();
                network.Text = AppResources.InternetCheck;
                await DisplayAlert("No internet", network.Text);
                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            if (!await AppUpdate.Run())
            {
                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            if (Settings.IsSubValid)
            {
                try
                {
                    HttpResult validResult = await UserValidateService.Run();
                    if (validResult != null)
                    {
                        if (validResult.Code == "00") { }
                        else if (validResult.Code == "10")
                        {
                            string msg = new TranslateExtension() { Text = AppResources.ValidateWarning }.Text + "\n\nWait Time : " + validResult.WaitTime.ToString();

                            await DisplayAlert("No Valid", msg);

                            IsControlEnable = true;
                            IsBusy = false;
                            (ExportToExcelCommand as Command).ChangeCanExecute();
                            return;

                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex);
                }
            }
            else if (Settings.IsSubValidTeam)
            {
                try
                {
                    HttpResult validResult = await UserValidateServiceTeam.Run();
                    if (validResult != null)
                    {
                        if (validResult.Code == "00") { }
                        else if (validResult.Code == "10")
                        {
                            string msg = new TranslateExtension() { Text = AppResources.ValidateWarning }.Text + "\n\nWait Time : " + validResult.WaitTime.ToString();

                            await DisplayAlert("No Valid", msg);

                            IsControlEnable = true;
                            IsBusy = false;
                            (ExportToExcelCommand as Command).ChangeCanExecute();
                            return;

                        }
                        else if (validResult.Code == "29")
                        {
                            var warningMessage = new TranslateExtension { Text = AppResources.PayTeamWarning29 };
                            await DisplayAlert("No Valid", warningMessage.Text);

                            IsControlEnable = true;
                            IsBusy = false;
                            (ExportToExcelCommand as Command).ChangeCanExecute();
                            return;
                        }
                        else if (validResult.Code == "30")
                        {
                            var warningMessage = new TranslateExtension { Text = AppResources.PayTeamWarning30 };
                            await DisplayAlert("No Valid", warningMessage.Text);

                            IsControlEnable = true;
                            IsBusy = false;
                            (ExportToExcelCommand as Command).ChangeCanExecute();
                            return;
                        }
                        else if (validResult.Code == "34")
                        {
                            var warningMessage = new TranslateExtension { Text = AppResources.PayTeamWarning34 };
                            await DisplayAlert("No Valid", warningMessage.Text);

                            IsControlEnable = true;
                            IsBusy = false;
                            (ExportToExcelCommand as Command).ChangeCanExecute();
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex);
                }
            }
            else if (Settings.IsPayTeam)
            {
                Task.Run(async () =>
                {
                    try
                    {
                        var SyncSub = SyncSubsStatusService.GetInstance();
                        await SyncSub.CheckTeam();
                        await SyncSub.CheckPayTeamInfo();
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex);
                    }
                });
            }
            else
            {
                // Free tier with more than 50 scans shows FreeWarning with the count. For example,
                // 51 scans gives the warning followed by a blank line and "Count : 51", and the
                // export stops.
                int cnt = await (await BarcodeDatabase.Instance).GetBarcodeScanCountAsync();
                if (cnt > 50)
                {
                    TranslateExtension validMsg = new TranslateExtension { Text = AppResources.FreeWarning };

                    string msg = $"{validMsg.Text} {"\n\nCount :"} {cnt.ToString()}";
                    await DisplayAlert("No Valid", msg);

                    IsControlEnable = true;
                    IsBusy = false;
                    (ExportToExcelCommand as Command).ChangeCanExecute();
                    return;

                }
            }

            // If storage permission is refused, the app settings page opens so the user can grant
            // it, and the export stops.
            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            // An empty list produces no file and no message.
            if (_searchResult.Count == 0)
            {
                IsControlEnable = true;
                IsBusy = false;
                (ExportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            // ExportToShare builds the file from the rows in their current order, named after the
            // header title, and returns its path.
            string file = await ExportToShare.Instance.ToExcel(_searchResult, SelectedHeader.Title);


            // Continues only when a path came back and the file exists on disk. Otherwise the
            // method just restores the controls.
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    try
                    {
                        // Android hands the file to the platform service with the xlsx MIME type.
                        // A failure is logged, and the controls are restored here as well as after
                        // the branch.
                        DependencyService.Get<IShareFilePermission>().GrantPermission(file, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        IsControlEnable = true;
                        IsBusy = false;
                        (ExportToExcelCommand as Command).ChangeCanExecute();
                    }
                }
                else
                {
                    try
                    {
                        // On other platforms the file goes to the system share sheet, titled with
                        // the header title. A failure shows its message in an alert.
                        await Share.RequestAsync(new ShareFileRequest
                        {
                            Title = SelectedHeader.Title,
                            File = new ShareFile(file)
                        });
                    }
                    catch (Exception ex)
                    {
                        IsControlEnable = true;
                        IsBusy = false;
                        (ExportToExcelCommand as Command).ChangeCanExecute();
                        await Application.Current.MainPage.DisplayAlert("Err", ex.Message, "OK");
                    }
                }
            }

            IsControlEnable = true;
            IsBusy = false;
            (ExportToExcelCommand as Command).ChangeCanExecute();
        }

        //가져오기 버튼 눌렀을 때 이벤트
        private async Task ImportToExcel()
        {
            // Reads an Excel file the user picks and inserts its rows as new lines of the current
            // header. The first sheet's column count chooses the layout: 3 to 6 columns, exactly
            // 9, or more than 9. Any other count, including 7, 8 or fewer than 3, shows "File
            // Error". After a successful insert, ImportToExcelSave reloads the list.
            IsControlEnable = false;
            IsBusy = true;
            (ImportToExcelCommand as Command).ChangeCanExecute();


            // Only IsSubValid users can import. Team subscribers without that flag get the
            // FreeWarning2 message and the method returns.
            if (!Settings.IsSubValid)
            {
                TranslateExtension inputAlert = new TranslateExtension();
                inputAlert.Text = AppResources.FreeWarning2;
                await DisplayAlert("No Valid", inputAlert.Text);

                IsControlEnable = true;
                IsBusy = false;
                (ImportToExcelCommand as Command).ChangeCanExecute();
                return;
            }

            if (!await PermissionMethods.AskForRequiredStoragePermission())
            {
                DependencyService.Get<IPermissionSettingsService>().OpenAppSettings();
                IsControlEnable = true;
                IsBusy = false;
                (ImportToExcelCommand as Command).ChangeCanExecute();
                return;
            }
            // The picker filters by Excel types on iOS and Android only. Platforms not in this
            // dictionary get no entry for their files.
            var customFileType = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>{
                #region Excel File
                { DevicePlatform.iOS, new[] { "com.microsoft.excel.xls", "org.openxmlformats.spreadsheetml.sheet" } }, // or general UTType values
                { DevicePlatform.Android, new[] { "application/excel", "application/vnd.ms-excel", "application/x-excel", "application/x-msexcel","application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" } },
                #endregion Excel File
            });
            FileResult pickResult = await FilePicker.PickAsync(new PickOptions
            {
                PickerTitle = "Please select a file",
                FileTypes = customFileType,
            });
            // Cancelling the picker returns null, and the method goes straight to restoring the
            // controls.
            if (pickResult != null)
            {
                try
                {
                    // FallbackEncoding is the encoding ExcelDataReader uses when a workbook does
                    // not give its own. UTF-8 is chosen here.
                    var config = new ExcelReaderConfiguration()
                    {
                        FallbackEncoding = System.Text.Encoding.UTF8
                    };
                    // Both the file stream and the reader are disposed when the block ends, even
                    // if parsing throws.
                    using (var stream = await pickResult.OpenReadAsync())
                    using (var reader = ExcelDataReader.ExcelReaderFactory.CreateReader(stream, config))
                    {
                        // UseHeaderRow makes the first row the column names. Data rows start at
                        // the second row, and the more-than-9 layout looks its extra columns up by
                        // those names.
                        var conf = new ExcelDataSetConfiguration()
                        {
                            ConfigureDataTable = (tableReader) => new ExcelDataTableConfiguration
                            {
                                UseHeaderRow = true,
                            }
                        };

                        DataSet result = reader.AsDataSet(conf);
                        int tableCount = result.Tables.Count;

                        // A file with no sheets imports nothing and shows no message.
                        if (tableCount == 0)
                        {
                            IsControlEnable = true;
                            IsBusy = false;
                            (ImportToExcelCommand as Command).ChangeCanExecute();
                            return;
                        }

                        // Only the first sheet is read; any further sheets are ignored.
                        int headerCount = result.Tables[0].Columns.Count;

                        List<BarcodeItemsModel> lstBarcode = new List<BarcodeItemsModel>();

                        // Short layout: column 0 is the barcode (trimmed), column 1 the name and
                        // column 2 the quantity. Location, expiry and comment are left empty and
                        // InstructQty is 0. Any columns beyond the third are ignored.
                        if (headerCount >= 3 && headerCount <= 6)
                        {
                            double scanCnt = 0;
                            foreach (DataRow dr in result.Tables[0].Rows)
                            {
                                // Rows whose first cell is blank are skipped. That drops empty
                                // trailing rows without stopping the import.
                                if (!string.IsNullOrEmpty(dr[0].ToString()))
                                {
                                    scanCnt = StringToDouble.Instance.ConvertToDouble(dr[2].ToString());
                                    // Each imported line gets the current time as ScanDate, a
                                    // fresh Guid and ServerLineID -1, the same values
                                    // NewItemInsert gives a scanned line.
                                    lstBarcode.Add(new BarcodeItemsModel
                                    {
                                        HeaderID = SelectedHeader.ID,
                                        Barcode = dr[0].ToString()?.Trim(),
                                        BarcodeName = dr[1].ToString(),
                                        OrderQty = scanCnt,
                                        ScanDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                                        Location = string.Empty,
                                        ExpiryDate = string.Empty,
                                        Comment = string.Empty,
                                        InstructQty = 0,
                                        ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                                        Team = SelectedHeader.Team,
                                        ServerHeaderID = SelectedHeader.ServerHeaderID,
                                        ServerLineID = -1,
                                        Guid = System.Guid.NewGuid().ToString(),
                                        IsUse = "Y"
                                    });
                                }
                            }
                            await this.ImportToExcelSave(lstBarcode);
                        }

                        //5.0.0
                        else if (headerCount == 9)
                        {
                            // Nine-column layout: after barcode, name and quantity come instructed
                            // quantity (column 3), location (4), expiry (5) and comment (6).
                            // Columns 7 and 8 are not read.
                            double scanCnt = 0;
                            double instructCnt = 0;
                            foreach (DataRow dr in result.Tables[0].Rows)
                            {
                                if (!string.IsNullOrEmpty(dr[0].ToString()))
                                {
                                    scanCnt = StringToDouble.Instance.ConvertToDouble(dr[2].ToString());
                                    instructCnt = StringToDouble.Instance.ConvertToDouble(dr[3].ToString());
                                    string expireDate = string.Empty;

                                    // Expiry is reparsed with Convert.ToDateTime under the current
                                    // culture and stored as yyyy-MM-dd. A cell that cannot be
                                    // parsed becomes an empty expiry instead of failing the row.
                                    if (!string.IsNullOrEmpty(dr[5].ToString()))
                                    {
                                        try
                                        {
                                            DateTime date = Convert.ToDateTime(dr[5].ToString());
                                            expireDate = date.ToString("yyyy-MM-dd");
                                        }
                                        catch (Exception ex)
                                        {
                                            expireDate = string.Empty;
                                        }
                                    }

                                    lstBarcode.Add(new BarcodeItemsModel
                                    {
                                        HeaderID = SelectedHeader.ID,
                                        Barcode = dr[0].ToString()?.Trim(),
                                        BarcodeName = dr[1].ToString(),
                                        OrderQty = scanCnt,
                                        ScanDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                                        Location = dr[4].ToString(),
                                        ExpiryDate = expireDate,
                                        Comment = dr[6].ToString(),
                                        InstructQty = instructCnt,
                                        ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                                        Team = SelectedHeader.Team,
                                        ServerHeaderID = SelectedHeader.ServerHeaderID,
                                        ServerLineID = -1,
                                        Guid = System.Guid.NewGuid().ToString(),
                                        IsUse = "Y"
                                    });
                                }
                            }

                            await this.ImportToExcelSave(lstBarcode);
                        }

                        //5.1.0
                        else if (headerCount > 9)
                        {
                            // More than nine columns: the first seven are read as in the
                            // nine-column layout, and the extra columns from index 9 on become
                            // AddInfo, matched against the column definitions stored in the
                            // database.
                            var database = await BarcodeDatabase.Instance;
                            List<BarcodeAddColumnDto> lstHeaders = await database.GetBarcodeColumnAsync();

                            double scanCnt = 0;
                            double instructCnt = 0;

                            foreach (DataRow dr in result.Tables[0].Rows)
                            {
                                if (!string.IsNullOrEmpty(dr[0].ToString()))
                                {
                                    scanCnt = StringToDouble.Instance.ConvertToDouble(dr[2].ToString());
                                    instructCnt = StringToDouble.Instance.ConvertToDouble(dr[3].ToString());
                                    string expireDate = string.Empty;

                                    if (!string.IsNullOrEmpty(dr[5].ToString()))
                                    {
                                        try
                                        {
                                            DateTime date = Convert.ToDateTime(dr[5].ToString());
                                            expireDate = date.ToString("yyyy-MM-dd");
                                        }
                                        catch (Exception ex)
                                        {
                                            expireDate = string.Empty;
                                        }
                                    }

                                    Dictionary<int, string> dicSave = new Dictionary<int, string>();

                                    // Extra values are taken in the order of the stored
                                    // definitions, and the index moves only when a definition's
                                    // name is a column of the sheet. For example, with definitions
                                    // A (ID 3), B (ID 5) and C (ID 8), and a sheet with A and C,
                                    // the result is {3: cell 9, 8: cell 10}.
                                    int columnIndex = 9;
                                    foreach (var item in lstHeaders)
                                    {
                                        if (result.Tables[0].Columns.Contains(item.ColumnName))
                                        {
                                            dicSave.Add(item.ID, dr[columnIndex].ToString());
                                            columnIndex++;
                                        }
                                    }
                                    // Newtonsoft writes the integer keys as JSON strings, for
                                    // example {"3":"x","8":"y"}. This text is stored unchanged in
                                    // AddInfo.
                                    string jsonAddInfo = JsonConvert.SerializeObject(dicSave);

                                    lstBarcode.Add(new BarcodeItemsModel
                                    {
                                        HeaderID = SelectedHeader.ID,
                                        Barcode = dr[0].ToString()?.Trim(),
                                        BarcodeName = dr[1].ToString(),
                                        OrderQty = scanCnt,
                                        ScanDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                                        Location = dr[4].ToString(),
                                        ExpiryDate = expireDate,
                                        Comment = dr[6].ToString(),
                                        InstructQty = instructCnt,
                                        ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                                        AddInfo = jsonAddInfo,
                                        Team = SelectedHeader.Team,
                                        ServerHeaderID = SelectedHeader.ServerHeaderID,
                                        ServerLineID = -1,
                                        Guid = System.Guid.NewGuid().ToString(),
                                        IsUse = "Y"
                                    });
                                }
                            }

                            await this.ImportToExcelSave(lstBarcode);
                        }
                        else
                        {
                            // Column counts of 7, 8 or fewer than 3 match no layout and import
                            // nothing.
                            await Application.Current.MainPage.DisplayAlert("Error", "File Error", "OK");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any read or parse failure is shown with its message. The controls are
                    // restored here and again after the block.
                    await Application.Current.MainPage.DisplayAlert("Excel", ex.Message, "OK");
                    IsControlEnable = true;
                    IsBusy = false;
                    (ImportToExcelCommand as Command).ChangeCanExecute();
                }

            }

            IsControlEnable = true;
            IsBusy = false;
            (ImportToExcelCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Called by the page when it appears, and by ImportToExcelSave after an import. It returns
        /// at once and queues the work on the main thread. For a shared team header it first pulls
        /// the server's lines and merges them, then it rebuilds the list, counters and title from
        /// the database.
        /// </summary>
        public void OnAppearing()
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                IsControlEnable = false;
                IsBusy = true;

                try
                {
                    BarcodeDatabase database = await BarcodeDatabase.Instance;

                    // The pull needs all three team flags and a header that already has a server
                    // ID above zero. Headers known only locally skip straight to the reload.
                    if (Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamDataShare && SelectedHeader.ServerHeaderID > 0)
                    {
                        BarcodeItemsGetReq req = new BarcodeItemsGetReq()
                        {
                            Team = Settings.Team,
                            ServerHeaderID = SelectedHeader.ServerHeaderID
                        };
                        // Fetches the team's lines for this header using the team and server
                        // header IDs. Unlike SendToPC, nothing local is uploaded first.
                        var result = await AzureFunctionService.Instance.GetBarcodeItems(req, _source.Token);

                        if (result != null && result.BarcodeItems != null && result.Code == "00")
                        {
                            // Same merge as in SendToPC: lines marked IsUse "N" are deleted, and
                            // kept lines are matched by Team, ServerHeaderID and Guid to pick
                            // update or insert.
                            var delItems = result.BarcodeItems.Where(i => i.IsUse == "N").ToList();
                            database.DelTeamLineItemAsync(delItems, SelectedHeader.ID);

                            var _saveItems = result.BarcodeItems.Where(i => i.IsUse == "Y").ToList();

                            var allLocalItems = await database.GetDataLineItemAsync<BarcodeItemsModel>(SelectedHeader.ID);

                            foreach (var item in _saveItems)
                            {

                                var findItem = allLocalItems.Where(i => i.Team == item.Team && i.ServerHeaderID == item.ServerHeaderID && i.Guid == item.Guid).FirstOrDefault();
                                if (findItem == null)
                                {
                                    item.ID = -1;
                                    item.HeaderID = SelectedHeader.ID;

                                }
                                else
                                {
                                    item.ID = findItem.ID;
                                    item.HeaderID = SelectedHeader.ID;
                                }

                            }
                            // Rows that matched a local row carry its positive ID and are updated;
                            // the rest carry -1 and are inserted.
                            var updateItems = _saveItems.Where(i => i.ID > 0).ToList();
                            await database.UpdateAllAsync<BarcodeItemsModel>(updateItems);

                            var insertItems = _saveItems.Where(i => i.ID <= 0).ToList();
                            await database.InsertAllAsync<BarcodeItemsModel>(insertItems);
                        }
                        else
                        {
                            string msg = string.Empty;

                            if (result?.Code == "21")
                            {
                                var msg21 = new TranslateExtension { Text = AppResources.TeamMsg21 };
                                msg = $"{result?.Code},{msg21.Text}";
                            }
                            else if (result?.Code == "26")
                            {
                                var msg26 = new TranslateExtension { Text = AppResources.TeamMsg26 };
                                msg = $"{result?.Code},{msg26.Text}";
                            }
                            else
                            {
                                var warningMessage = new TranslateExtension { Text = AppResources.TeamWarning };
                                msg = $"{result?.Code},{warningMessage.Text}";
                            }

                            // A failed pull is reported, but the reload below still runs, so the
                            // page shows whatever is stored locally.
                            await Application.Current.MainPage.DisplayAlert("Warning", msg, "OK");
                        }

                    }
                    // Runs for every header, team or not. The list always reflects the database
                    // after any merge, in the database's order.
                    IList<BarcodeItemsModel> items = await database.GetDataLineItemAsync<BarcodeItemsModel>(SelectedHeader.ID);

                    if (items != null)
                    {
                        SelectedHeader.ItemCount = items.Count;
                        PageTitle = SelectedHeader.DisplayName;

                        _searchResult.Clear();

                        List<ProductListItem> allItems = new List<ProductListItem>();
                        string scanShort = string.Empty;

                        foreach (var item in items)
                        {
                            if (DateTime.TryParseExact(item.ScanDate, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out DateTime dateTime))
                            {
                                scanShort = dateTime.ToString("HH:mm:ss");
                            }
                            else { scanShort = string.Empty; }


                            allItems.Add(new ProductListItem()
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
                                ScanDateShort = scanShort,
                                ModifyDate = item.ModifyDate,
                                AddInfo = string.IsNullOrEmpty(item.AddInfo) ? "" : item.AddInfo,
                                Team = item.Team,
                                ServerHeaderID = item.ServerHeaderID,
                                ServerLineID = item.ServerLineID,
                                Guid = item.Guid,
                                IsUse = string.IsNullOrEmpty(item.IsUse) ? "Y" : item.IsUse,

                            });
                        }

                        // One Reset for the whole rebuilt list. Any sort chosen earlier is not
                        // reapplied.
                        _searchResult.AddRange(allItems, NotifyCollectionChangedAction.Reset);

                        if (SelectedHeader.IsInspection == "Y")
                        {
                            ScanButtonName = $"{"Scan"} ({_searchResult.Where(i => i.ScanDate != "").Count()})";
                            PageTitle = $"({SelectedHeader.ItemCount.ToString()}/{_searchResult.Where(i => i.ScanDate != "").Count()}) {SelectedHeader.Title}";
                        }
                        ScanCount4EA = _searchResult.Select(x => x.OrderQty).Sum();
                    }
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    // Runs even when the body threw and the catch ignored it, so the controls are
                    // always re-enabled after a reload.
                    IsControlEnable = true;
                    IsBusy = false;
                }

            });

        }

        /// <summary>
        /// Stores the parsed rows in one batch. Only when at least one row was inserted does it
        /// call OnAppearing, which queues the list rebuild on the main thread rather than running
        /// it before this method returns.
        /// </summary>
        private async Task ImportToExcelSave(List<BarcodeItemsModel> lstBarcode)
        {
            BarcodeDatabase database = await BarcodeDatabase.Instance;

            int insertRow = await database.InsertAllAsync<BarcodeItemsModel>(lstBarcode);
            if (insertRow > 0)
            {
                OnAppearing();
            }
        }
        //Product Scan
        protected async Task ScannerResultReceived(string scanResult)
        {
            // Handles one decoded scan, in this order: alternate-barcode substitution, the
            // inspection-mode check, then either a new line for every scan or a merge with an
            // existing line. In both of the last two paths the inspection counters are refreshed
            // at the end. Any exception inside is caught and ignored, so one failed scan never
            // stops later ones.
            try
            {
                // An empty scan, for example a framed packet too short to carry data, is ignored
                // before any lookup.
                if (string.IsNullOrEmpty(scanResult)) { return; }

                string alterBarcode = string.Empty;
                int alterQty = 1;

                // With alternate barcodes on, a master entry's AlterBarcode replaces the scanned
                // code and its AlterQty becomes the quantity. For example, scanning X, whose entry
                // maps to Y with AlterQty 6, counts as a scan of Y with quantity 6. Without a
                // mapping the quantity stays 1.
                if (Settings.IsAlterBarcode)
                {
                    // Uses the _database field set by the constructor's callback, so this lookup
                    // depends on that callback having run before the first scan.
                    BarcodeModel alterModel = await _database.GetBarcodeAsync(scanResult);
                    if (alterModel != null && !string.IsNullOrEmpty(alterModel.AlterBarcode))
                    {
                        alterBarcode = alterModel.AlterBarcode;
                        scanResult = alterModel.AlterBarcode;

                        alterQty = alterModel.AlterQty;
                    }
                }

                //실사모드일 경우 새로운 아이템이면 알림 창 표시
                if (SelectedHeader.IsInspection == "Y")
                {
                    // In inspection mode only barcodes already in the list are accepted. An
                    // unknown code gets an alert titled with the code, and nothing is saved.
                    ProductListItem productListItem = this.SearchResult.FirstOrDefault(i => i.Barcode == scanResult);
                    if (productListItem == null)
                    {
                        var inspectMsg = new TranslateExtension { Text = AppResources.InspectWarning };
                        await DisplayAlert(scanResult, inspectMsg.Text);
                        return;
                    }
                }

                //중복 체크 하지 않음
                if (Settings.IsScanDuplicate)
                {
                    // With duplicate scanning on, every scan becomes a new line, even for a
                    // barcode already in the list.
                    await NewItemInsert(scanResult, alterQty);
                }
                //중복 체크 함
                else
                {
                    // Otherwise the first row with the same barcode is reused. Only when none
                    // exists is a new line inserted.
                    var productListItem = _searchResult.FirstOrDefault(i => i.Barcode == scanResult);
                    if (productListItem == null)
                    {
                        // A new line is inserted with alterQty. If only master barcodes are
                        // allowed and the code is not in the master, NewItemInsert returns an
                        // empty row instead of null.
                        productListItem = await NewItemInsert(scanResult, alterQty);

                        //수량 입력 콜백 페이지
                        if (Settings.IsScanDuplicateInput || Settings.IsQuantityInputPopup)
                        {
                            // When a quantity popup is enabled it opens for the new row, and the
                            // row it returns on close becomes the selection.
                            BarcodeDuplicatePage newItemPage = new BarcodeDuplicatePage(productListItem, alterBarcode, alterQty);
                            newItemPage.ClosedEvent += (_productListItem) => { this.SelectedItem = _productListItem; };

                            await Application.Current.MainPage.Navigation.ShowPopupAsync(newItemPage);
                        }
                    }
                    else
                    {
                        //수량 입력 콜백 페이지
                        if (Settings.IsScanDuplicateInput || Settings.IsQuantityInputPopup)
                        {
                            // The popup's close event replaces the local row reference. Because
                            // the popup is awaited, RowChangeProcess below saves the row the popup
                            // returned.
                            BarcodeDuplicatePage dupPage = new BarcodeDuplicatePage(productListItem, alterBarcode, alterQty);
                            dupPage.ClosedEvent += (_productListItem) => { productListItem = _productListItem; };

                            await Application.Current.MainPage.Navigation.ShowPopupAsync(dupPage);
                        }
                        //수량 증가
                        else if (Settings.IsScanDuplicateCount)
                        {
                            // Count mode stamps the scan time, marks the row "UPDATE" so
                            // RowChangeProcess saves it, and adds alterQty. For example, an
                            // existing quantity of 3 becomes 4 with the default quantity, or 9
                            // with an AlterQty of 6.
                            var nowDate = DateTime.Now;
                            productListItem.ScanDate = nowDate.ToString("yyyy-MM-dd HH:mm:ss");
                            productListItem.ScanDateShort = nowDate.ToString("HH:mm:ss");
                            productListItem.ModifyDate = nowDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
                            productListItem.ScanStatus = "UPDATE";

                            productListItem.OrderQty += alterQty;

                        }


                        // Saves the row only if the popup or count mode marked it "UPDATE". With
                        // neither setting on, the row is not written back.
                        await RowChangeProcess(productListItem);

                        // Brings the existing row to the top of the view and selects it, so the
                        // user sees which line the scan affected.
                        _collectionView.ScrollTo(productListItem, -1, ScrollToPosition.Start, false);

                        this.SelectedItem = productListItem;

                        //기존 중복 수량 증가일 시 알림음
                        if (Settings.IsDoubleScanBeep) DependencyService.Get<ICautionBeep>().Play();

                        // The vibration comes half a second after the duplicate scan. Devices
                        // without vibration, and any other vibration error, are ignored.
                        if (Settings.IsDoubleScanVibrate)
                        {
                            try
                            {
                                await Task.Delay(500);
                                Vibration.Vibrate();
                            }
                            catch (FeatureNotSupportedException fnsEx)
                            {
                            }
                            catch (Exception ex)
                            {
                                // Other error has occurred.
                            }
                        }


                        // Warns when the scanned quantity goes over a positive instructed
                        // quantity. For example, InstructQty 5 with OrderQty 6 shows a red
                        // two-second toast reading "… 5 < … 6" and plays the caution beep. Rows
                        // with InstructQty 0 are never warned.
                        if (productListItem.InstructQty > 0 && productListItem.InstructQty < productListItem.OrderQty)
                        {
                            var instructQtyMsg = new TranslateExtension { Text = AppResources.InstructQty };
                            var inspectionQtyMsg = new TranslateExtension { Text = AppResources.InspectionQty };
                            ToastConfig toastConfig = new ToastConfig($"{instructQtyMsg.Text}: {productListItem.InstructQty} < {inspectionQtyMsg.Text}: {productListItem.OrderQty}");

                            toastConfig.BackgroundColor = Color.Red;
                            toastConfig.Duration = TimeSpan.FromSeconds(2);
                            _userDialogs.Toast(toastConfig);


                            DependencyService.Get<ICautionBeep>().Play();
                        }
                    }
                }

                // Inspection headers recount their scanned rows after every accepted scan, so the
                // button label and title match the list.
                if (SelectedHeader.IsInspection == "Y")
                {
                    ScanButtonName = $"{"Scan"} ({_searchResult.Where(i => i.ScanDate != "").Count()})";
                    PageTitle = $"({SelectedHeader.ItemCount.ToString()}/{_searchResult.Where(i => i.ScanDate != "").Count()}) {SelectedHeader.Title}";
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Saves a new line for a scanned code and puts it into the list. Name, location and
        /// AddInfo come from the barcode master when the code is found there. Returns the new row,
        /// or an empty ProductListItem when the code is refused or the insert fails, so callers
        /// never receive null.
        /// </summary>
        private async Task<ProductListItem> NewItemInsert(string scanResult, int qty)
        {
            ProductListItem resultItem = new ProductListItem();
            try
            {
                string barcodeName = string.Empty;
                string location = string.Empty;
                string addInfo = string.Empty;

                BarcodeDatabase database = await BarcodeDatabase.Instance;
                BarcodeModel barcodeMod = await database.GetBarcodeAsync(scanResult);

                if (barcodeMod == null)
                {
                    // With only-master scanning on, an unknown code plays the caution beep and
                    // returns before anything is saved. ScanCount4EA is not recomputed on this
                    // path.
                    if (Settings.IsOnlyScanBarcodeMaster)
                    {
                        DependencyService.Get<ICautionBeep>().Play();
                        return resultItem;
                    }
                }
                else
                {
                    barcodeName = barcodeMod.BarcodeName;
                    location = barcodeMod.Location;
                    addInfo = barcodeMod.AddInfo;
                }

                var nowDate = DateTime.Now;
                // New lines get IsChange "N", ServerLineID -1 and a fresh Guid. The Guid is the
                // key the team merge uses to match local rows with server lines.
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
                    Guid = System.Guid.NewGuid().ToString(),
                    IsUse = "Y",
                    IsChange = "N"

                };

                // Whatever InsertAsync returns is used as the new row's ID in the list. Nothing is
                // shown unless that value is positive.
                int insertRow = await database.InsertAsync(barcodeItemsModel);
                if (insertRow > 0)
                {
                    ProductListItem productListItem = new ProductListItem()
                    {
                        ID = insertRow,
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
                        IsUse = "Y"
                    };

                    // Setting 0 puts new rows at the top and setting 1 at the bottom. Any other
                    // value saves the row but does not add it to the list.
                    switch (Settings.NewBarcodePosition)
                    {
                        case 0:
                            _searchResult.Insert(0, productListItem);
                            _collectionView.ScrollTo(productListItem, -1, ScrollToPosition.Start, false);
                            break;
                        case 1:
                            _searchResult.Add(productListItem);
                            _collectionView.ScrollTo(productListItem, -1, ScrollToPosition.End, false);
                            break;
                    }
                    // Runs after either case, so a row appended at the bottom is scrolled to the
                    // start position right after the scroll to the end.
                    _collectionView.ScrollTo(productListItem, -1, ScrollToPosition.Start, false);

                    SelectedItem = productListItem;

                    resultItem = productListItem;

                    // The header count goes up by one here instead of being recounted. The
                    // DisplayName-based title is refreshed; in inspection mode
                    // ScannerResultReceived overwrites it afterwards.
                    SelectedHeader.ItemCount += 1;
                    PageTitle = SelectedHeader.DisplayName;
                }
            }
            catch (Exception ex)
            {
            }

            // Recomputed after a successful insert, and also when an exception was caught and
            // ignored.
            ScanCount4EA = _searchResult.Select(x => x.OrderQty).Sum();

            return resultItem;
        }

        /// <summary>
        /// Loads an embedded sound resource by prefixing the BarcodeScanner.Sounds namespace to the
        /// file name. GetManifestResourceStream returns null when no resource has that name.
        /// </summary>
        Stream GetStreamFromFile(string filename)
        {
            var assembly = typeof(App).GetTypeInfo().Assembly;

            return assembly.GetManifestResourceStream("BarcodeScanner.Sounds." + filename);
        }

        /// <summary>
        /// Only inspection mode sets this label, as "Scan (n)" with n the number of rows that have
        /// a ScanDate.
        /// </summary>
        public string ScanButtonName
        {
            get => _scanButtonName;
            set => SetProperty(ref _scanButtonName, value);
        }

        public string BleLastName
        {
            get => _bleLastName;
            set => SetProperty(ref _bleLastName, value);
        }

        /// <summary>
        /// Status text the page shows. The adapter state handler and the three connection event
        /// handlers write it.
        /// </summary>
        public string BluetoothLeState
        {
            get => _bluetoothLeState;
            set => SetProperty(ref _bluetoothLeState, value);
        }
        /// <summary>
        /// Total of OrderQty over all rows. Every method that changes quantities or rows recomputes
        /// it from the list.
        /// </summary>
        public double ScanCount4EA
        {
            get => _scanCount4EA;
            set => SetProperty(ref _scanCount4EA, value);
        }

        /// <summary>
        /// Must be called before scans arrive. Until then _playerBeep has nothing loaded for the
        /// scan beep. The two sounds are loaded from embedded resources into the beep and caution
        /// players.
        /// </summary>
        public void SoundInit()
        {
            _playerBeep.Load(GetStreamFromFile($"{"beep07"}.mp3"));
            _playerCaution.Load(GetStreamFromFile($"{"beep06"}.mp3"));
        }
    }
}
