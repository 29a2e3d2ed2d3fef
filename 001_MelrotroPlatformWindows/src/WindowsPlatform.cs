using System.Runtime.Versioning;
using Melrotro.Core.Clipboard;
using Melrotro.Core.Island;

namespace Melrotro.Platform.Windows;

/// <summary>
/// The desktop platform with the Windows adapters in place of the Unsupported ones. Media reads
/// nothing until <see cref="InitializeAsync"/> has attached it to the system's sessions.
/// </summary>
[SupportedOSPlatform("windows10.0.19041.0")]
public sealed class WindowsPlatform : DesktopPlatform, IDisposable
{
    /// <summary>
    /// The disposable adapters are kept as typed fields so that Dispose can reach them. Those held
    /// only through properties are not disposed here.
    /// </summary>
    private readonly WindowsMedia media = new();
    private readonly WindowsMicrophone microphone = new();
    private readonly WindowsClipboard clipboard = new();
    private readonly WindowsNotifications notifications = new();
    private readonly WindowsBluetooth bluetooth = new();
    private readonly WindowsPower power = new();
    private readonly WindowsAudio audio = new();

    /// <summary>
    /// Secrets needs Folders, which the base constructor has set by the time this body runs.
    /// </summary>
    public WindowsPlatform(IKnownFolders? folders = null) : base(folders) =>
        Secrets = new WindowsSecrets(Folders.Data);

    public override string Name => "Windows";
    public override IMediaSource Media => media;
    public override IMicMonitor Microphone => microphone;
    public override ISecretStore Secrets { get; }
    public override IFileThumbnails Thumbnails { get; } = new WindowsThumbnails();
    public override IToast Toast { get; } = new WindowsToast();
    public override IClipboardSource Clipboard => clipboard;
    public override ICalendarSource Calendar { get; } = new WindowsCalendar();
    public override INotificationReader Notifications => notifications;
    public override ICamera Camera { get; } = new WindowsCamera();
    public override IBluetoothWatcher Bluetooth => bluetooth;
    public override IBrightness Brightness { get; } = new WindowsBrightness();
    public override IPowerSource Power => power;
    public override IAudioEndpoint Audio => audio;
    public override ILoginItem LoginItem { get; } = new WindowsLoginItem();
    public override IOverlay Overlay { get; } = new WindowsOverlay();

    /// <summary>
    /// Only media needs an asynchronous start.
    /// </summary>
    public Task InitializeAsync() => media.InitializeAsync();

    public void Dispose()
    {
        bluetooth.Dispose();
        notifications.Dispose();
        audio.Dispose();
        power.Dispose();
        clipboard.Dispose();
        microphone.Dispose();
        media.Dispose();
        // Http comes from the base platform and is released together with the adapters.
        Http.Dispose();
    }
}
