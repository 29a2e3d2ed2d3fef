using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Melrotro.App.Controls;
using Melrotro.App.Settings;
using Melrotro.App.Settings.PageViews;
using Melrotro.App.Settings.Pages;
using Melrotro.App.Shell;
using Melrotro.Core.Island;
using Melrotro.Core.Settings;
using Melrotro.Platform;
using Xunit;

namespace Melrotro.Tests;

/// The Settings window as the registry builds it, over the services the start made.
public sealed class SettingsPagesTests : IDisposable
{
    /// <summary>
    /// Picked once per run. The module initializer reads it, so the environment variable and the
    /// update server share one address.
    /// </summary>
    static readonly string Api = StandIn.FreePrefix();

    /// MelrotroLinks reads MELROTRO_API once, so the stand-in's address is set before any test runs.
    [ModuleInitializer]
    internal static void PointAtStandIn() => Environment.SetEnvironmentVariable("MELROTRO_API", Api);

    readonly string home = Path.Combine(Path.GetTempPath(), "melrotro-settings-" + Guid.NewGuid().ToString("N"));
    NotchWindow notch = null!;
    WindowRegistry registry = null!;
    SettingsWindow window = null!;

    /// <summary>
    /// Read through the launched notch window, so pages act on the services that the app itself
    /// uses.
    /// </summary>
    NotchServices Services => notch.Canvas.Host!.Services;
    AppSettings Stored => Services.Settings.Snapshot;

    T Open<T>(SettingsPage page) where T : SettingsPageViewModel
    {
        notch = ((Melrotro.App.App)Application.Current!).Launch(new DesktopPlatform(new DesktopFolders(home, Path.Combine(home, "data"))));
        registry = new WindowRegistry(Services);
        window = new SettingsWindow(Services, registry);
        window.NavigateTo(page);
        window.Show();
        Settle();
        return (T)window.ViewModel!.Selected!.Content;
    }

    public void Dispose()
    {
        window?.Close();
        try { Directory.Delete(home, true); } catch (IOException) { }
    }

    void Settle()
    {
        // Runs queued jobs, then forces layout, so newly shown rows exist in the visual tree
        // before queries.
        Dispatcher.UIThread.RunJobs();
        window.UpdateLayout();
    }

    IEnumerable<T> All<T>() where T : Control => window.GetVisualDescendants().OfType<T>();

    void Click(Button button)
    {
        // Executes the bound command directly rather than clicking, so the button's position and
        // scrolling don't matter.
        button.Command!.Execute(button.CommandParameter);
        Settle();
    }

    void Flip(string title, bool on)
    {
        // Throws unless exactly one row has this title.
        All<SettingsToggleRow>().Single(row => row.Title == title).IsChecked = on;
        Settle();
    }

    [AvaloniaFact]
    public void Search_hides_rows_that_do_not_match_and_a_chosen_row_shows_its_page()
    {
        Open<GeneralPageViewModel>(SettingsPage.General);
        // Filtering on this word must leave exactly one sidebar row.
        All<TextBox>().Single(box => box.Classes.Contains("searchField")).Text = "Endpoints";
        Settle();
        var row = Assert.Single(All<Button>(), button => button.Classes.Contains("sidebarRow"));
        Click(row);
        Assert.Single(All<EndpointsPageView>());
    }

    [AvaloniaFact]
    public void General_saves_auto_update_and_its_demo_button_asks_the_registry()
    {
        var page = Open<GeneralPageViewModel>(SettingsPage.General);
        var asked = false;
        registry.DemoRequested += () => asked = true;
        Flip(page.AutoUpdateTitle, true);
        Click(All<Button>().Single(button => button.Content as string == page.ShowDemoTitle));
        Assert.True(Stored.AutoUpdate);
        Assert.True(asked);
    }

    [AvaloniaFact]
    public async Task The_update_check_names_the_newer_version_from_the_stand_in()
    {
        var page = Open<GeneralPageViewModel>(SettingsPage.General);
        var feed = Path.Combine(home, "updates.json");
        File.WriteAllText(feed, "{\"version\":\"9.9.9\"}");
        // Started after the page opens, on the address set at module start. The feed announces a
        // version that must be named.
        using var server = Melrotro.Stubs.LicenseServer.Start(Api, feed);
        Click(All<Button>().Single(button => button.Content as string == page.CheckNowTitle));
        // Waits up to about 5 s for Checking to clear, then settles once before reading text.
        for (var i = 0; i < 100 && page.Checking; i++) await Task.Delay(50);
        Settle();
        Assert.Contains(All<TextBlock>(), block => block.Text?.Contains("9.9.9") == true);
    }

    [AvaloniaFact]
    public void Appearance_saves_the_height_and_the_icon_policy_the_app_follows()
    {
        var page = Open<AppearancePageViewModel>(SettingsPage.Appearance);
        All<Slider>().Single(slider => slider.Name == "HeightSlider").Value = 30;
        var icons = All<SettingsSegment>().Single(segment => segment.ItemsSource == page.IconPolicies.Choices);
        // The first icon-policy choice is Dock. The taskbar and tray checks show that the app
        // follows the stored policy, not only that it stores it.
        Click(icons.GetVisualDescendants().OfType<Button>().First());
        Assert.Equal(30, Stored.Appearance.NotchHeight);
        Assert.Equal(AppIconPolicy.Dock, Stored.Appearance.IconPolicy);
        Assert.True(notch.ShowInTaskbar);
        Assert.False(TrayIcon.GetIcons(Application.Current!)![0].IsVisible);
    }

    [AvaloniaFact]
    public void Live_activities_save_the_bluetooth_switch()
    {
        var page = Open<LiveActivitiesPageViewModel>(SettingsPage.LiveActivities);
        Flip(page.BluetoothTitle, false);
        Assert.False(Stored.Island.Activities.Bluetooth);
    }

    [AvaloniaFact]
    public void Island_tabs_show_the_intro_again()
    {
        var page = Open<IslandTabsPageViewModel>(SettingsPage.IslandTabs);
        // IntroSeen is set first, so the button has something to reset.
        Services.Settings.Update(s => s with { Island = s.Island with { IntroSeen = true } });
        Click(All<Button>().Single(button => button.Content as string == page.IntroButton));
        Assert.False(Stored.Island.IntroSeen);
    }

    [AvaloniaFact]
    public void Widgets_save_a_widget_switched_off()
    {
        Open<WidgetsPageViewModel>(SettingsPage.HomeWidgets);
        All<ToggleSwitch>().Single(toggle => toggle.DataContext is WidgetsPageViewModel.WidgetRow { Widget: HomeWidget.Timer }).IsChecked = false;
        Settle();
        Assert.DoesNotContain(HomeWidget.Timer, Stored.Island.OpenWidgets);
    }

    [AvaloniaFact]
    public void Keys_and_displays_save_the_hud_switch()
    {
        var page = Open<KeysDisplaysPageViewModel>(SettingsPage.KeysDisplays);
        Flip(page.HudTitle, true);
        Assert.True(Stored.Island.ReplaceHUD);
    }
}
