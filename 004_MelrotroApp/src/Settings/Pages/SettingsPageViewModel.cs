using System;
using Avalonia.Threading;
using Melrotro.App.Controls;
using Melrotro.App.ViewModels;
using Melrotro.Core.Island;
using Melrotro.Core.Localization;
using Melrotro.Core.Settings;
using Melrotro.Platform;

namespace Melrotro.App.Settings.Pages;

/// <summary>
/// One section view, bound to the shared <see cref="NotchServices"/>. Settings repeat on
/// screen while a store push is applied (see <see cref="Reload"/>), so flipping another
/// control cannot write an older snapshot back over a newer choice.
/// </summary>
public abstract class SettingsPageViewModel : ObservableBase
{
    /// <summary>
    /// True only while Load runs inside Reload; the finally block clears it, so an exception in
    /// Load cannot leave later edits unsaved.
    /// </summary>
    private bool suppress;

    protected SettingsPageViewModel(NotchServices services)
    {
        Services = services;
        // Every store change reloads this page, including changes this page just made itself; the
        // suppress flag keeps that reload from writing again. Changed may fire off the UI thread,
        // and Load rebuilds bound collections, so the reload is posted to it.
        services.Settings.Changed += (_, _) => Dispatcher.UIThread.Post(Reload);
    }

    public abstract string HeaderTitle { get; }
    public abstract string HeaderSubtitle { get; }

    /// <summary>
    /// The section's own glyph and colour for the header panel above its pages — one of
    /// the `VectorMark`s the notch draws, so the settings window carries the same marks
    /// the notch does. `Null` until a section is given one; the panel then holds the
    /// section's colour with its title alone.
    /// </summary>
    public virtual VectorMark? HeaderMark => null;

    /// <summary>The header mark's colour as an `#RRGGBB` hex.</summary>
    public virtual string HeaderTint => "#8E8E93";

    public NotchServices Services { get; }
    /// <summary>
    /// Read on every access rather than cached, so each edit applies to the newest snapshot rather
    /// than one taken when the page was built.
    /// </summary>
    protected AppSettings Snapshot => Services.Settings.Snapshot;
    protected AppLanguage Language => Snapshot.Appearance.Language;
    protected bool Suppressed => suppress;

    protected string Text(string portuguese, string english) => Copy.Text(portuguese, english, Language);
    protected string Text(string portuguese, string english, params string[] filling) => Copy.Text(portuguese, english, Language, filling);

    protected abstract void Load();

    protected void Reload()
    {
        suppress = true;
        try { Load(); }
        finally { suppress = false; }
    }

    /// <summary>
    /// change receives the store's current settings and must return the whole new AppSettings;
    /// while suppressed it is dropped without being called.
    /// </summary>
    protected void Update(Func<AppSettings, AppSettings> change)
    {
        if (!suppress) Services.Settings.Update(change);
    }

    /// <summary>Each group is its own record in <see cref="AppSettings"/>, so a page edits one by name.</summary>
    protected void Appearance(Func<AppearanceSettings, AppearanceSettings> change)
        => Update(settings => settings with { Appearance = change(settings.Appearance) });

    protected void Island(Func<IslandSettings, IslandSettings> change)
        => Update(settings => settings with { Island = change(settings.Island) });

    /// <summary>
    /// Goes through Island, so an activity toggle replaces Island.Activities inside a new Island
    /// record, which in turn replaces the one in AppSettings.
    /// </summary>
    protected void Activities(Func<LiveActivityToggles, LiveActivityToggles> change)
        => Island(island => island with { Activities = change(island.Activities) });

    protected void Notifications(Func<NotificationSettings, NotificationSettings> change)
        => Update(settings => settings with { Notifications = change(settings.Notifications) });
}
