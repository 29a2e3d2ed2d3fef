using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Melrotro.Platform.Windows;

/// <summary>
/// Brightness of each monitor over DDC/CI through dxva2's physical monitors. A display id is the
/// GDI device name of its display monitor and the physical monitor's index under it, e.g.
/// <c>\\.\DISPLAY2#0</c>. Levels run 0 to 1 across the range the monitor reports. Every call
/// enumerates afresh and releases the handles it opened; DDC answers are slow, so each call takes a
/// moment per monitor.
/// </summary>
[SupportedOSPlatform("windows10.0.19041.0")]
internal sealed class WindowsBrightness : IBrightness
{
    /// <summary>A monitor that does not answer DDC/CI is listed with a null level.</summary>
    public IReadOnlyList<DisplayBrightness> Displays()
    {
        var found = new List<DisplayBrightness>();
        Each((id, name, handle) =>
        {
            // DDC/CI reaches only external monitors.
            found.Add(new DisplayBrightness(id, name, false, Read(handle) is var (minimum, current, maximum)
                ? (double)(current - minimum) / (maximum - minimum) : null));
            return false;
        });
        return found;
    }

    public bool Apply(string displayId, double level)
    {
        bool applied = false;
        Each((id, _, handle) =>
        {
            if (id != displayId) return false;
            applied = Read(handle) is var (minimum, _, maximum)
                && Native.SetMonitorBrightness(handle, minimum + (uint)Math.Round(Math.Clamp(level, 0, 1) * (maximum - minimum)));
            return true;
        });
        return applied;
    }

    /// <summary>The monitor's range and level, or null when it does not answer or has no range.</summary>
    private static (uint Minimum, uint Current, uint Maximum)? Read(nint handle) =>
        Native.GetMonitorBrightness(handle, out uint minimum, out uint current, out uint maximum) && maximum > minimum
            ? (minimum, Math.Clamp(current, minimum, maximum), maximum)
            : null;

    /// <summary>
    /// Calls <paramref name="visit"/> with the id, name and handle of each physical monitor until it
    /// returns true; the handles are valid only during the call.
    /// </summary>
    private static void Each(Func<string, string, nint, bool> visit)
    {
        var monitors = new List<nint>();
        Native.EnumDisplayMonitors(0, 0, (monitor, _, _, _) =>
        {
            monitors.Add(monitor);
            return true;
        }, 0);
        foreach (nint monitor in monitors)
        {
            var info = new Native.MonitorInfoEx { CbSize = (uint)Marshal.SizeOf<Native.MonitorInfoEx>() };
            if (!Native.GetMonitorInfo(monitor, ref info)
                || !Native.GetNumberOfPhysicalMonitorsFromHMONITOR(monitor, out uint count) || count == 0)
                continue;
            var physical = new Native.PhysicalMonitor[count];
            if (!Native.GetPhysicalMonitorsFromHMONITOR(monitor, count, physical)) continue;
            try
            {
                for (int index = 0; index < physical.Length; index++)
                {
                    // A monitor without a description is named by its device.
                    string name = string.IsNullOrWhiteSpace(physical[index].Description) ? info.Device : physical[index].Description;
                    if (visit($"{info.Device}#{index}", name, physical[index].Handle)) return;
                }
            }
            finally
            {
                Native.DestroyPhysicalMonitors(count, physical);
            }
        }
    }
}
