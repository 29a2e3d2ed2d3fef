/*
 * Keeps at most one settings window and one setup window alive, creating each on first request and
 * reusing it afterwards. Every public action is posted to the Avalonia UI thread. Callers such as
 * tray menu handlers can therefore use it from any thread, and the field checks and assignments
 * all happen on that single thread. Each window's Closed handler clears its field, so the next
 * request builds a fresh window.
 */
using System;
using Avalonia.Threading;
using Melrotro.App.Settings;
using Melrotro.App.Setup;
using Melrotro.Core.Settings;
using Melrotro.Platform;

namespace Melrotro.App.Shell;

/// <summary>Owns the singleton secondary windows so tray/notch can open them.</summary>
public sealed class WindowRegistry
{
    private readonly NotchServices services;
    private SettingsWindow? settingsWindow;
    private SetupWindow? setupWindow;

    /// <summary>Raised on the UI thread when a demo was requested.</summary>
    public event Action? DemoRequested;

    public WindowRegistry(NotchServices services)
    {
        this.services = services;
    }

    /// <summary>Raises <see cref="DemoRequested"/> on the UI thread.</summary>
    public void RequestDemo() => Dispatcher.UIThread.Post(() => DemoRequested?.Invoke());

    public void ShowSettings(SettingsPage? page = null)
    {
        Dispatcher.UIThread.Post(() =>
        {
            // An open window is only brought forward. It changes page only when a page was passed
            // in; otherwise it stays on its current page.
            if (settingsWindow is not null)
            {
                settingsWindow.Activate();
                if (page is { } requested)
                {
                    settingsWindow.NavigateTo(requested);
                }

                return;
            }

            settingsWindow = new SettingsWindow(services, this);
            // Without this reset, a later request would try to activate a window that has already
            // closed.
            settingsWindow.Closed += (_, _) => settingsWindow = null;
            // A new window is pointed at the requested page before it is shown.
            if (page is { } target)
            {
                settingsWindow.NavigateTo(target);
            }

            settingsWindow.Show();
            settingsWindow.Activate();
        });
    }

    public void ShowSetup()
    {
        Dispatcher.UIThread.Post(() =>
        {
            if (setupWindow is not null)
            {
                setupWindow.Activate();
                return;
            }

            setupWindow = new SetupWindow(services, this);
            setupWindow.Closed += (_, _) => setupWindow = null;
            setupWindow.Show();
            setupWindow.Activate();
        });
    }

    public static void Quit() => Dispatcher.UIThread.Post(() =>
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is
            Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime lifetime)
        {
            // Shuts down only under the classic desktop lifetime; under any other lifetime the
            // posted action does nothing.
            lifetime.Shutdown();
        }
    });
}
