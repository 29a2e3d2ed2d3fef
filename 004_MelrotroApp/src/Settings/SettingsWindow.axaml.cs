/*
 * Avalonia window for settings whose internal constructor builds a shell view model used as both
 * binding context and navigation target.
 */
using Avalonia.Controls;
using Melrotro.App.Shell;
using Melrotro.Platform;

namespace Melrotro.App.Settings;

public sealed partial class SettingsWindow : Window
{
    public SettingsWindow()
    {
        InitializeComponent();
    }

    internal SettingsWindow(NotchServices services, WindowRegistry registry) : this()
    {
        ViewModel = new SettingsShellViewModel(services, registry);
        DataContext = ViewModel;
    }

    public SettingsShellViewModel? ViewModel { get; }

    public void NavigateTo(Melrotro.Core.Settings.SettingsPage page)
    {
        // Does nothing when the parameterless constructor was used, because ViewModel then stays
        // null.
        ViewModel?.NavigateTo(page);
    }
}
