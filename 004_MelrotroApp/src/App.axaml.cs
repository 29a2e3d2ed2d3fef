using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Melrotro.App.Notch;
using Melrotro.App.Settings;
using Melrotro.App.Shell;
using Melrotro.Core.Providers;
using Melrotro.Core.Settings;
using Melrotro.Platform;

namespace Melrotro.App;

public partial class App : Application
{
    NotchServices? services;
    NotchHost? host;
    TrayIconHost? tray;
    IPlatform? platform;
#if WINDOWS
    Melrotro.Platform.Windows.WindowsSystemCenter? system;
#endif

    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = Launch(CreatePlatform());
            desktop.Exit += (_, _) => Dispose();
        }
        base.OnFrameworkInitializationCompleted();
    }

    static IPlatform CreatePlatform()
    {
#if WINDOWS
        var windows = new Melrotro.Platform.Windows.WindowsPlatform();
        _ = windows.InitializeAsync();
        return windows;
#else
        return new DesktopPlatform();
#endif
    }

    /// <summary>
    /// Builds the app over a platform: the services, the secondary windows and tray, and the notch
    /// window with its host. Setup opens while the welcome is not completed.
    /// </summary>
    internal NotchWindow Launch(IPlatform platform)
    {
        this.platform = platform;
        services = NotchServices.Create(platform, demo: Environment.GetEnvironmentVariable("MELROTRO_DEMO") == "1",
            providers: [new ClaudeProvider(platform.Folders.Home)]);
        services.Start();
#if WINDOWS
        system = new Melrotro.Platform.Windows.WindowsSystemCenter(services.LiveKinds, services.Settings, platform);
#endif
        var registry = new WindowRegistry(services);
        tray = new TrayIconHost(registry, services);
        var window = new NotchWindow();
        // The icon policy's taskbar choice (Dock) is the notch window's button; the tray icon follows MenuBar.
        var store = services.Settings;
        void ShowInTaskbar() => window.ShowInTaskbar = store.Snapshot.Appearance.IconPolicy == AppIconPolicy.Dock;
        ShowInTaskbar();
        store.Changed += (_, _) => Avalonia.Threading.Dispatcher.UIThread.Post(ShowInTaskbar);
        host = new NotchHost(window, window.Canvas, window.Island, services,
            openSettings: () => registry.ShowSettings(),
            openAccounts: () => registry.ShowSettings(SettingsPage.Accounts));
        registry.DemoRequested += host.StartDemo;
        if (!services.License.WelcomeCompleted) registry.ShowSetup();
        _ = services.License.RevalidateAsync();
        _ = services.License.RefreshTrialAsync();
        AppUpdater.StartInBackground(services.Settings.Snapshot.AutoUpdate);
        return window;
    }

    void Dispose()
    {
        host?.Dispose();
        tray?.Dispose();
#if WINDOWS
        system?.Dispose();
#endif
        services?.Dispose();
        (platform as IDisposable)?.Dispose();
    }
}
