using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Melrotro.App.Setup;
using Melrotro.App.Shell;
using Melrotro.Core.Island;
using Melrotro.Core.License;
using Melrotro.Core.Settings;
using Melrotro.Platform;
using Xunit;

namespace Melrotro.Tests;

/// The first-run Setup window over a new data folder, and its licence step against the stand-in.
public sealed class SetupTests : IDisposable
{
    readonly string home = Path.Combine(Path.GetTempPath(), "melrotro-setup-" + Guid.NewGuid().ToString("N"));
    string Data => Path.Combine(home, "data");

    public void Dispose()
    {
        try { Directory.Delete(home, true); } catch (IOException) { }
    }

    static void Settle()
    {
        // Ten rounds, each ticking render before running jobs, so that step transitions finish
        // before the next query.
        for (var i = 0; i < 10; i++)
        {
            AvaloniaHeadlessPlatform.ForceRenderTimerTick();
            Dispatcher.UIThread.RunJobs();
        }
    }

    static T[] All<T>(Visual root) => root.GetVisualDescendants().OfType<T>().ToArray();

    static void Click(Button button)
    {
        // Input goes to the button's own window, because Setup is a separate window from the
        // notch.
        var window = (Window)TopLevel.GetTopLevel(button)!;
        var at = button.TranslatePoint(new Point(button.Bounds.Width / 2, button.Bounds.Height / 2), window)!.Value;
        window.MouseDown(at, MouseButton.Left);
        window.MouseUp(at, MouseButton.Left);
    }

    static async Task Until(Func<bool> done)
    {
        // Gives up silently after about 5 s, and the following assertions report it.
        for (var i = 0; i < 100 && !done(); i++) await Task.Delay(50);
    }

    [AvaloniaFact]
    public async Task Next_to_the_end_writes_the_choices_completes_the_welcome_and_the_intro_follows()
    {
        SetupWindow? setup = null;
        // The Setup window is made during launch, so it is caught on Loaded. The handler is
        // removed when the test ends.
        using var opened = Control.LoadedEvent.AddClassHandler<SetupWindow>((window, _) => setup = window);
        var notch = ((Melrotro.App.App)Application.Current!).Launch(new DesktopPlatform(new DesktopFolders(home, Data)));
        notch.Show();
        Settle();
        Assert.NotNull(setup);
        Assert.Contains(All<TextBlock>(setup!), t => t.Text == Melrotro.App.Setup.Steps.WelcomeStepViewModel.Greeting);
        var pages = 0;
        // The cap of 12 stops an endless loop if Next ever stops closing the window, while exactly
        // 9 pages are expected.
        while (setup!.IsVisible && pages < 12)
        {
            // Each step's choices flipped through its view: every live switch, every slider and list to its end.
            foreach (var toggle in All<ToggleSwitch>(setup).Where(t => t.IsEffectivelyEnabled)) toggle.IsChecked = !toggle.IsChecked;
            foreach (var slider in All<Slider>(setup)) slider.Value = slider.Maximum;
            foreach (var list in All<ComboBox>(setup)) list.SelectedIndex = list.ItemCount - 1;
            // Each step has one default button, the one that advances.
            Click(All<Button>(setup).Single(b => b.IsDefault));
            Settle();
            pages++;
        }
        Assert.Equal(9, pages);
        Assert.True(new JsonLicenseStorage(Data).Load()!.WelcomeCompleted);
        var settings = new JsonSettingsStorage(Data).Load()!;
        Assert.Equal((true, false, NotchOpenTrigger.Hover, false), (settings.LaunchAtLogin, settings.Appearance.FoldForFullscreen,
            settings.Appearance.OpenTrigger, settings.Island.Activities.NowPlaying));
        Assert.Equal((NotchSurface.Solid, NotchPreset.Large, AppIconPolicy.None), (settings.Appearance.Surface, settings.Appearance.Preset, settings.Appearance.IconPolicy));
        var state = notch.Canvas.Host!.State;
        // The intro begins asynchronously after Setup closes, so it is polled.
        await Until(() => state.Intro is not null);
        Assert.Equal(IntroStep.Hello, state.Intro);
        // Tutorial then finish must persist IntroSeen.
        state.ShowTutorial();
        state.FinishIntro();
        Assert.True(new JsonSettingsStorage(Data).Load()!.Island.IntroSeen);
    }

    [AvaloniaFact]
    public async Task The_license_step_shows_the_stand_ins_refusals()
    {
        var (server, prefix) = StandIn.Start();
        using var _ = server;
        using var http = new HttpClient();
        using var services = NotchServices.Create(new DesktopPlatform(new DesktopFolders(home, Data)), demo: false,
            license: new LicenseHttpClient(http, new Uri(prefix)));
        var setup = new SetupWindow(services, new WindowRegistry(services));
        setup.Show();
        // Jumps straight to the licence step at index 2.
        setup.ViewModel.CurrentIndex = 2;
        Settle();
        var language = services.Settings.Snapshot.Appearance.Language;
        // The status is the last text block inside the licence step view.
        var status = All<TextBlock>(All<Melrotro.App.Setup.StepViews.LicenseStepView>(setup).Single()).Last();
        All<TextBox>(setup)[0].Text = "ABCD-EFGH-JKLM-NPQR";
        // Buttons are matched by literal label, so this depends on the language that a fresh data
        // folder starts in.
        Click(All<Button>(setup).Single(b => b.Content as string == "Ativar"));
        var notFound = LicenseCopy.Validation(new LicenseValidation.Denied(LicenseDenial.NotFound), language);
        await Until(() => status.Text == notFound);
        Assert.Equal(notFound, status.Text);
        Click(All<Button>(setup).Single(b => b.Content as string == "Iniciar teste"));
        var refused = LicenseCopy.Trial(new TrialStatus.Invalid(), language);
        await Until(() => status.Text == refused);
        Assert.Equal(refused, status.Text);
        // Both refusals must leave neither a key nor a running trial.
        Assert.Null(services.License.LicenseKey);
        Assert.False(services.License.IsTrialRunning(DateTimeOffset.UtcNow));
    }
}
