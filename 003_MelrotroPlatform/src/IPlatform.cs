using Melrotro.Core;
using Melrotro.Core.Activity;
using Melrotro.Core.Clipboard;
using Melrotro.Core.Island;
using Melrotro.Core.Providers;
using Melrotro.Core.Settings;
using Melrotro.Core.Support;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Melrotro.Platform;

/// <summary>
/// Well-known folder locations on this device.
/// </summary>
public interface IKnownFolders
{
    /// <summary>
    /// Melrotro's private state tree, kept apart from the user-owned folders below.
    /// </summary>
    string Data { get; }

    // User-owned standard locations. Native Save/Open panels get these exact system folders
    // as their proposed directory; `Data` remains Melrotro's private state tree.
    string Home { get; }
    /// <summary>
    /// Proposed directory for native Save and Open panels, not a place for private state.
    /// </summary>
    string Downloads { get; }

    /// <summary>
    /// Where screenshots land, or <c>null</c> when no existing directory can be determined.
    /// </summary>
    string? Screenshots { get; }

    /// <summary>
    /// The IDE's global key-value store per Cursor's userDataDir convention: macOS
    /// `~/Library/Application Support/Cursor/User/globalStorage/state.vscdb`, Windows
    /// `%APPDATA%\Cursor\User\globalStorage\state.vscdb`.
    /// </summary>
    string? CursorState { get; }
}

/// <summary>What this device reports about itself.</summary>
public interface IDeviceInfo
{
    /// <summary>
    /// The stable per-install identity. Never a credential — safe to copy into a bug report.
    /// </summary>
    string MachineId { get; }

    /// <summary>The device's local assigned name.</summary>
    string Name { get; }

    /// <summary>
    /// The user's preferred languages, most preferred first.
    /// </summary>
    IReadOnlyList<string> PreferredLanguages { get; }
}

/// <summary>
/// One entry point per OS; members without a native backend can hand out the inert implementations
/// from Unsupported.
/// </summary>
public interface IPlatform
{
    string Name { get; }
    IKnownFolders Folders { get; }
    IDeviceInfo Device { get; }
    IScreens Screens { get; }
    IMediaSource Media { get; }
    IPowerSource Power { get; }
    IBluetoothWatcher Bluetooth { get; }
    IAudioEndpoint Audio { get; }
    IBrightness Brightness { get; }
    IMicMonitor Microphone { get; }
    INotificationReader Notifications { get; }
    ICalendarSource Calendar { get; }
    ICamera Camera { get; }
    ISecretStore Secrets { get; }
    ILocation Location { get; }
    IFocusState Focus { get; }
    ILoginItem LoginItem { get; }
    IFileThumbnails Thumbnails { get; }
    IToast Toast { get; }
    IApps Apps { get; }
    IOverlay Overlay { get; }

    /// <summary>
    /// The launcher's clipboard source.
    /// </summary>
    IClipboardSource Clipboard { get; }

    /// <summary>
    /// The device-scoped key Cursor protects stored access tokens with, from the OS key store.
    /// <c>null</c> off-platform or while unavailable; the generation path then runs.
    /// </summary>
    ICursorKeyring CursorKeyring { get; }
    /// <summary>
    /// Shared client for every caller, so callers should not dispose it.
    /// </summary>
    HttpClient Http { get; }
}

/// <summary>
/// Queries and launches other apps; CursorPresence reads the process table afresh each time rather
/// than caching.
/// </summary>
public interface IApps
{
    /// <summary>
    /// Whether Cursor is running right now: fresh on every call, presence only.
    /// </summary>
    CursorEditorPresence CursorPresence();
    bool IsInstalled(SignInRoute.OpenApp app);
    bool Open(SignInRoute.OpenApp app);
    /// <summary>
    /// Handing the URL to the OS gives no success report, unlike Open and Launch.
    /// </summary>
    void OpenUrl(Uri url);

    /// <summary>
    /// A thin launcher registry — a small curated set resolved per platform.
    /// </summary>
    IReadOnlyList<LaunchShortcut> Shortcuts();

    /// <summary>Opens a shortcut and reports whether the open request succeeded.</summary>
    bool Launch(LaunchShortcut shortcut);
}

public interface IScreens
{
    /// <summary>
    /// Empty when no display can be enumerated; callers must cope with zero screens.
    /// </summary>
    IReadOnlyList<ScreenInfo> All { get; }

    /// <summary>
    /// Fires when the display set or its work-area geometry changes (hot-plug, arrangement,
    /// scaling). Implementations may fire spuriously; handlers re-enumerate.
    /// </summary>
    event EventHandler? Changed;
}

