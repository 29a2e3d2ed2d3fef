using System.Diagnostics;
using System.Globalization;
using Melrotro.Core.Activity;
using Melrotro.Core.Clipboard;
using Melrotro.Core.Island;
using Melrotro.Core.Providers;
using Melrotro.Core.Settings;

namespace Melrotro.Platform;

/// <summary>
/// The platform for any OS, from .NET's own APIs only; everything without such an API is
/// Unsupported.
/// </summary>
public class DesktopPlatform(IKnownFolders? folders = null) : IPlatform
{
    public virtual string Name => Environment.OSVersion.Platform.ToString();
    public IKnownFolders Folders { get; } = folders ?? new DesktopFolders();
    public IDeviceInfo Device { get; } = new DesktopDevice();
    public IScreens Screens => Unsupported.Screens;
    public virtual IMediaSource Media => Unsupported.Media;
    public virtual IPowerSource Power => Unsupported.Power;
    public virtual IBluetoothWatcher Bluetooth => Unsupported.Bluetooth;
    public virtual IAudioEndpoint Audio => Unsupported.Audio;
    public virtual IBrightness Brightness => Unsupported.Brightness;
    public virtual IMicMonitor Microphone => Unsupported.Microphone;
    public virtual INotificationReader Notifications => Unsupported.Notifications;
    public virtual ICalendarSource Calendar => Unsupported.Calendar;
    public virtual ICamera Camera => Unsupported.Camera;
    public virtual ISecretStore Secrets { get; } = new MemorySecrets();
    public ILocation Location => Unsupported.Location;
    public IFocusState Focus => Unsupported.Focus;
    public virtual ILoginItem LoginItem => Unsupported.LoginItem;
    public virtual IFileThumbnails Thumbnails => Unsupported.Thumbnails;
    public virtual IToast Toast => Unsupported.Toast;
    public IApps Apps { get; } = new DesktopApps();
    public virtual IOverlay Overlay => Unsupported.Overlay;
    public virtual IClipboardSource Clipboard => Unsupported.Clipboard;
    public ICursorKeyring CursorKeyring => Unsupported.CursorKeyring;
    public HttpClient Http { get; } = new();
}

/// <summary>The user's folders under one home, and the app's data folder beside the other apps'.</summary>
public sealed class DesktopFolders(string home, string data) : IKnownFolders
{
    public DesktopFolders() : this(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Melrotro")) { }

    public string Data => data;
    public string Home => home;
    public string Downloads => Path.Combine(home, "Downloads");
    public string? Screenshots => Path.Combine(home, "Pictures", "Screenshots") is var path && Directory.Exists(path) ? path : null;

    /// Cursor keeps its state beside the app's own data folder.
    public string? CursorState =>
        Path.Combine(Path.GetDirectoryName(data) ?? data, "Cursor", "User", "globalStorage", "state.vscdb") is var path
        && File.Exists(path) ? path : null;
}

sealed class DesktopDevice : IDeviceInfo
{
    /// No stable id comes from .NET; the licence falls back to its stored one.
    public string MachineId => "";
    public string Name => Environment.MachineName;
    public IReadOnlyList<string> PreferredLanguages => [CultureInfo.CurrentUICulture.Name];
}

/// <summary>Apps through the shell; shortcuts are the start menu's.</summary>
sealed class DesktopApps : IApps
{
    public CursorEditorPresence CursorPresence() => ProcessPresence.Cursor();

    public bool IsInstalled(SignInRoute.OpenApp app) => Find(app) is not null;

    public bool Open(SignInRoute.OpenApp app) => Find(app) is { } shortcut && Launch(shortcut);

    public void OpenUrl(Uri url) => Shell(url.ToString());

    public IReadOnlyList<LaunchShortcut> Shortcuts() =>
        new[] { Environment.SpecialFolder.StartMenu, Environment.SpecialFolder.CommonStartMenu }
            .Select(Environment.GetFolderPath)
            .Where(folder => folder.Length > 0 && Directory.Exists(folder))
            .SelectMany(folder => Directory.EnumerateFiles(folder, "*.lnk", SearchOption.AllDirectories))
            .Select(path => new LaunchShortcut(Path.GetFileNameWithoutExtension(path), path))
            .DistinctBy(shortcut => shortcut.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

    public bool Launch(LaunchShortcut shortcut) => shortcut.Target.Length > 0 && Shell(shortcut.Target);

    LaunchShortcut? Find(SignInRoute.OpenApp app) => LaunchShortcuts.Find(app.Name, [], Shortcuts());

    static bool Shell(string target)
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
            return true;
        }
        catch (Exception error) when (error is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            return false;
        }
    }
}
