// Stand-in for Plugin.BLE's CrossBluetoothLE, its adapter and a Bluetooth barcode scanner device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new BluetoothLE();
    }

    public class BluetoothLE : IBluetoothLE
    {
        /// <summary>
        /// State is always On, and StateChanged drops its handlers, so no state change is ever
        /// reported; the real plugin follows the platform's radio.
        /// </summary>
        public BluetoothState State => BluetoothState.On;

        public IAdapter Adapter { get; } = new Adapter();

        public event EventHandler<BluetoothStateChangedArgs> StateChanged { add { } remove { } }
    }

    public class Adapter : IAdapter
    {
        // The scanners within reach; the host adds them. They also count as paired.
        public List<ScannerDevice> DevicesInRange { get; } = new List<ScannerDevice>();

        public bool IsScanning { get; private set; }

        public ScanMode ScanMode { get; set; } = ScanMode.LowPower;

        public int ScanTimeout { get; set; } = 10000;

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        /// <summary>
        /// This event is never raised here because its handlers are dropped; the real adapter
        /// raises it when a link is lost unexpectedly.
        /// </summary>
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost { add { } remove { } }
        public event EventHandler ScanTimeoutElapsed;

        public async Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default)
        {
            IsScanning = true;
            try
            {
                // Every device in range is reported at once, once per scan and without
                // advertisement data, instead of as the radio hears it.
                foreach (var device in DevicesInRange.ToList())
                    DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
                await Task.Delay(ScanTimeout, cancellationToken);
                IsScanning = false;
                ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                IsScanning = false;
            }
        }

        public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!(device is ScannerDevice scanner) || !DevicesInRange.Contains(scanner))
                throw new DeviceConnectionException(device.Id, device.Name, "Device is out of range.");
            scanner.State = DeviceState.Connected;
            DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = device });
            return Task.CompletedTask;
        }

        public async Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            var device = DevicesInRange.FirstOrDefault(d => d.Id == deviceGuid);
            if (device == null)
                throw new DeviceConnectionException(deviceGuid, string.Empty, $"Device {deviceGuid} not found.");
            await ConnectToDeviceAsync(device, connectParameters, cancellationToken);
            return device;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            if (device is ScannerDevice scanner && scanner.State == DeviceState.Connected)
            {
                scanner.State = DeviceState.Disconnected;
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = device });
            }
            return Task.CompletedTask;
        }

        public IReadOnlyList<IDevice> GetKnownDevicesByIds(Guid[] ids) =>
            DevicesInRange.Where(d => ids.Contains(d.Id)).ToList<IDevice>();

        /// <summary>
        /// The services filter is ignored; every device in range is returned as paired.
        /// </summary>
        public IReadOnlyList<IDevice> GetSystemConnectedOrPairedDevices(Guid[] services = null) =>
            DevicesInRange.ToList<IDevice>();
    }

    // A Bluetooth barcode scanner: a write characteristic for commands and a notify characteristic
    // that sends each scanned code as text ending in CR LF.
    public class ScannerDevice : IDevice
    {
        readonly ScannerService service;

        public ScannerDevice(string name)
        {
            Name = name;
            using (var md5 = MD5.Create())
                Id = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name)));
            service = new ScannerService(this);
        }

        public Guid Id { get; }

        public string Name { get; }

        public DeviceState State { get; internal set; }

        // What the app writes to the scanner (its commands).
        public event Action<byte[]> Written;

        internal void OnWritten(byte[] data) => Written?.Invoke(data);

        public Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult<IReadOnlyList<IService>>(new IService[] { service });

        // The scanner reads a barcode; false when nothing listens (not connected or no updates started).
        public bool Scan(string barcode) =>
            State == DeviceState.Connected && service.Notify.Send(Encoding.UTF8.GetBytes(barcode + "\r\n"));

        public void Dispose()
        {
        }
    }

    class ScannerService : IService
    {
        public ScannerService(ScannerDevice device)
        {
            Device = device;
            Write = new ScannerCharacteristic(this, CharacteristicPropertyType.Write);
            Notify = new ScannerCharacteristic(this, CharacteristicPropertyType.Notify);
        }

        public IDevice Device { get; }

        public ScannerCharacteristic Write { get; }

        public ScannerCharacteristic Notify { get; }

        public Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync() =>
            Task.FromResult<IReadOnlyList<ICharacteristic>>(new ICharacteristic[] { Write, Notify });

        public void Dispose()
        {
        }
    }

    class ScannerCharacteristic : ICharacteristic
    {
        bool updating;

        public ScannerCharacteristic(ScannerService service, CharacteristicPropertyType properties)
        {
            Service = service;
            Properties = properties;
        }

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        public bool CanUpdate => Properties == CharacteristicPropertyType.Notify;

        public bool CanWrite => Properties == CharacteristicPropertyType.Write;

        public CharacteristicPropertyType Properties { get; }

        public IService Service { get; }

        public byte[] Value { get; private set; } = new byte[0];

        /// <summary>
        /// This only sets the flag that Send checks and writes nothing to the device; the real
        /// plugin turns on notifications on the device itself.
        /// </summary>
        public Task StartUpdatesAsync(CancellationToken cancellationToken = default)
        {
            updating = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// This gives false when the characteristic cannot write or the device is not connected;
        /// the real plugin throws InvalidOperationException for a characteristic that has no write
        /// support.
        /// </summary>
        public Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            if (!CanWrite || Service.Device.State != DeviceState.Connected)
                return Task.FromResult(false);
            ((ScannerDevice)Service.Device).OnWritten(data);
            return Task.FromResult(true);
        }

        internal bool Send(byte[] data)
        {
            if (!updating || ValueUpdated == null)
                return false;
            Value = data;
            ValueUpdated(this, new CharacteristicUpdatedEventArgs(this));
            return true;
        }
    }
}
