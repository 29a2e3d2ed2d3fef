using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Melrotro.Core.Island;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using WinRtDevice = Windows.Devices.Bluetooth.BluetoothDevice;

namespace Melrotro.Platform.Windows;

/// <summary>
/// A device watcher over connected classic Bluetooth devices. Devices found by the first enumeration
/// were connected before the start and are not announced; a device added after it has just
/// connected. Connected is raised on a pool thread.
/// </summary>
[SupportedOSPlatform("windows10.0.19041.0")]
internal sealed class WindowsBluetooth : IBluetoothWatcher, IDisposable
{
    private const string ContainerKey = "System.Devices.Aep.ContainerId";
    // DEVPKEY_Bluetooth_Battery: the percentage a hands-free device reports, kept on the device
    // nodes of its container rather than on the association endpoint the watcher sees.
    private const string BatteryKey = "{104EA319-6EE2-4701-BD47-8DDBF425BBE5} 2";

    private readonly DeviceWatcher watcher;
    private volatile bool enumerated;

    public event EventHandler<BluetoothDevice>? Connected;

    public WindowsBluetooth()
    {
        watcher = DeviceInformation.CreateWatcher(
            WinRtDevice.GetDeviceSelectorFromConnectionStatus(BluetoothConnectionStatus.Connected), [ContainerKey]);
        watcher.Added += OnAdded;
        // Without Updated and Removed handlers the watcher raises no Added events after enumeration.
        watcher.Updated += Ignore;
        watcher.Removed += Ignore;
        watcher.EnumerationCompleted += OnEnumerationCompleted;
        watcher.Start();
    }

    public void Dispose()
    {
        watcher.Added -= OnAdded;
        watcher.Updated -= Ignore;
        watcher.Removed -= Ignore;
        watcher.EnumerationCompleted -= OnEnumerationCompleted;
        if (watcher.Status is DeviceWatcherStatus.Started or DeviceWatcherStatus.EnumerationCompleted) watcher.Stop();
    }

    private void OnEnumerationCompleted(DeviceWatcher sender, object args) => enumerated = true;

    private void Ignore(DeviceWatcher sender, DeviceInformationUpdate args) { }

    private async void OnAdded(DeviceWatcher sender, DeviceInformation device)
    {
        if (!enumerated) return;
        try
        {
            // The class of device gives the kind when the name does not: major class in bits 8-12,
            // minor in bits 2-7.
            using WinRtDevice? classic = await WinRtDevice.FromIdAsync(device.Id);
            uint raw = classic?.ClassOfDevice.RawValue ?? 0;
            BluetoothKind kind = BluetoothKindExtensions.Classify(device.Name, (raw >> 8) & 0x1F, (raw >> 2) & 0x3F);
            Connected?.Invoke(this, new BluetoothDevice(device.Id, device.Name, await BatteryAsync(device), kind));
        }
        catch (Exception e) when (e is COMException or UnauthorizedAccessException or ArgumentException)
        {
            // A device that drops again while being read is not announced.
        }
    }

    /// <summary>The first battery level among the device nodes of the same container; null where none reports one.</summary>
    private static async Task<int?> BatteryAsync(DeviceInformation device)
    {
        if (device.Properties.TryGetValue(ContainerKey, out object? container) && container is Guid id)
        {
            var nodes = await DeviceInformation.FindAllAsync(
                $"System.Devices.ContainerId:=\"{{{id}}}\"", [BatteryKey], DeviceInformationKind.Device);
            foreach (DeviceInformation node in nodes)
            {
                if (node.Properties.TryGetValue(BatteryKey, out object? level) && level is byte percent) return percent;
            }
        }
        return null;
    }
}
