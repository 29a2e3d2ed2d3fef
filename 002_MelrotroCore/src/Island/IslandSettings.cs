using System.Linq;
using System.Text.Json.Serialization;

namespace Melrotro.Core.Island;

public sealed record LiveActivityToggles
{
    /// What is playing or paused right now.
    public bool NowPlaying { get; init; } = true;
    public bool LockScreenMusic { get; init; } = true;
    public bool LockScreenFullCover { get; init; } = true;
    public bool Charging { get; init; } = true;
    public bool Microphone { get; init; } = true;
    public bool Focus { get; init; } = true;
    public bool Downloads { get; init; } = true;
    public bool Screenshots { get; init; } = true;
    public bool Bluetooth { get; init; } = true;
    public bool Buddy { get; init; } = true;
}

public sealed record IslandSettings
{
    public IReadOnlyList<IslandTab> EnabledTabs
    {
        get;
        // Old builds saved a shorter default lineup; it upgrades to the full one.
        init => field = value.SequenceEqual(IslandTabExtensions.LegacyDefault)
            ? IslandTabExtensions.DefaultEnabled
            : value;
    } = IslandTabExtensions.DefaultEnabled;
    public LiveActivityToggles Activities { get; init; } = new();
    /// The provider whose reading the pill shows while pinned; null pins none.
    [JsonPropertyName("pinnedProviderID")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? PinnedProviderId { get; init; }
    public bool ReplaceHUD { get; init; }
    public bool ControlMonitors { get; init; }
    public bool ShowTimerSeconds { get; init; } = true;
    public bool TimerSound { get; init; } = true;
    /// The device paired in the Mirror, or none.
    [JsonPropertyName("mirrorDeviceID")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? MirrorDeviceId { get; init; }
    public IReadOnlyList<string> ShortcutNames { get; init; } =
        Array.Empty<string>();
    /// The user's own launchers, shown after the system ones in the Shortcuts tab.
    public IReadOnlyList<LaunchShortcut> CustomShortcuts { get; init; } =
        Array.Empty<LaunchShortcut>();
    /// <summary>
    /// Apps without an entry are allowed; only a recorded false blocks them.
    /// </summary>
    public IReadOnlyDictionary<string, bool> NotificationAllow { get; init; } =
        new Dictionary<string, bool>();
    public bool ShowCompletedTodos { get; init; } = true;
    public int ArchiveCompletedAfterDays { get; init; } = 7;
    public bool IntroSeen { get; init; }
    public IReadOnlyList<HomeWidget> HomeWidgets { get; init; } =
        HomeWidgetExtensions.DefaultEnabled;
    public IReadOnlyDictionary<string, bool> NotchSurfaceApps { get; init; } =
        new Dictionary<string, bool>();

    /// Enabled tabs that the app still knows, never empty.
    [JsonIgnore]
    public IReadOnlyList<IslandTab> Tabs
    {
        get
        {
            // Drops saved values this build's enum no longer defines and keeps the first of any
            // repeats, so the user's order survives.
            var ordered = EnabledTabs.Where(Enum.IsDefined).Distinct().ToList();
            // Falls back to Home, so the overlay always has a tab to show.
            return ordered.Count > 0 ? ordered : [IslandTab.Home];
        }
    }

    /// Enabled widgets that the app still knows, without repeats.
    [JsonIgnore]
    public IReadOnlyList<HomeWidget> OpenWidgets =>
        HomeWidgets.Where(Enum.IsDefined).Distinct().ToList();

    public bool AllowsNotification(string app) =>
        !NotificationAllow.TryGetValue(app, out var allowed) || allowed;

    /// Whether a notification from this app takes the notch. WhatsApp and model apps
    /// default on; a recorded choice wins.
    public bool SurfacesOnNotch(string app) =>
        NotchSurfaceApps.TryGetValue(app, out var allowed)
            ? allowed
            : NotchNotices.IsWhatsApp(app) || NotchNotices.IsModelApp(app);
}
