// Stands in for Plugin.BLE's contracts (Plugin.BLE.Abstractions.Contracts), ConnectParameters
// (Plugin.BLE.Abstractions) and DeviceEventArgs (Plugin.BLE.Abstractions.EventArgs) as PrinterHelperBT calls them.
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.Contracts
{
    /// <summary>
    /// The Bluetooth LE adapter: scans for devices and connects to them.
    /// </summary>
    public interface IAdapter
    {
        /// <summary>Longest time a scan runs, in milliseconds.</summary>
        int ScanTimeout { get; set; }

        event EventHandler<DeviceEventArgs>? DeviceDiscovered;

        /// <summary>
        /// Scans until every device in range has been reported, the timeout passes or the token is
        /// cancelled. The app passes no filters, so none is applied.
        /// </summary>
        Task StartScanningForDevicesAsync(Guid[]? serviceUuids, Func<IDevice, bool>? deviceFilter, bool allowDuplicatesKey, CancellationToken cancellationToken);

        IReadOnlyList<IDevice> GetSystemConnectedOrPairedDevices();

        Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters);

        Task DisconnectDeviceAsync(IDevice device);
    }

    /// <summary>
    /// A Bluetooth LE device found by a scan.
    /// </summary>
    public interface IDevice
    {
        string? Name { get; }

        /// <summary>Asks for an MTU and returns the one agreed with the device.</summary>
        Task<int> RequestMtuAsync(int requestValue, CancellationToken cancellationToken);

        Task<IReadOnlyList<IService>> GetServicesAsync();
    }

    /// <summary>
    /// A GATT service of a device.
    /// </summary>
    public interface IService
    {
        Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync();
    }

    /// <summary>
    /// A GATT characteristic of a service.
    /// </summary>
    public interface ICharacteristic
    {
        bool CanWrite { get; }

        /// <summary>Writes one value; it must fit into the device's MTU less the 3-byte header.</summary>
        Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken);
    }
}

namespace Plugin.BLE.Abstractions
{
    /// <summary>
    /// Options for a connection; the simulated printers connect alike whatever they say.
    /// </summary>
    public sealed record ConnectParameters(bool AutoConnect, bool ForceBleTransport);
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    using Plugin.BLE.Abstractions.Contracts;

    /// <summary>
    /// Data of a device event.
    /// </summary>
    public sealed class DeviceEventArgs : global::System.EventArgs
    {
        public DeviceEventArgs(IDevice device)
        {
            Device = device;
        }

        public IDevice Device { get; }
    }
}
