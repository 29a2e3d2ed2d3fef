/*
 * Holds the app's whole settings state as one immutable record. Each section has its own default,
 * and the record offers account lookups by id and turns the appearance values into the options
 * used to draw rings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melrotro.Core.Clipboard;
using Melrotro.Core.Island;
using Melrotro.Core.Usage;

namespace Melrotro.Core.Settings;

public sealed record AppSettings
{
    public IReadOnlyList<AccountPreference> Accounts { get; init; } = ConnectionCatalog.DefaultPreferences();

    public DeepSeekSettings DeepSeek { get; init; } = DeepSeekSettings.CurrentDefault;
    public OllamaSettings Ollama { get; init; } = OllamaSettings.Default;
    public LMStudioSettings LmStudio { get; init; } = LMStudioSettings.Default;
    public IReadOnlyList<CustomEndpoint> Endpoints { get; init; } = Array.Empty<CustomEndpoint>();
    public AppearanceSettings Appearance { get; init; } = new();
    public NotificationSettings Notifications { get; init; } = new();
    public bool LaunchAtLogin { get; init; }

    public bool AutoUpdate { get; init; }
    public IslandSettings Island { get; init; } = new();
    public ClipboardSettings Clipboard { get; init; } = new();

    public static AppSettings Default => new();

    /// <summary>
    /// An id with no matching account counts as disabled, and when ids repeat the first entry wins;
    /// IsMuted follows the same rule.
    /// </summary>
    public bool IsEnabled(string id) => Accounts.FirstOrDefault(a => a.Id == id)?.Enabled ?? false;
    public bool IsMuted(string id) => Accounts.FirstOrDefault(a => a.Id == id)?.Muted ?? false;

    /// <summary>
    /// The critical limit is raised to at least the watch limit and then capped at 1: watch 0.8
    /// with critical 0.5 gives 0.8, and critical 1.4 gives 1.
    /// </summary>
    public RingOptions RingOptions() => new(
        Appearance.ShowSpark,
        Appearance.WeeklyRing,
        Appearance.ClaudeDailyRing,
        Appearance.ShowPace,
        Appearance.Renewal,
        Appearance.Language,
        Appearance.WatchLimit,
        Math.Min(Math.Max(Appearance.CriticalLimit, Appearance.WatchLimit), 1));
}
