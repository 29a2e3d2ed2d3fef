using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;

namespace Melrotro.Platform.Windows;

/// <summary>
/// An invisible message-only window on a dedicated STA thread with its own message pump, receiving
/// clipboard-format notifications.
/// </summary>
[SupportedOSPlatform("windows10.0.19041.0")]
internal sealed class WindowsMessageSink : IDisposable
{
    private const string ClassName = "MelrotroMessageSink";

    private readonly Thread thread;
    private readonly ManualResetEventSlim ready = new(false);
    private readonly Native.WndProc wndProcDelegate;
    private nint hwnd;
    private volatile bool disposed;

    public event EventHandler? ClipboardChanged;

    /// <summary>
    /// The sink window handle.
    /// </summary>
    public nint Hwnd => hwnd;

    public WindowsMessageSink()
    {
        // Held in a field so the delegate outlives the function pointer handed to RegisterClassEx;
        // a collected delegate would crash the pump.
        wndProcDelegate = WndProc;
        thread = new Thread(Run) { IsBackground = true, Name = ClassName };
        // Must be set before Start; the apartment state cannot change once the thread runs.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait(); // returns once the window exists (or creation failed and hwnd stays 0)
    }

    public void Dispose()
    {
        if (disposed) return;
        disposed = true;
        if (hwnd != 0)
        {
            Native.RemoveClipboardFormatListener(hwnd);
            // Only the pump's own thread may destroy its window: WM_CLOSE makes DefWindowProc do it
            // there, and WM_DESTROY posts WM_QUIT so GetMessage returns 0 and the thread ends.
            Native.PostMessage(hwnd, Native.WmClose, 0, 0);
        }
        // Bounded wait: a stuck pump cannot hang disposal, and the thread is background so it will
        // not keep the process alive.
        thread.Join(TimeSpan.FromSeconds(2));
    }

    private void Run()
    {
        nint instance = Native.GetModuleHandle(null);
        var windowClass = new Native.WndClassEx
        {
            CbSize = (uint)Marshal.SizeOf<Native.WndClassEx>(),
            Style = Native.CsHRedraw | Native.CsVRedraw,
            WndProc = Marshal.GetFunctionPointerForDelegate(wndProcDelegate),
            Instance = instance,
            ClassName = ClassName,
        };
        Native.RegisterClassEx(ref windowClass);

        // HwndMessage as parent makes a message-only window: never shown, but it still receives
        // clipboard notifications.
        hwnd = Native.CreateWindowEx(0, ClassName, ClassName, 0, 0, 0, 0, 0, Native.HwndMessage, 0, instance, 0);
        if (hwnd != 0) Native.AddClipboardFormatListener(hwnd);
        // Set even on failure so the constructor never blocks forever.
        ready.Set();

        // GetMessage returns 0 on WM_QUIT and -1 on error; both end the loop.
        while (!disposed && Native.GetMessage(out Native.Msg message, 0, 0, 0) > 0)
        {
            Native.TranslateMessage(in message);
            Native.DispatchMessage(in message);
        }
    }

    private nint WndProc(nint windowHandle, uint message, nint wParam, nint lParam)
    {
        switch (message)
        {
            case Native.WmClipboardUpdate:
                ClipboardChanged?.Invoke(this, EventArgs.Empty);
                return 0;
            case Native.WmDestroy:
                Native.PostQuitMessage(0);
                return 0;
            default:
                return Native.DefWindowProc(windowHandle, message, wParam, lParam);
        }
    }
}
