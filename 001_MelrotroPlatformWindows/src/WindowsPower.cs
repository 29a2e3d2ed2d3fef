using System.Runtime.Versioning;
using Windows.System.Power;

namespace Melrotro.Platform.Windows;

/// <summary>
/// Battery state from the system's PowerManager. Percent is null without a battery, Charging is the
/// battery taking charge (a full battery on the plug is idle), and Low is battery saver being on.
/// Changed is raised on a system thread pool thread; the subscriber marshals.
/// </summary>
[SupportedOSPlatform("windows10.0.19041.0")]
internal sealed class WindowsPower : IPowerSource, IDisposable
{
    public event EventHandler<PowerState>? Changed;

    public WindowsPower()
    {
        PowerManager.BatteryStatusChanged += OnChanged;
        PowerManager.RemainingChargePercentChanged += OnChanged;
        PowerManager.EnergySaverStatusChanged += OnChanged;
    }

    public PowerState Current
    {
        get
        {
            var battery = PowerManager.BatteryStatus;
            return new PowerState(
                battery == BatteryStatus.NotPresent ? null : PowerManager.RemainingChargePercent,
                battery == BatteryStatus.Charging,
                PowerManager.EnergySaverStatus == EnergySaverStatus.On);
        }
    }

    public void Dispose()
    {
        PowerManager.BatteryStatusChanged -= OnChanged;
        PowerManager.RemainingChargePercentChanged -= OnChanged;
        PowerManager.EnergySaverStatusChanged -= OnChanged;
    }

    private void OnChanged(object? sender, object e) => Changed?.Invoke(this, Current);
}
