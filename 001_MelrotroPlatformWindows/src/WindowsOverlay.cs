using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Melrotro.Platform.Windows;

/// <summary>
/// The notch window's shape, stacking and input style through user32, and the global pointer and
/// foreground window the island reacts to. Every member is called on the UI thread.
/// </summary>
[SupportedOSPlatform("windows10.0.19041.0")]
internal sealed class WindowsOverlay : IOverlay
{
    private nint hwnd;
    private List<(int x, int y, int width, int height)> region = [];

    // GetCursorPos reads the pointer anywhere on the desktop.
    public bool HasGlobalPointer => true;

    /// <summary>The window starts without taking focus; a text field asks for input when pressed.</summary>
    public void Attach(nint windowHandle)
    {
        hwnd = windowHandle;
        SetAcceptsInput(false);
    }

    public void SetHitRegion(IReadOnlyList<(int x, int y, int width, int height)> rects)
    {
        // Called every animation frame; an unchanged shape is not handed to the OS again.
        if (hwnd == 0 || rects.SequenceEqual(region)) return;
        region = [.. rects];
        nint shape = Native.CreateRectRgn(0, 0, 0, 0);
        foreach (var (x, y, width, height) in rects)
        {
            nint rect = Native.CreateRectRgn(x, y, x + width, y + height);
            Native.CombineRgn(shape, shape, rect, Native.RgnOr);
            Native.DeleteObject(rect);
        }
        // The window owns the region once it is set.
        if (Native.SetWindowRgn(hwnd, shape, true) == 0) Native.DeleteObject(shape);
    }

    /// <summary>
    /// Physical pixels, as Avalonia makes the process per-monitor DPI aware; null while the desktop
    /// is locked or another secure desktop is up.
    /// </summary>
    public (int X, int Y)? CursorPixels() =>
        Native.GetCursorPos(out Native.Point point) ? (point.X, point.Y) : null;

    /// <summary>
    /// GetAsyncKeyState reads the physical buttons, so swapped buttons make the right one primary.
    /// </summary>
    public bool PrimaryButtonDown() =>
        Native.GetAsyncKeyState(Native.GetSystemMetrics(Native.SmSwapButton) != 0 ? Native.VkRButton : Native.VkLButton) < 0;

    /// <summary>
    /// The foreground window covers its whole monitor, taskbar included. The desktop itself covers
    /// it too and the island is not fullscreen, so neither counts.
    /// </summary>
    public bool ForegroundIsFullscreen()
    {
        nint foreground = Native.GetForegroundWindow();
        if (foreground == 0 || foreground == hwnd || IsDesktop(foreground)) return false;
        var info = new Native.MonitorInfoEx { CbSize = (uint)Marshal.SizeOf<Native.MonitorInfoEx>() };
        if (!Native.GetWindowRect(foreground, out Native.Rect window)
            || !Native.GetMonitorInfo(Native.MonitorFromWindow(foreground, Native.MonitorDefaultToNearest), ref info)) return false;
        var monitor = info.Monitor;
        return window.Left <= monitor.Left && window.Top <= monitor.Top
            && window.Right >= monitor.Right && window.Bottom >= monitor.Bottom;
    }

    public void BringToFront()
    {
        if (hwnd == 0) return;
        Native.SetWindowPos(hwnd, Native.HwndTopmost, 0, 0, 0, 0,
            Native.SwpNoMove | Native.SwpNoSize | Native.SwpNoActivate);
    }

    /// <summary>
    /// Without input the window is no-activate: clicks still reach the island, but they leave the
    /// focus with the app the user was in.
    /// </summary>
    public void SetAcceptsInput(bool accepts)
    {
        if (hwnd == 0) return;
        int style = Native.GetWindowLong(hwnd, Native.GwlExStyle);
        int updated = accepts ? style & ~Native.WsExNoActivate : style | Native.WsExNoActivate;
        if (updated != style) Native.SetWindowLong(hwnd, Native.GwlExStyle, updated);
    }

    // Progman and WorkerW are the shell's desktop windows behind the icons.
    private static bool IsDesktop(nint window)
    {
        var buffer = new char[16];
        var className = new string(buffer, 0, Native.GetClassName(window, buffer, buffer.Length));
        return className is "Progman" or "WorkerW";
    }
}