public interface IMediaSource
{
    NowPlaying? Current { get; }
    /// <summary>
    /// A null argument means nothing is playing now.
    /// </summary>
    event EventHandler<NowPlaying?>? Changed;
    Task TogglePlayAsync();
    Task NextAsync();
    Task PreviousAsync();
    /// <summary>
    /// Position in seconds to seek to.
    /// </summary>
    Task SeekAsync(double seconds);
}

public interface IPowerSource
{
    PowerState Current { get; }
    /// <summary>
    /// Raised with the full new state, not a delta.
    /// </summary>
    event EventHandler<PowerState>? Changed;
}

public interface IBluetoothWatcher
{
    event EventHandler<BluetoothDevice>? Connected;
}

public interface IAudioEndpoint
{
    double Volume { get; }
    bool Muted { get; }
    event EventHandler? VolumeChanged;
    /// <summary>
    /// Volume and Muted are re-read after VolumeChanged rather than assumed from the set call.
    /// </summary>
    void SetVolume(double level);
}

public interface IBrightness
{
    /// <summary>Each display with its current level.</summary>
    IReadOnlyList<DisplayBrightness> Displays();

    /// <summary>False when the display's backend is absent or refuses the write.</summary>
    bool Apply(string displayId, double level);
}

public interface IMicMonitor
{
    MicSession? Current { get; }
    /// <summary>
    /// Null means no active microphone session.
    /// </summary>
    event EventHandler<MicSession?>? Changed;
}

public interface INotificationReader
{
    /// <summary>
    /// Read before requesting; Unsupported means a request cannot succeed either.
    /// </summary>
    Access Access { get; }
    Task<Access> RequestAccessAsync();
    event EventHandler<InboxItem>? Received;
}

public interface ICamera
{
    /// <summary>
    /// Empty when no camera exists or none is visible.
    /// </summary>
    IReadOnlyList<CameraChoice> Devices();
    Task<Access> RequestAccessAsync();
}

public interface ILocation
{
    Access Access { get; }

    /// <summary>Null when denied or unavailable.</summary>
    Task<Coordinates?> ApproximateAsync(CancellationToken cancellationToken = default);
}

public interface IFocusState
{
    /// <summary>Null on platforms where reading is unsupported.</summary>
    bool? IsActive { get; }

    /// <summary>
    /// Carries the new state; where IsActive is null it may never fire.
    /// </summary>
    event EventHandler<bool>? Changed;
}

public interface ILoginItem
{
    bool IsEnabled { get; }
    /// <summary>
    /// Whether a change took effect is read back through IsEnabled.
    /// </summary>
    void SetEnabled(bool enabled);
}

public interface IFileThumbnails
{
    /// <summary>PNG bytes, or null when unavailable.</summary>
    Task<byte[]?> PngAsync(string path, int pixels, CancellationToken cancellationToken = default);
}

public interface IToast
{
    /// <param name="sound">Optional notification sound; ignored where unsupported.</param>
    void Show(string title, string body, string? sound = null);
}

public interface IOverlay
{
    /// <summary>
    /// Binds the overlay to the native window; the other members act on that window afterwards.
    /// </summary>
    void Attach(nint windowHandle);

    /// <summary>
    /// Reports whether the operating system can provide pointer samples outside Melrotro's own
    /// input stream.
    /// </summary>
    bool HasGlobalPointer { get; }

    /// <summary>
    /// The island's interactive pixel rects in window coordinates. The OS clips pointer events
    /// to this shape so the transparent gaps stay click-through.
    /// </summary>
    void SetHitRegion(IReadOnlyList<(int x, int y, int width, int height)> rects);

    /// <summary>The OS pointer in virtual-desktop pixels; null when unsupported.</summary>
    (int X, int Y)? CursorPixels();

    /// <summary>
    /// Whether the primary mouse button is held right now; false where unsupported.
    /// </summary>
    bool PrimaryButtonDown();

    /// <summary>
    /// Whether the foreground window is fullscreen; false on windowed geometry and where
    /// unsupported.
    /// </summary>
    bool ForegroundIsFullscreen();

    /// <summary>Restacks the island topmost without stealing focus.</summary>
    void BringToFront();

    /// <summary>
    /// Whether the island window accepts input.
    /// </summary>
    void SetAcceptsInput(bool accepts);
}

/// <summary>
/// Key-value secrets; Read gives null for a key with no value.
/// </summary>
public interface ISecretStore
{
    string? Read(string key);
    void Write(string key, string value);
    void Delete(string key);
}
