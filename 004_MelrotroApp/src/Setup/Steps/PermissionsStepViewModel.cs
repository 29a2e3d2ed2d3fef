/*
 * Mirrors the login-item state in a toggle. The field is seeded from the platform without firing
 * the change hook. Each later change is applied to the platform first and then recorded in
 * settings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Melrotro.App.ViewModels;
using Melrotro.Platform;

namespace Melrotro.App.Setup.Steps;

public sealed partial class PermissionsStepViewModel : ObservableBase
{
    private readonly NotchServices services;

    [ObservableProperty]
    private bool launchAtLogin;

    public PermissionsStepViewModel(NotchServices services)
    {
        this.services = services;
        launchAtLogin = services.Platform.LoginItem.IsEnabled;
    }

    partial void OnLaunchAtLoginChanged(bool value)
    {
        services.Platform.LoginItem.SetEnabled(value);
        services.Settings.Update(settings => settings with { LaunchAtLogin = value });
    }
}
