/*
 * A popup view model that fills DeviceList with handheld scanners whose names start with "KDC",
 * then hands the chosen one back to its owner. When IsConnectBonded is set, SearchBle lists the
 * system's connected or paired devices. Otherwise it runs a BLE scan under a progress dialog, and
 * Adapter_DeviceDiscovered adds the results as they arrive. ConnectBle, DisConnectBle and Close
 * report the outcome through ConnectEvent or DisConnectEvent, unsubscribe from discovery, and
 * dismiss the Popup passed as the command parameter. Every command turns IsControlEnable off,
 * re-queries can-execute, does its work and then restores both.
 */
using Acr.UserDialogs;
using BarcodeScanner.Helpers;
using BarcodeScanner.Interfaces;
using BarcodeScanner.Resources;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Extensions;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BarcodeScanner.ViewModels
{
    public class BluetoothScannerViewModel : ViewModelBase
    {
        private INavigation Navigation { get { return Application.Current.MainPage.Navigation; } }


        public Action<IDevice> ClosedEvent;
        /// <summary>
        /// Raised by ConnectBle with the selected device just before the popup closes. This view
        /// model never connects the device itself; that is left to the subscriber.
        /// </summary>
        public Action<IDevice> ConnectEvent;
        /// <summary>
        /// Raised by DisConnectBle after both the device handed in and the selected device have
        /// been disconnected where connected.
        /// </summary>
        public Action DisConnectEvent;

        public ICommand SearchBleCommand { get; private set; }
        public ICommand ConnectBleCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }
        public ICommand DisConnectBleCommand { get; private set; }

        /// <summary>
        /// The CrossBleAdapter
        /// </summary>
        private readonly IBluetoothLE _bluetoothLe;

        /// <summary>
        /// The CrossBleAdapter.Adapter instance
        /// </summary>
        public IAdapter _adapter;

        /// <summary>
        /// _device 
        /// </summary>
        private IDevice _deviceSelectedItem;       

        /// <summary>
        /// mainDevice
        /// </summary>
        private IDevice _mainDeviceSelectedItem;


        private readonly IUserDialogs _userDialogs;

        /// <summary>
        /// Created fresh for each scan in SearchBle. It is cancelled by the dialog's cancel button,
        /// by the scan timeout and by SearchBle's finally block, and it is null between scans.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        private Guid _previousGuid;

        private ObservableRangeCollection<IDevice> _deviceList = new ObservableRangeCollection<IDevice>();

        /// <summary>
        /// Chooses SearchBle's mode: true lists connected or paired devices, false runs a live
        /// scan.
        /// </summary>
        private bool _isConnectBonded;

        public ObservableRangeCollection<IDevice> DeviceList
        {
            get { return _deviceList; }
            set { SetProperty(ref _deviceList, value); }
        }


        public IDevice DeviceSelectedItem
        {
            get
            {
                return _deviceSelectedItem;
            }
            set
            {
                SetProperty(ref _deviceSelectedItem, value);
            }
        }

        /// <summary>
        /// The setter writes through to Settings.BleLastGuid as a string, so every assignment is
        /// persisted, while the getter reads only the field.
        /// </summary>
        public Guid PreviousGuid
        {
            get
            {
                return _previousGuid;
            }
            set
            {
                _previousGuid = value;
                Settings.BleLastGuid = value.ToString();
            }
        }

        public bool IsConnectBonded
        {
            get
            {
                return _isConnectBonded;
            }
            set
            {
                SetProperty(ref _isConnectBonded, value);
            }
        }

        /// <summary>
        /// The device handed in, which may be null, is kept as _mainDeviceSelectedItem and seeded
        /// as the first entry of DeviceList.
        /// </summary>
        public BluetoothScannerViewModel(IBluetoothLE bluetoothLe, IAdapter adapter, IDevice _device)
        {
            SearchBleCommand = new Command<object>(async (obj) => await SearchBle(obj),  (obj) => IsControlEnable);
            ConnectBleCommand = new Command<object>(async (obj) => await ConnectBle(obj), (obj) => IsControlEnable);
            CloseCommand = new Command<object>((obj) => Close(obj) , (obj) => IsControlEnable);
            DisConnectBleCommand = new Command<object>(async (obj) => await  DisConnectBle(obj), (obj) => IsControlEnable);
            _bluetoothLe = bluetoothLe;
            _adapter = adapter;
            // A scan timeout cancels the current token, which ends the SearchBle progress loop
            // early.
            _adapter.ScanTimeoutElapsed += _adapter_ScanTimeoutElapsed;
            Console.WriteLine(_adapter.ScanTimeout);
            _mainDeviceSelectedItem = _device;

            if(_device != null)
                DeviceList.Add(_device);
            _userDialogs = UserDialogs.Instance;
            // This subscription stays active until ConnectBle, DisConnectBle or Close removes it.
            _adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
            if (!string.IsNullOrEmpty(Settings.BleLastGuid))
            {
                // Guid.Parse throws if the stored text is not a GUID. Assigning through the
                // property writes the same text back to Settings.
                PreviousGuid = !string.IsNullOrEmpty(Settings.BleLastGuid) ? Guid.Parse(Settings.BleLastGuid) : Guid.Empty;              
            }
        }

        /// <summary>
        /// Scan超時時，將掃描停止
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _adapter_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            // The null-conditional is needed because the timeout can fire while no scan is
            // running, when the source is null.
            _cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// 藍芽裝置搜尋時要做的動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Adapter_DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            Console.WriteLine($"{e.Device.Name} {e.Device.State}");
            // A device is added only if it has a name, is not already in the list by Id, and its
            // name starts with "KDC". A device reported several times during a scan is therefore
            // added once, and a nameless advertisement is skipped.
            if (!String.IsNullOrEmpty(e.Device.Name))
                if (DeviceList.FirstOrDefault(d => d.Id == e.Device.Id) == null)
                    if (e.Device.Name.StartsWith("KDC"))
                        DeviceList.Add(e.Device);
        }

        /// <summary>
        /// 藍芽裝置斷線時要做的動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Adapter_DeviceDisconnected(object sender, DeviceEventArgs e)
        {
            // Reads DeviceSelectedItem.State without a null check, so it expects a selection to
            // exist.
            if (DeviceSelectedItem.State == DeviceState.Connected)
            {
                await _adapter.DisconnectDeviceAsync(DeviceSelectedItem);
            }
        }

        /// <summary>
        /// Asks the platform helper to check for or request Bluetooth permission. On any status
        /// other than Granted it alerts, opens the app's settings and returns false, so the caller
        /// aborts before touching the adapter.
        /// </summary>
        private async Task<bool> HasCorrectPermissions()
        {
            var platformHelpers = DependencyService.Get<IPlatformHelpers>();
            if (await platformHelpers.CheckAndRequestBluetoothPermissions() != PermissionStatus.Granted)
            {
                await Application.Current.MainPage.DisplayAlert("Permission", "Permission denied. Not scanning.", "OK");
                AppInfo.ShowSettingsUI();
                return false;
            }
            return true;
        }


        public async Task SearchBle(object obj)
        {
            IsControlEnable = false;
            IsBusy = true;
            (SearchBleCommand as Command).ChangeCanExecute();
            // The paired-device branch runs no scan: it replaces the list with system devices
            // whose names start with "KDC". The device handed in reappears only if the system
            // reports it.
            if (IsConnectBonded)
            {
                if (!await HasCorrectPermissions())
                {
                    IsControlEnable = true;
                    IsBusy = false;
                    (SearchBleCommand as Command).ChangeCanExecute();
                    return;
                }
                var systemConnectedDevices = _adapter.GetSystemConnectedOrPairedDevices();
                DeviceList.Clear();
                if (systemConnectedDevices != null)
                {
                    DeviceList.AddRange(systemConnectedDevices.Where(f => !string.IsNullOrEmpty(f.Name) && f.Name.StartsWith("KDC")).ToList());                    
                }
            }
            else
            {
                // The source is created before the permission check; an early return inside the
                // try still runs the finally block, which disposes it.
                _cancellationTokenSource = new CancellationTokenSource();
                try
                {
                    if (!await HasCorrectPermissions())
                    {
                        IsControlEnable = true;
                        IsBusy = false;
                        (SearchBleCommand as Command).ChangeCanExecute();
                        return;
                    }
                    // Clearing the list and re-adding the device handed in keeps that device
                    // first, with scan results appended after it.
                    DeviceList.Clear();
                    if (_mainDeviceSelectedItem!= null)
                        DeviceList.Add(_mainDeviceSelectedItem);
                    // If the adapter is already scanning, no dialog is shown and nothing new is
                    // started.
                    if (!_bluetoothLe.Adapter.IsScanning)
                    {
                        TranslateExtension Cancel = new TranslateExtension() { Text = BarcodeScanner.Resources.AppResources.Cancel };
                        TranslateExtension Search = new TranslateExtension() { Text = BarcodeScanner.Resources.AppResources.BleScannerSearch };
                        // OnCancel cancels the same token that ends the loop below and that is
                        // passed to StartScanningForDevicesAsync, so tapping cancel stops both.
                        var config = new ProgressDialogConfig()
                        {
                            AutoShow = true,
                            Title = Search.Text,
                            CancelText = $"[{Cancel.Text}]",
                            IsDeterministic = true,
                            OnCancel = _cancellationTokenSource.Cancel
                        };
                        using (var progress = _userDialogs.Progress(config))
                        {
                            _adapter.ScanMode = ScanMode.LowLatency;

                            // Each pass waits 200 ms and adds 2 percent, so an uninterrupted run
                            // takes 50 passes, about 10 seconds. The first pass starts the scan,
                            // and later passes restart it if the adapter has stopped while the
                            // token is still live.
                            while (!_cancellationTokenSource.IsCancellationRequested &&
                                   progress.PercentComplete < 100)
                            {
                                await Task.Delay(TimeSpan.FromMilliseconds(200));
                                progress.PercentComplete += 2;
                                if (!_adapter.IsScanning)
                                    MainThread.BeginInvokeOnMainThread(async () => await _adapter.StartScanningForDevicesAsync(_cancellationTokenSource.Token));
                            }
                        }
                    }
                    else
                    {
                        Console.WriteLine("IsScanning");
                    }
                }
                catch (Exception ex)
                {
                    await Application.Current.MainPage.DisplayAlert("Notice", ex.Message.ToString(), "Error !");
                }
                finally
                {
                    // Cancelling here stops a scan that is still running when the loop ends by
                    // reaching 100 percent. Setting the field to null lets the timeout handler's
                    // null check see that no scan is active.
                    _cancellationTokenSource.Cancel();
                    _cancellationTokenSource.Dispose();
                    _cancellationTokenSource = null;
                }                
            }
            IsControlEnable = true;
            IsBusy = false;
            (SearchBleCommand as Command).ChangeCanExecute();
        }


        /// <summary>
        /// BLE要做的連線動作
        /// </summary>
        /// <returns></returns>
        private async Task ConnectBle(object obj)
        {
            IsControlEnable = false;
            IsBusy = true;
            (ConnectBleCommand as Command).ChangeCanExecute();
            // Unsubscribes first so that scan results arriving later cannot change the list after
            // a choice is made.
            _adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
            // The device handed in is disconnected before the selection is checked, so it ends up
            // disconnected even when no scanner is selected.
            if (_mainDeviceSelectedItem != null)
            {
                if (_mainDeviceSelectedItem.State == DeviceState.Connected)
                {
                    await _adapter.DisconnectDeviceAsync(_mainDeviceSelectedItem);
                }
            }
            if (DeviceSelectedItem == null)
            {
                TranslateExtension Notice = new TranslateExtension() { Text = BarcodeScanner.Resources.AppResources.PleaseSelectScanner };
                await Application.Current.MainPage.DisplayAlert("Notice", Notice.Text, "OK");
                // No choice was made and the popup stays open: a new search lists its results.
                _adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
            }
            else
            {
                _adapter.ScanTimeoutElapsed -= _adapter_ScanTimeoutElapsed;
                // obj must be the hosting Popup. Dismissing with true signals that a device was
                // chosen, while Close dismisses with false.
                ConnectEvent?.Invoke(DeviceSelectedItem);
                (obj as Popup).Dismiss(true);
            }
            IsControlEnable = true;
            IsBusy = false;
            (ConnectBleCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// BLE要做的解除連線動作
        /// </summary>
        /// <returns></returns>
        private async Task DisConnectBle(object obj)
        {
            IsControlEnable = false;
            IsBusy = true;
            (DisConnectBleCommand as Command).ChangeCanExecute();
            // Both the device handed in and the current selection are disconnected if they report
            // Connected, which covers the case where they are different devices.
            if (_mainDeviceSelectedItem != null)
            {
                if (_mainDeviceSelectedItem.State == DeviceState.Connected)
                {
                    await _adapter.DisconnectDeviceAsync(_mainDeviceSelectedItem);
                }
            }

            if (DeviceSelectedItem != null)
            {
                if (DeviceSelectedItem.State == DeviceState.Connected)
                {
                    await _adapter.DisconnectDeviceAsync(DeviceSelectedItem);
                }
            }
            DisConnectEvent?.Invoke();
            _adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
            _adapter.ScanTimeoutElapsed -= _adapter_ScanTimeoutElapsed;
            (obj as Popup).Dismiss(true);
            IsControlEnable = true;
            IsBusy = false;
            (DisConnectBleCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// 關閉視窗
        /// </summary>
        /// <returns></returns>
        private void Close(object obj)
        {
            IsControlEnable = false;
            IsBusy = true;
            (CloseCommand as Command).ChangeCanExecute();
            _adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
            _adapter.ScanTimeoutElapsed -= _adapter_ScanTimeoutElapsed;
            (obj as Popup).Dismiss(false);
            IsBusy = false;
            IsControlEnable = true;
            (CloseCommand as Command).ChangeCanExecute();
        }
    }
}
