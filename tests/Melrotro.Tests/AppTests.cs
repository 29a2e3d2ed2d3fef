using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using Melrotro.App.Shell;
using Melrotro.Core.Island;
using Melrotro.Platform;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(Melrotro.Tests.TestApp))]

namespace Melrotro.Tests;

public static class TestApp
{
    /// <summary>
    /// Skia with UseHeadlessDrawing off makes real rendering run, which CaptureRenderedFrame relies
    /// on.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<Melrotro.App.App>()
        .UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}

/// The app as the start builds it, over a temporary home.
public sealed class AppTests : IDisposable
{
    /// <summary>
    /// Each test gets a fresh home, created by Start.
    /// </summary>
    readonly string home = Path.Combine(Path.GetTempPath(), "melrotro-app-" + Guid.NewGuid().ToString("N"));

    NotchWindow Start()
    {
        Directory.CreateDirectory(Path.Combine(home, "Downloads"));
        var platform = new DesktopPlatform(new DesktopFolders(home, Path.Combine(home, "data")));
        var window = ((Melrotro.App.App)Application.Current!).Launch(platform);
        window.Show();
        return window;
    }

    public void Dispose()
    {
        // DirectoryNotFoundException is an IOException, so a test that never called Start passes
        // too.
        try { Directory.Delete(home, true); } catch (IOException) { }
    }

    static void Settle(NotchWindow window, int frames = 30)
    {
        for (var i = 0; i < frames; i++)
        {
            // Each tick plus RunJobs advances one frame of animations and queued UI work.
            AvaloniaHeadlessPlatform.ForceRenderTimerTick();
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        }
        // The capture forces a full render pass over the settled state.
        window.CaptureRenderedFrame();
    }

    [AvaloniaFact]
    public void Every_tab_draws_on_the_open_island()
    {
        var window = Start();
        var state = window.Canvas.Host!.State;
        // Pinning keeps the island open while the tabs are switched.
        state.PinOpen();
        foreach (var tab in Enum.GetValues<IslandTab>())
        {
            state.SelectTab(tab, IslandTabExtensions.AllCases);
            Settle(window, 5);
            Assert.Equal(tab, state.Tab);
        }
    }

    [AvaloniaFact]
    public void A_click_on_the_pill_opens_the_island_and_a_tab_click_switches()
    {
        var window = Start();
        var host = window.Canvas.Host!;
        Settle(window);
        // The click lands at the top centre of the closed pill.
        window.MouseDown(new Point(window.Width / 2, 6), MouseButton.Left);
        window.MouseUp(new Point(window.Width / 2, 6), MouseButton.Left);
        Settle(window);
        Assert.True(host.State.IsOpen);
        // This scans a grid of x 0..1995 step 5 and y 0..57 step 3 for a point on a tab other than
        // the current one. First throws if none is found.
        var tab = Enumerable.Range(0, 400).SelectMany(x => Enumerable.Range(0, 20).Select(y => new Point(x * 5, y * 3)))
            .First(point => window.Canvas.HitsTab(point, out var hit) && hit != host.State.Tab);
        // The target is read before the click, since the click changes Tab.
        window.Canvas.HitsTab(tab, out var target);
        window.MouseDown(tab, MouseButton.Left);
        window.MouseUp(tab, MouseButton.Left);
        Assert.Equal(target, host.State.Tab);
    }

