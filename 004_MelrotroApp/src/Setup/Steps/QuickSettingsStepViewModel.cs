/*
 * Exposes three setup toggles backed by the settings snapshot. The constructor assigns the fields
 * rather than the properties, so the change hooks do not fire and nothing is written on load. Each
 * hook rewrites only its own part of the settings. The login toggle also updates the platform
 * login item, after the settings write, which is the reverse of the order used in the permissions
 * step.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Melrotro.App.ViewModels;
using Melrotro.Core.Settings;
using Melrotro.Platform;

namespace Melrotro.App.Setup.Steps;

public sealed partial class QuickSettingsStepViewModel : ObservableBase
{
    private readonly NotchServices services;

    [ObservableProperty]
    private bool launchAtLogin;

    [ObservableProperty]
    private bool openOnHover;

    [ObservableProperty]
    private bool foldForFullscreen;

    public QuickSettingsStepViewModel(NotchServices services)
    {
        this.services = services;
        AppSettings settings = services.Settings.Snapshot;
        launchAtLogin = settings.LaunchAtLogin;
        // Only Hover counts as on; any other stored trigger shows as off.
        openOnHover = settings.Appearance.OpenTrigger == NotchOpenTrigger.Hover;
        foldForFullscreen = settings.Appearance.FoldForFullscreen;
    }

    partial void OnLaunchAtLoginChanged(bool value)
    {
        services.Settings.Update(settings => settings with { LaunchAtLogin = value });
        services.Platform.LoginItem.SetEnabled(value);
    }

    partial void OnOpenOnHoverChanged(bool value)
    {
        services.Settings.Update(
            settings => settings with
            {
                Appearance = settings.Appearance with
                {
                    OpenTrigger = value ? NotchOpenTrigger.Hover : NotchOpenTrigger.Click,
                },
            });
    }

    partial void OnFoldForFullscreenChanged(bool value)
    {
        services.Settings.Update(
            settings => settings with
            {
                Appearance = settings.Appearance with { FoldForFullscreen = value },
            });
    }
}
