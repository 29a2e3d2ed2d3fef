/*
 * View model for the general settings page, covering startup launch, automatic updates, the demo,
 * the data folder and the credit link. Load copies the current settings snapshot into observable
 * properties. The change handlers write edits back through Update and apply them to the platform
 * or the updater, unless Suppressed is set. Commands open the demo, the data folder and the credit
 * link, and run a manual update check. Each user-facing text is passed as a Portuguese and English
 * pair.
 */
namespace Melrotro.App.Settings.Pages;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Melrotro.App.Controls;
using Melrotro.App.Shell;
using Melrotro.Core.License;
using Melrotro.Platform;

/// <summary>Startup, the demo and permissions.</summary>
public sealed partial class GeneralPageViewModel : SettingsPageViewModel
{
    /// <summary>
    /// When null, the ShowDemo command does nothing.
    /// </summary>
    private readonly WindowRegistry? registry;

    /// <summary>Creates the general page. The registry is optional.</summary>
    public GeneralPageViewModel(NotchServices services, WindowRegistry? registry = null)
        : base(services)
    {
        this.registry = registry;
        // Fills the observable properties from the stored settings when the page is constructed.
        Reload();
    }

    public override VectorMark? HeaderMark => VectorMark.Gear;

    public override string HeaderTint => "#8C8C8C";

    public override string HeaderTitle => Text("Geral", "General");

    public override string HeaderSubtitle => Text("Inicialização, como a ilha abre e permissões.", "Startup, how the island opens, and permissions.");

    public static string Version => SettingsShellViewModel.Version;

    public string LaunchTitle => Text("Abrir o Melrotro ao iniciar o Windows", "Open Melrotro at startup");

    public string AutoUpdateTitle => Text("Instalar atualizações automaticamente", "Install updates automatically");

    public string VersionNote => Text(
        "Versão %@. As atualizações são instaladas em segundo plano e valem na próxima vez que o Melrotro iniciar.",
        "Version %@. Updates install in the background and apply the next time Melrotro starts.", Version);

    public string CheckNowTitle => Text("Verificar agora", "Check now");

    public string DemoTitle => Text("Demonstração", "Demo");

    public string DemoNote => Text(
        "Abre o notch, passa por cada aba e termina com as boas-vindas.",
        "Opens the notch, walks through every tab and ends with a welcome.");

    public string ShowDemoTitle => Text("Mostrar demo", "Show Demo");

    public string DataFolderLabel => Text("Pasta de dados", "Data folder");

    public string OpenDataFolderLabel => Text("Abrir", "Open");

    public string CreditTitle => Text("App projetado e desenvolvido por", "App designed and developed by");

    public static string CreditHandle => "@appmaker";

    [ObservableProperty]
    private bool launchAtLogin;

    [ObservableProperty]
    private bool autoUpdate;

    [ObservableProperty]
    private string loginError = "";

    [ObservableProperty]
    private string updateMessage = "";

    [ObservableProperty]
    private bool checking;

    [ObservableProperty]
    private bool demoAvailable = true;

    [RelayCommand]
    private void ShowDemo() => registry?.RequestDemo();

    /// <summary>Opens the folder that holds settings.json and the stores, through the shell.</summary>
    [RelayCommand]
    private void OpenDataFolder() => Services.Platform.Apps.OpenUrl(new Uri(Services.Platform.Folders.Data));

    [RelayCommand]
    private void OpenCredit() => Services.Platform.Apps.OpenUrl(MelrotroLinks.Threads);

    [RelayCommand]
    private async Task CheckForUpdatesAsync()
    {
        // Re-entrancy guard: a second click while a check is running returns at once instead of
        // starting another check.
        if (Checking)
        {
            return;
        }

        Checking = true;
        // Clears the previous result so an old message doesn't stay visible during the new check.
        UpdateMessage = "";
        try
        {
            // ConfigureAwait(true) resumes on the captured context, so the property setters after
            // each await run there rather than on a pool thread.
            var result = await UpdateCheck.RunAsync(Version, Language).ConfigureAwait(true);
            UpdateMessage = result.Message;

            // Downloading is attempted only when the check found a newer version and the app runs
            // from an installed copy; otherwise the check's own message stays.
            if (result.NewerVersion is not null && AppUpdater.IsInstalled)
            {
                var version = await AppUpdater.DownloadAsync().ConfigureAwait(true);
                // A null version means nothing was downloaded, so the check's own message is kept.
                if (version is not null)
                {
                    UpdateMessage = Text(
                        "Versão %@ baixada. Ela vale na próxima vez que o Melrotro iniciar.",
                        "Version %@ downloaded. It applies the next time Melrotro starts.", version);
                }
            }
        }
        finally
        {
            // Runs even if the check or download throws, so the guard at the top can't block later
            // checks.
            Checking = false;
        }
    }

    protected override void Load()
    {
        var settings = Snapshot;
        LaunchAtLogin = settings.LaunchAtLogin;
        AutoUpdate = settings.AutoUpdate;
        // The demo is offered unless the notch visibility is Hidden.
        DemoAvailable = settings.Appearance.Visibility != Core.Settings.NotchVisibility.Hidden;
    }

    partial void OnLaunchAtLoginChanged(bool value)
    {
        // While Suppressed is set, the new value only updates the view and is neither saved nor
        // applied.
        if (Suppressed)
        {
            return;
        }

        // The setting is saved before the OS call. If that call fails, the stored value still
        // changes and only LoginError reports the failure.
        Update(settings => settings with { LaunchAtLogin = value });
        try
        {
            Services.Platform.LoginItem.SetEnabled(value);
            // Clears any error left by an earlier failed attempt.
            LoginError = "";
        }
        catch (Exception exception) when (exception is InvalidOperationException or UnauthorizedAccessException or IOException)
        {
            // Only these three exception types are caught; any other exception propagates out of
            // the handler.
            LoginError = Text("Não foi possível alterar a inicialização automática.", "Couldn't change the startup entry.");
        }
    }

    partial void OnAutoUpdateChanged(bool value)
    {
        if (Suppressed)
        {
            return;
        }

        // As with launch at login, the setting is stored first, then the background updater is
        // told the new value.
        Update(settings => settings with { AutoUpdate = value });
        AppUpdater.StartInBackground(value);
    }
}
