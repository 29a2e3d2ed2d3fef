// Platform facts that exist only on some operating systems, shipped as inert implementations
// so every OS still presents the full interface. Where no meaningful answer exists
// off-platform, the answer is `Access.Unsupported`.

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Melrotro.Core.Clipboard;
using Melrotro.Core.Island;
using Melrotro.Core.Providers;
using Melrotro.Core.Support;

namespace Melrotro.Platform;

/// <summary>
/// Inert answers for every platform contract, so callers never null-check a missing feature. Each
/// property is one shared instance, built once when the type initializes, and holds no state.
/// </summary>
public static class Unsupported
{
    public static IScreens Screens { get; } = new NoScreens();
    public static IMediaSource Media { get; } = new NoMedia();
    public static IPowerSource Power { get; } = new NoPower();
    public static IBluetoothWatcher Bluetooth { get; } = new NoBluetooth();
    public static IAudioEndpoint Audio { get; } = new NoAudio();
    public static IBrightness Brightness { get; } = new NoBrightness();
    public static IMicMonitor Microphone { get; } = new NoMicrophone();
    public static INotificationReader Notifications { get; } = new NoNotifications();
    public static ICalendarSource Calendar { get; } = new NoCalendar();
    public static ICamera Camera { get; } = new NoCamera();
    public static ILocation Location { get; } = new NoLocation();
    public static IFocusState Focus { get; } = new NoFocus();
    public static ILoginItem LoginItem { get; } = new NoLoginItem();
    public static IFileThumbnails Thumbnails { get; } = new NoThumbnails();
    public static IToast Toast { get; } = new NoToast();
    public static IOverlay Overlay { get; } = new NoOverlay();
    public static IClipboardSource Clipboard { get; } = new NoClipboard();
    public static ICursorKeyring CursorKeyring { get; } = new NoCursorKeyring();

    private sealed class NoScreens : IScreens
    {
        /// <summary>
        /// Subscriptions are discarded, so handlers never run and nothing keeps a subscriber alive.
        /// </summary>
        public event EventHandler? Changed { add { } remove { } }
        public IReadOnlyList<ScreenInfo> All => Array.Empty<ScreenInfo>();
    }

    private sealed class NoMedia : IMediaSource
    {
        /// <summary>
        /// Never raised; Current stays null, so callers read that as nothing playing.
        /// </summary>
        public event EventHandler<NowPlaying?>? Changed { add { } remove { } }
        public NowPlaying? Current => null;
        /// <summary>
        /// Commands finish at once and do nothing, so awaiting callers never block or fault.
        /// </summary>
        public Task TogglePlayAsync() => Task.CompletedTask;
        public Task NextAsync() => Task.CompletedTask;
        public Task PreviousAsync() => Task.CompletedTask;
        public Task SeekAsync(double seconds) => Task.CompletedTask;
    }

    private sealed class NoPower : IPowerSource
    {
        public event EventHandler<PowerState>? Changed { add { } remove { } }
        // No power telemetry off-platform.
        public PowerState Current { get; } = new(null, false, false);
    }

    private sealed class NoBluetooth : IBluetoothWatcher
    {
        public event EventHandler<BluetoothDevice>? Connected { add { } remove { } }
    }

    private sealed class NoAudio : IAudioEndpoint
    {
        public event EventHandler? VolumeChanged { add { } remove { } }
        /// <summary>
        /// Volume reads as zero and unmuted; SetVolume ignores every level, so Volume never moves.
        /// </summary>
        public double Volume => 0;
        public bool Muted => false;
        public void SetVolume(double level) { }
    }

    private sealed class NoBrightness : IBrightness
    {
        public IReadOnlyList<DisplayBrightness> Displays() => Array.Empty<DisplayBrightness>();
        /// <summary>
        /// False on every display id, matching the contract's absent-backend case; Displays is
        /// empty anyway.
        /// </summary>
        public bool Apply(string displayId, double level) => false;
    }

    private sealed class NoMicrophone : IMicMonitor
    {
        public event EventHandler<MicSession?>? Changed { add { } remove { } }
        public MicSession? Current => null;
    }

    private sealed class NoNotifications : INotificationReader
    {
        public Access Access => Access.Unsupported;
        /// <summary>
        /// Asking for access never prompts and never upgrades beyond Unsupported.
        /// </summary>
        public Task<Access> RequestAccessAsync() => Task.FromResult(Access.Unsupported);
        public event EventHandler<InboxItem>? Received { add { } remove { } }
    }

    private sealed class NoCalendar : ICalendarSource
    {
        public Access Access => Access.Unsupported;
        public Task<Access> RequestAccessAsync() => Task.FromResult(Access.Unsupported);
        /// <summary>
        /// Any day, including one far off, yields an empty list rather than a fault.
        /// </summary>
        public Task<IReadOnlyList<CalendarEvent>> EventsAsync(
            DateOnly day, CancellationToken cancellationToken = default)
            => Task.FromResult<IReadOnlyList<CalendarEvent>>(Array.Empty<CalendarEvent>());
    }

    private sealed class NoCamera : ICamera
    {
        public IReadOnlyList<CameraChoice> Devices() => Array.Empty<CameraChoice>();
        public Task<Access> RequestAccessAsync() => Task.FromResult(Access.Unsupported);
    }

    private sealed class NoLocation : ILocation
    {
        public Access Access => Access.Unsupported;
        public Task<Coordinates?> ApproximateAsync(CancellationToken cancellationToken = default)
            => Task.FromResult<Coordinates?>(null);
    }

    private sealed class NoFocus : IFocusState
    {
        public event EventHandler<bool>? Changed { add { } remove { } }
        /// <summary>
        /// Null marks reading as unsupported, not focus off; the event never fires to change it.
        /// </summary>
        public bool? IsActive => null;
    }

    private sealed class NoLoginItem : ILoginItem
    {
        public bool IsEnabled => false;
        public void SetEnabled(bool enabled) { }
    }

    private sealed class NoThumbnails : IFileThumbnails
    {
        public Task<byte[]?> PngAsync(string path, int pixels, CancellationToken cancellationToken = default)
            => Task.FromResult<byte[]?>(null);
    }

    private sealed class NoToast : IToast
    {
        public void Show(string title, string body, string? sound = null) { }
    }

    private sealed class NoOverlay : IOverlay
    {
        /// <summary>
        /// With no global pointer, CursorPixels is null and PrimaryButtonDown false, so
        /// pointer-driven behavior stays idle.
        /// </summary>
        public bool HasGlobalPointer => false;
        public void Attach(nint windowHandle) { }
        /// <summary>
        /// The region is dropped; no OS window shape changes here.
        /// </summary>
        public void SetHitRegion(IReadOnlyList<(int x, int y, int width, int height)> rects) { }
        public (int X, int Y)? CursorPixels() => null;
        public bool PrimaryButtonDown() => false;
        public bool ForegroundIsFullscreen() => false;
        public void BringToFront() { }
        public void SetAcceptsInput(bool accepts) { }
    }

    // No clipboard to observe off-platform: one empty state.
    private sealed class NoClipboard : IClipboardSource
    {
        public event EventHandler<ClipboardEntry>? Captured { add { } remove { } }
        /// <summary>
        /// Restoring an entry completes without touching any clipboard.
        /// </summary>
        public Task RestoreAsync(ClipboardEntry entry) => Task.CompletedTask;
    }

    // No OS key store off-platform: always the generation path.
    private sealed class NoCursorKeyring : ICursorKeyring
    {
        /// <summary>
        /// Null on every call, so callers always take the generation path.
        /// </summary>
        public byte[]? GetKey() => null;
    }
}
