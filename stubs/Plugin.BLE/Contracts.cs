// Stand-in for Plugin.BLE's contracts, enums, event args, exceptions and extensions.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions
{
    public enum BluetoothState { Unknown, Unavailable, Unauthorized, TurningOn, On, TurningOff, Off }

    public enum DeviceState { Disconnected, Connecting, Connected, Limited }

    /// <summary>
    /// Only the first six flags are here; the real enum also has higher ones such as
    /// AuthenticatedSignedWrites and ExtendedProperties.
    /// </summary>
    [Flags]
    public enum CharacteristicPropertyType { Broadcast = 1, Read = 2, WriteWithoutResponse = 4, Write = 8, Notify = 16, Indicate = 32 }

    public enum ScanMode { Passive, LowPower, Balanced, LowLatency }

    public struct ConnectParameters
    {
        public ConnectParameters(bool autoConnect = false, bool forceBleTransport = false)
        {
            AutoConnect = autoConnect;
            ForceBleTransport = forceBleTransport;
        }

        public bool AutoConnect { get; }

        public bool ForceBleTransport { get; }
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IBluetoothLE
    {
        BluetoothState State { get; }

        IAdapter Adapter { get; }

        event EventHandler<BluetoothStateChangedArgs> StateChanged;
    }

    /// <summary>
    /// This IAdapter is trimmed; the real one also has members such as StopScanningForDevicesAsync,
    /// DiscoveredDevices and ConnectedDevices.
    /// </summary>
    public interface IAdapter
    {
        bool IsScanning { get; }

        ScanMode ScanMode { get; set; }

        int ScanTimeout { get; set; }

        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        event EventHandler<DeviceEventArgs> DeviceConnected;
        event EventHandler<DeviceEventArgs> DeviceDisconnected;
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        event EventHandler ScanTimeoutElapsed;

        Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default);

        Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);

        Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);

        Task DisconnectDeviceAsync(IDevice device);

        IReadOnlyList<IDevice> GetKnownDevicesByIds(Guid[] ids);

        IReadOnlyList<IDevice> GetSystemConnectedOrPairedDevices(Guid[] services = null);
    }

    /// <summary>
    /// The real IDevice also has members such as Rssi and AdvertisementRecords, which are not here.
    /// </summary>
    public interface IDevice : IDisposable
    {
        Guid Id { get; }

        string Name { get; }

        DeviceState State { get; }

        Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default);
    }

    public interface IService : IDisposable
    {
        IDevice Device { get; }

        Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync();
    }

    /// <summary>
    /// The real ICharacteristic also has Uuid, ReadAsync and StopUpdatesAsync, and none of them
    /// exist in this stub.
    /// </summary>
    public interface ICharacteristic
    {
        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        bool CanUpdate { get; }

        bool CanWrite { get; }

        CharacteristicPropertyType Properties { get; }

        IService Service { get; }

        byte[] Value { get; }

        Task StartUpdatesAsync(CancellationToken cancellationToken = default);

        Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default);
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    using Plugin.BLE.Abstractions.Contracts;

    public class BluetoothStateChangedArgs : System.EventArgs
    {
        public BluetoothStateChangedArgs(BluetoothState oldState, BluetoothState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public BluetoothState OldState { get; }

        public BluetoothState NewState { get; }
    }

    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class DeviceErrorEventArgs : DeviceEventArgs
    {
        public string ErrorMessage { get; set; }
    }

    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public CharacteristicUpdatedEventArgs(ICharacteristic characteristic) => Characteristic = characteristic;

        public ICharacteristic Characteristic { get; }
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(Guid deviceId, string deviceName, string message) : base(message)
        {
            DeviceId = deviceId;
            DeviceName = deviceName;
        }

        public Guid DeviceId { get; }

        public string DeviceName { get; }
    }
}

namespace Plugin.BLE.Abstractions.Extensions
{
    public static class ByteArrayExtensions
    {
        // "03-00-0A": each byte as two hex digits, joined by '-'
        public static string ToHexString(this byte[] bytes) => bytes == null ? string.Empty : BitConverter.ToString(bytes);
    }
}
