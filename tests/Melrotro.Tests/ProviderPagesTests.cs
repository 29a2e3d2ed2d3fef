using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Melrotro.App.Settings;
using Melrotro.App.Settings.Pages;
using Melrotro.App.Shell;
using Melrotro.Core.License;
using Melrotro.Core.Settings;
using Melrotro.Platform;
using Xunit;

namespace Melrotro.Tests;

/// Accounts, provider, endpoint, notification and licence pages, clicked in the Settings window
/// that WindowRegistry builds over the app's services.
public sealed class ProviderPagesTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temp home, so settings.json from one test never leaks into
    /// another.
    /// </summary>
    readonly string home = Path.Combine(Path.GetTempPath(), "melrotro-pages-" + Guid.NewGuid().ToString("N"));
    NotchServices services = null!;
    SettingsWindow window = null!;

    DesktopPlatform Platform() => new(new DesktopFolders(home, Path.Combine(home, "data")));

    /// <summary>
    /// Without own services, the whole app is launched and the page runs over the services taken
    /// from the notch canvas host.
    /// </summary>
    void Open(SettingsPage page, NotchServices? own = null)
    {
        services = own ?? ((Melrotro.App.App)Application.Current!).Launch(Platform()).Canvas.Host!.Services;
        window = new SettingsWindow(services, new WindowRegistry(services));
        window.NavigateTo(page);
        window.Show();
        Settle();
    }

    public void Dispose()
    {
        window?.Close();
        // IOException is swallowed so that a folder still in use never fails a test that passed.
        try { Directory.Delete(home, true); } catch (IOException) { }
    }

    void Settle()
    {
        // One pass can queue more work, such as jobs scheduling layout and layout scheduling a
        // render, so five rounds let the window settle.
        for (var i = 0; i < 5; i++)
        {
            Dispatcher.UIThread.RunJobs();
            AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        }
    }

    /// <summary>
    /// Centre of the control in window coordinates, which is where headless mouse input is
    /// delivered.
    /// </summary>
    Point Center(Control control) => control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;

    void Click(Control control)
    {
        // Scrolled into view first, because a control outside the visible area would put the click
        // outside the window.
        control.BringIntoView();
        Settle();
        var at = Center(control);
        window.MouseDown(at, MouseButton.Left);
        window.MouseUp(at, MouseButton.Left);
        Settle();
    }

    void Type(TextBox box, string text)
    {
        box.Focus();
        // SelectAll makes the typed text replace the box's content instead of adding to it.
        box.SelectAll();
        window.KeyTextInput(text);
        Settle();
    }

    /// <summary>
    /// Only effectively visible visuals count, so hidden or collapsed content never satisfies First
    /// or Single.
    /// </summary>
    IEnumerable<T> All<T>() where T : Visual => window.GetVisualDescendants().OfType<T>().Where(c => c.IsEffectivelyVisible);
    Button Button(string text) => All<Button>().First(b => Equals(b.Content, text));
    T Of<T>(object row) where T : Control => All<T>().First(c => c.DataContext == row);
    AccountsPageViewModel.AccountRow Row(string id) => ((AccountsPageViewModel)window.ViewModel!.Selected!.Content).Connected.Single(r => r.Id == id);
    string SettingsJson => File.ReadAllText(Path.Combine(home, "data", "settings.json"));

    [AvaloniaFact]
    public void Dragging_an_account_by_its_handle_changes_the_stored_order()
    {
        Open(SettingsPage.Accounts);
        // Drags codex's handle by exactly the gap to claude's handle, landing it in claude's slot.
        // The stored enabled order must then start with codex.
        var handle = All<Border>().Single(b => b.Tag is "drag-handle" && b.DataContext == Row("codex"));
        var from = Center(handle);
        var step = Center(All<Border>().Single(b => b.Tag is "drag-handle" && b.DataContext == Row("claude"))).Y - from.Y;
        window.MouseDown(from, MouseButton.Left);
        window.MouseMove(from + new Point(0, step), RawInputModifiers.LeftMouseButton);
        window.MouseUp(from + new Point(0, step), MouseButton.Left);
        Settle();
        Assert.Equal(["codex", "claude"], services.Settings.Accounts.Where(a => a.Enabled).Select(a => a.Id).Take(2));
    }

    [AvaloniaFact]
    public void A_nickname_saved_in_the_dialog_shows_on_the_row_and_muting_is_stored()
    {
        Open(SettingsPage.Accounts);
        Click(All<Button>().First(b => b.Command == Row("claude").RenameCommand));
        var page = (AccountsPageViewModel)window.ViewModel!.Selected!.Content;
        Type(All<TextBox>().Single(b => b.DataContext == page), "Work");
        Click(Button(page.SaveTitle));
        Assert.Equal("Work", Row("claude").Title);
        Assert.Contains(All<TextBlock>(), t => t.Text == "Work");
        Click(All<Button>().First(b => b.Command == Row("claude").MuteCommand));
        Assert.True(services.Settings.IsMuted("claude"));
        Assert.Contains("\"Work\"", SettingsJson);
    }

    [AvaloniaFact]
    public void A_ticked_peak_day_and_restoring_defaults_reach_the_store()
    {
        Open(SettingsPage.Deepseek);
        var days = services.Settings.Snapshot.DeepSeek.PeakDays;
        // The Saturday box, stored as day 7. Restore must bring back exactly the list read before
        // the click.
        Click(All<CheckBox>().Single(c => Equals(c.Content, "Sáb")));
        Assert.Contains(7, services.Settings.Snapshot.DeepSeek.PeakDays);
        Click(Button(((DeepSeekPageViewModel)window.ViewModel!.Selected!.Content).RestoreTitle));
        Assert.Equal(days, services.Settings.Snapshot.DeepSeek.PeakDays);
    }

    [AvaloniaFact]
    public void Switching_Ollama_on_turns_its_account_row_on()
    {
        Open(SettingsPage.Ollama);
        Click(All<ToggleSwitch>().First());
        Assert.True(services.Settings.Snapshot.Ollama.Enabled);
        Assert.True(services.Settings.IsEnabled("ollama-local"));
    }

    [AvaloniaFact]
    public void LM_Studio_switch_and_address_are_stored()
    {
        Open(SettingsPage.LmStudio);
        Click(All<ToggleSwitch>().First());
        Type(All<TextBox>().First(b => b.DataContext is LmStudioPageViewModel), "http://127.0.0.1:4321");
        Assert.True(services.Settings.IsEnabled("lmstudio"));
        Assert.Equal("http://127.0.0.1:4321", services.Settings.Snapshot.LmStudio.Address);
    }

    [AvaloniaFact]
    public void An_endpoint_added_from_a_template_can_be_switched_off_and_removed()
    {
        Open(SettingsPage.Endpoints);
        var page = (EndpointsPageViewModel)window.ViewModel!.Selected!.Content;
        Click(Button("vLLM"));
        Click(All<Button>().Last(b => b.Command == page.AddCommand));
        Assert.Equal("http://127.0.0.1:8000/v1", services.Settings.Snapshot.Endpoints.Single().Address);
        Click(Of<ToggleSwitch>(page.Endpoints.Single()));
        Assert.False(services.Settings.Snapshot.Endpoints.Single().Enabled);
        Click(All<Button>().Single(b => b.Command == page.Endpoints.Single().RemoveCommand));
        Assert.Empty(services.Settings.Snapshot.Endpoints);
    }

    [AvaloniaFact]
    public void The_notifications_page_opens_and_stores_the_peek_length_and_limit_switch()
    {
        Open(SettingsPage.Notifications);
        var page = (NotificationsPageViewModel)window.ViewModel!.Selected!.Content;
        var weekly = page.WeeklyLimit;
        Click(Button(page.Peeks.Choices[2].Title));
        Click(All<ToggleSwitch>().Single(t => t.FindAncestorOfType<Melrotro.App.Controls.SettingsToggleRow>()?.Title == page.WeeklyLimitTitle));
        Assert.Equal(SessionPeek.Ten, services.Settings.Snapshot.Notifications.PeekSeconds);
        Assert.Equal(!weekly, services.Settings.Snapshot.Notifications.WeeklyLimit);
        // AccessLine must be non-empty and also rendered.
        Assert.Contains(All<TextBlock>(), t => t.Text == page.AccessLine && page.AccessLine.Length > 0);
    }

    [AvaloniaFact]
    public async Task The_license_page_shows_the_stand_ins_refusals()
    {
        var (server, prefix) = StandIn.Start();
        using var _ = server;
        using var http = new HttpClient();
        // Services are built directly over a LicenseHttpClient aimed at the local server from
        // StandIn, so the page's requests go there.
        using var own = NotchServices.Create(Platform(), false, [], new LicenseHttpClient(http, new Uri(prefix)));
        Open(SettingsPage.License, own);
        var language = services.Settings.Snapshot.Appearance.Language;
        var page = (LicensePageViewModel)window.ViewModel!.Selected!.Content;
        Type(All<TextBox>().First(b => b.DataContext == page), "ABCD-EFGH-JKLM-NPQR");
        Click(Button(page.ActivateTitle));
        // Activation is asynchronous, so this waits until Busy clears and a message is set.
        await Until(() => !page.Busy && page.StatusMessage.Length > 0);
        // The server does not know this key, so the page must show the NotFound wording in the
        // current language.
        Assert.Contains(All<TextBlock>(), t => t.Text == LicenseCopy.Validation(new LicenseValidation.Denied(LicenseDenial.NotFound), language));
        Click(Button(page.TrialTitle));
        // The same server refuses a trial as Invalid, and the licence must stay locked.
        await Until(() => page.StatusMessage == LicenseCopy.Trial(new TrialStatus.Invalid(), language));
        Assert.False(services.License.IsUnlocked);
        Assert.Contains(All<TextBlock>(), t => t.Text == page.StatusMessage);
    }

    async Task Until(Func<bool> done)
    {
        // Polls up to 100 times at 50 ms, about 5 s, and returns without failing. The assertions
        // that follow report a timeout.
        for (var i = 0; i < 100 && !done(); i++)
        {
            await Task.Delay(50);
            Settle();
        }
    }
}
