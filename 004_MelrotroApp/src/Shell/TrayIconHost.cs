/*
 * Places an icon in the system tray with a menu that opens the main window or settings, shows
 * setup, refreshes usage, or quits. Clicking the icon also opens the main window. Its visibility
 * follows the appearance icon policy: the icon is shown only when the policy is MenuBar. A
 * settings-change handler recomputes this on the UI thread, so the change applies without a
 * restart. Dispose hides the icon before releasing it.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform;
using Avalonia.Threading;
using Melrotro.Core.Settings;
using Melrotro.Platform;

namespace Melrotro.App.Shell;

/// <summary>System-tray icon with the quick-access menu.</summary>
public sealed class TrayIconHost : IDisposable
{
    private readonly WindowRegistry registry;
    private readonly NotchServices services;
    private readonly TrayIcon icon;

    public TrayIconHost(WindowRegistry registry, NotchServices services)
    {
        this.registry = registry;
        this.services = services;

        var menu = new NativeMenu();
        menu.Add(Item("Abrir Melrotro", OpenNotch));
        menu.Add(new NativeMenuItemSeparator());
        menu.Add(Item("Configurações", () => registry.ShowSettings()));
        menu.Add(Item("Atualizar", () => services.Usage.RefreshNow()));
        menu.Add(Item("Mostrar setup", () => registry.ShowSetup()));
        menu.Add(new NativeMenuItemSeparator());
        // Quit posts the shutdown to the UI thread, so a menu click returns before the app exits.
        menu.Add(Item("Encerrar", () => WindowRegistry.Quit()));

        icon = new TrayIcon
        {
            ToolTipText = "Melrotro",
            Icon = new WindowIcon(AssetLoader.Open(new Uri("avares://Melrotro/Assets/app-icon.ico"))),
            Menu = menu,
            IsVisible = InTray(),
        };
        // The icon policy's tray choice follows the setting at once; Dock is the notch window's.
        services.Settings.Changed += (_, _) => Dispatcher.UIThread.Post(() => icon.IsVisible = InTray());
        icon.Clicked += (_, _) => OpenNotch();
        // Registers the icon with the running application. This needs Application.Current to
        // exist, so construction must happen after the app has started.
        TrayIcon.SetIcons(Application.Current!, new TrayIcons { icon });
    }

    public void Dispose()
    {
        icon.IsVisible = false;
        icon.Dispose();
    }

    private bool InTray() => services.Settings.Snapshot.Appearance.IconPolicy == AppIconPolicy.MenuBar;

    /// <summary>
    /// Works only under the classic desktop lifetime and does nothing otherwise. Show brings back a
    /// hidden main window, and Activate then gives it focus.
    /// </summary>
    private static void OpenNotch()
    {
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
        {
            lifetime.MainWindow?.Show();
            lifetime.MainWindow?.Activate();
        }
    }

    /// <summary>
    /// Wraps a plain action as a menu item, ignoring the click event's arguments.
    /// </summary>
    private static NativeMenuItem Item(string header, Action action)
    {
        var item = new NativeMenuItem { Header = header };
        item.Click += (_, _) => action();
        return item;
    }
}