    [AvaloniaFact]
    public void The_tray_menu_offers_its_entries_and_opens_settings_and_setup()
    {
        var opened = new List<Window>();
        // Disposing the handler at the end stops it from recording windows opened by other tests.
        using var watch = Window.WindowOpenedEvent.AddClassHandler<Window>((opening, _) => opened.Add(opening));
        var window = Start();
        Settle(window, 3);
        // The first start opens Setup by itself; it is closed so the tray has to open it again.
        foreach (var setup in opened.OfType<Melrotro.App.Setup.SetupWindow>()) setup.Close();
        opened.Clear();
        var items = TrayIcon.GetIcons(Application.Current!)![0].Menu!.Items.OfType<NativeMenuItem>().Where(item => item is not NativeMenuItemSeparator).ToList();
        // Separators are left out; indexes 1 and 3 below are "Configurações" and "Mostrar setup".
        Assert.Equal(["Abrir Melrotro", "Configurações", "Atualizar", "Mostrar setup", "Encerrar"], items.Select(item => item.Header));
        ((INativeMenuItemExporterEventsImplBridge)items[1]).RaiseClicked();
        ((INativeMenuItemExporterEventsImplBridge)items[3]).RaiseClicked();
        Settle(window, 3);
        // Only these two windows open, in click order.
        Assert.Equal([typeof(Melrotro.App.Settings.SettingsWindow), typeof(Melrotro.App.Setup.SetupWindow)], opened.Select(opening => opening.GetType()));
    }

    [AvaloniaFact]
    public void A_todo_typed_into_the_task_field_lands_in_todos_json()
    {
        var window = Start();
        window.Canvas.Host!.State.SelectTab(IslandTab.Todos, IslandTabExtensions.AllCases);
        window.Canvas.Host.State.PinOpen();
        Settle(window);
        var field = window.FindControl<TextBox>("TaskField")!;
        Assert.True(field.IsVisible);
        field.Focus();
        window.KeyTextInput("Buy milk");
        window.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.None);
        // The file is read at once, so Enter must have written it by the time the key press
        // returns.
        Assert.Contains("Buy milk", File.ReadAllText(Path.Combine(home, "data", "todos.json")));
    }

    [AvaloniaFact]
    public async Task A_note_edited_is_saved_after_typing_stops_and_a_style_restyles_its_editor()
    {
        var window = Start();
        var host = window.Canvas.Host!;
        host.State.SelectTab(IslandTab.Notes, IslandTabExtensions.AllCases);
        host.State.PinOpen();
        Settle(window);
        var field = window.GetVisualDescendants().OfType<TextBox>().Single(box => box.Name == "NoteField");
        Assert.True(field.IsVisible);
        field.Focus();
        window.KeyTextInput("Call Ana");
        // The wait has to outlast the pause after typing that triggers the save.
        await Task.Delay(700);
        Assert.Contains("Call Ana", File.ReadAllText(Path.Combine(home, "data", "notes.json")));
        // Single holds because the typed note is the only one.
        host.Services.Notes.ToggleStyle(host.Services.Notes.Ordered().Single().Id, NoteStyle.Bold);
        Settle(window);
        Assert.Equal(Avalonia.Media.FontWeight.Bold, field.FontWeight);
    }

    [AvaloniaFact]
    public void A_started_timer_counts_down_on_the_closed_pill()
    {
        var window = Start();
        var host = window.Canvas.Host!;
        host.Clock.SetMinutes(5);
        host.Clock.Begin();
        Settle(window);
        Assert.False(host.State.IsOpen);
        Assert.IsType<LiveKind.Timer>(host.ActiveLive);
        // 5 minutes is 300 s; the 290 lower bound leaves room for the time spent settling.
        Assert.InRange(host.Clock.Left(host.Clock.Sessions[0]), 290, 300);
        Assert.Contains("\"Start\"", File.ReadAllText(Path.Combine(home, "data", "timers.json")), StringComparison.OrdinalIgnoreCase);
    }

    [AvaloniaFact]
    public async Task The_demo_walks_the_tabs_and_ends()
    {
        var window = Start();
        var host = window.Canvas.Host!;
        host.StartDemo();
        Assert.True(host.State.DemoRunning);
        // The 30 s cap makes a stuck demo fail rather than hang.
        var until = DateTime.UtcNow.AddSeconds(30);
        while (host.State.DemoRunning && DateTime.UtcNow < until)
        {
            await Task.Delay(100);
        }
        Assert.False(host.State.DemoRunning);
        Assert.False(host.State.IsOpen);
    }
}
