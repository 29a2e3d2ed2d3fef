using Melrotro.Core.Activity;
using Melrotro.Core.Clipboard;
using Melrotro.Core.Island;
using Melrotro.Core.Shelf;
using Melrotro.Core.Settings;
using Melrotro.Core.Usage;

namespace Melrotro.Platform;

/// <summary>
/// The one place where background facts become the island's state: agent sessions,
/// the microphone, Bluetooth devices, notifications and arriving files are turned
/// into live activities, inbox entries and shelf files.
///
/// Each source reports when something happens. We do not poll for new files or
/// screenshots: a folder watcher fires once per arrival, which is the whole truth
/// and costs nothing while the machine is asleep.
/// </summary>
public sealed class ActivityHub : IDisposable
{
    // How long an arriving file or a connected device holds the notch.
    private static readonly TimeSpan FileFlash = TimeSpan.FromSeconds(4);
    private static readonly TimeSpan BluetoothFlash = TimeSpan.FromSeconds(4);
    private static readonly TimeSpan LimitFlash = TimeSpan.FromSeconds(4);

    // The headline shares at which a provider's own system notification goes out.
    private static readonly double[] AlertShares = [0.8, 1];

    // A screenshot comes from the system screenshot folder AND the clipboard; every
    // capture can announce itself twice, a second apart. Remember both routes for
    // the same beat and announce it once, whichever arrives first.
    private static readonly TimeSpan ShotEcho = TimeSpan.FromSeconds(3);

    private readonly IPlatform platform;
    private readonly SettingsStore settings;
    private readonly LiveKindCenter lives;
    private readonly InboxCenter inbox;
    private readonly ShelfStore shelf;
    private readonly UsageStore usage;
    private readonly CursorActivityMonitor cursor;
    private readonly SessionCompletionWatcher completion = new();
    private readonly List<FileSystemWatcher> watchers = [];
    private readonly Lock gate = new();
    private readonly HashSet<string> announcedFiles = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> reached = [];
    private bool cursorRunning;
    private DateTimeOffset lastShotAt = DateTimeOffset.MinValue;
    private SynchronizationContext? ui;

    public ActivityHub(
        IPlatform platform,
        SettingsStore settings,
        LiveKindCenter lives,
        InboxCenter inbox,
        ShelfStore shelf,
        UsageStore usage,
        CursorActivityMonitor cursor)
    {
        this.platform = platform;
        this.settings = settings;
        this.lives = lives;
        this.inbox = inbox;
        this.shelf = shelf;
        this.usage = usage;
        this.cursor = cursor;
    }

    /// <summary>
    /// Raised once for each session that <see cref="SessionCompletionWatcher"/>
    /// reports as just finished.
    /// </summary>
    public event EventHandler<AgentSession>? AgentFinished;

    /// <summary>Raised when a usage window that had reached its limit comes back under it.</summary>
    public event EventHandler<UsageReading>? LimitRenewed;

    public void Start(bool demo)
    {
        // Captured here so shelf imports from watcher threads are posted back to the thread that
        // called Start; with no context they run on the calling thread.
        ui = SynchronizationContext.Current;

        // The notifications switch is decided where the notification lands, not at
        // paint time.
        inbox.Allows = app => settings.Snapshot.Island.AllowsNotification(app);

        inbox.Arrived += (_, item) => ShowOnNotch(item);
        platform.Notifications.Received += (_, item) => inbox.Receive(item.App, item.Title, item.Body, item.Date);

        platform.Microphone.Changed += (_, _) => PublishMicrophone();

        platform.Bluetooth.Connected += (_, device) =>
        {
            if (!Island.Activities.Bluetooth)
            {
                return;
            }
            lives.Flash(
                "bluetooth",
                new LiveKind.Bluetooth(device.Name, device.Battery, device.Kind),
                BluetoothFlash);
        };

        cursor.Changed += OnSessions;
        usage.ReadingsChanged += OnReadings;

        settings.Changed += (_, change) =>
        {
            if (change.AccountsChanged)
            {
                // Only an accounts change can switch the cursor monitor; the microphone is
                // republished on every change because its toggle may have moved.
                ApplyCursor(demo);
            }
            PublishMicrophone();
        };

        ApplyCursor(demo);
        PublishMicrophone();

        if (!demo)
        {
            // Both folders are always watched; each source only announces and
            // archives an arrival when its toggle says so.
            WatchFolder(platform.Folders.Downloads, screenshots: false);
            WatchFolder(platform.Folders.Screenshots, screenshots: true);
            platform.Clipboard.Captured += OnClipboardCaptured;
        }
    }

    /// <summary>The provider of the agent session that is running right now, if any.</summary>
    public string? BusyProviderId { get; private set; }

    private IslandSettings Island => settings.Snapshot.Island;

    private void ApplyCursor(bool demo)
    {
        var want = !demo && settings.IsEnabled("cursor");
        // Start and Stop are called only on a change of state, so repeated settings changes never
        // start the monitor twice.
        if (want == cursorRunning)
        {
            return;
        }
        cursorRunning = want;
        if (want)
        {
            cursor.Start();
        }
        else
        {
            cursor.Stop();
        }
    }

    // --- Agent sessions --------------------------------------------------------

    private void OnSessions(IReadOnlyList<AgentSession> sessions)
    {
        // Observed on every update, before the running session is read, so a finish is reported
        // even when another session keeps running.
        var finished = completion.Observe(sessions);
        // Only the first running session counts; with several running, BusyProviderId names just
        // that one.
        var running = sessions.FirstOrDefault(session => session.Phase == AgentPhase.Busy);
        BusyProviderId = running?.ProviderId;
        usage.SetAgentBusy(running is not null);

        lives.Publish(
            "working",
            running is { } session ? new LiveKind.Working(session.ProviderId) : null);

        if (finished is null)
        {
            return;
        }
        AgentFinished?.Invoke(this, finished);

        // The finished session goes to the inbox; a failed one carries its detail.
        var language = settings.Snapshot.Appearance.Language;
        var failed = finished.Phase == AgentPhase.Waiting;
        inbox.Receive(
            "Cursor",
            ActivityCopy.Title(finished, language),
            failed ? ActivityCopy.Detail(finished, language) : ActivityCopy.Phase(AgentPhase.Success, language),
            null);
    }

    // --- Usage limits ----------------------------------------------------------

    private void OnReadings(object? sender, EventArgs e)
    {
        var snapshot = settings.Snapshot;
        var alerts = snapshot.Notifications;
        var language = snapshot.Appearance.Language;
        var options = snapshot.RingOptions();
        foreach (var reading in ReadingOrder.Visible(usage.Readings, [], snapshot))
        {
            var headline = RingMath.AlertFraction(reading, options, DateTimeOffset.Now);
            foreach (var (window, used, shown) in new[]
            {
                ("session", (double?)headline, alerts.SessionLimit),
                ("weekly", RingMath.WeeklyFraction(reading), alerts.WeeklyLimit),
            })
            {
                var key = $"limit.{reading.Id}.{window}";
                // A window flashes once as it reaches its limit, and once more when it comes back
                // under it; the reset shows even when the limit alert itself is switched off.
                switch (Crossed(key, used, 1))
                {
                    case true when shown:
                        lives.Flash(key, new LiveKind.Limit(reading.Name, PercentCopy.Percent(used!.Value, language), LimitTone.Critical), LimitFlash);
                        break;
                    case false:
                        if (alerts.ResetFromNotch)
                        {
                            lives.Flash(key, new LiveKind.Limit(reading.Name, PercentCopy.Percent(used!.Value, language), LimitTone.Renewed), LimitFlash);
                        }
                        LimitRenewed?.Invoke(this, reading);
                        break;
                }
            }
            // The provider's own notification, at each share once per crossing, unless its bell
            // in Accounts is muted.
            foreach (var share in AlertShares)
            {
                if (Crossed($"alert.{reading.Id}.{share}", headline, share) == true && !snapshot.IsMuted(reading.Id))
                {
                    platform.Toast.Show(reading.Name, PercentCopy.UsedLine(headline, language));
                }
            }
        }
    }

    /// True when the share has just reached the threshold, false when it has just come back under
    /// it, null otherwise; a window with no share keeps what it had.
    private bool? Crossed(string key, double? used, double threshold)
    {
        if (used is not { } share)
        {
            return null;
        }
        lock (gate)
        {
            if (share >= threshold ? reached.Add(key) : reached.Remove(key))
            {
                return share >= threshold;
            }
        }
        return null;
    }

    private void PublishMicrophone() =>
        lives.Publish(
            "microphone",
            Island.Activities.Microphone && platform.Microphone.Current is not null
                ? new LiveKind.Microphone()
                : null);

    // Only notifications that belong on the notch flash there.
    private void ShowOnNotch(InboxItem item)
    {
        if (!SurfacesOnNotch(item))
        {
            return;
        }
        var notifications = settings.Snapshot.Notifications;
        var peekSeconds = (int)notifications.PeekSeconds;
        // With PeekOnSessionEnd, the chosen peek is raised to at least 4 seconds (3 becomes 4,
        // 10 stays 10); without it, the peek is always 5 seconds.
        var seconds = notifications.PeekOnSessionEnd ? Math.Max(peekSeconds, 4) : 5;
        lives.Flash(
            "notice",
            new LiveKind.Notice(item.App, item.Sender, item.NoticeBody),
            TimeSpan.FromSeconds(seconds));
    }

    private bool SurfacesOnNotch(InboxItem item)
    {
        var island = Island;
        // An explicit per-app choice wins over every rule below, including a false that hides a
        // model app.
        if (island.NotchSurfaceApps.TryGetValue(item.App, out var configured))
        {
            return configured;
        }
        if (NotchNotices.IsModelApp($"{item.App} {item.Title} {item.Body}")
            || island.SurfacesOnNotch(item.App))
        {
            return true;
        }
        // Names and app names shorter than three characters are ignored, so neither can match
        // almost any other by containment. The match runs both ways: the app may contain the name
        // or the name the app.
        return settings.Snapshot.Accounts
            .SelectMany(account => new[] { account.Id, account.Nickname })
            .Select(name => name.Trim())
            .Any(name => Math.Min(name.Length, item.App.Length) >= 3
                        && (item.App.Contains(name, StringComparison.OrdinalIgnoreCase)
                            || name.Contains(item.App, StringComparison.OrdinalIgnoreCase)));
    }

    // --- Files: Downloads and screenshots -------------------------------------

    private void WatchFolder(string? path, bool screenshots)
    {
        if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
        {
            return;
        }
        try
        {
            var watcher = new FileSystemWatcher(path)
            {
                IncludeSubdirectories = false,
                NotifyFilter = NotifyFilters.FileName,
            };
            watcher.Created += (_, e) => Arrived(e.FullPath, screenshots);
            // A browser finishes a download by renaming its partial file, so the rename is what
            // reports the finished name.
            watcher.Renamed += (_, e) => Arrived(e.FullPath, screenshots);
            watcher.EnableRaisingEvents = true;
            watchers.Add(watcher);
        }
        catch (Exception error) when (error is IOException or ArgumentException
            or UnauthorizedAccessException or PlatformNotSupportedException)
        {
            // A folder the OS will not give us is not an error worth surfacing. The
            // notch simply has nothing to say about it.
        }
    }

    private void Arrived(string path, bool screenshot)
    {
        var name = Path.GetFileName(path);

        // The browser's and the OS's half-finished files would flash and then vanish.
        // They stay out of the shelf for the same reason: they are not finished.
        var toggles = Island.Activities;
        // Screenshots must also carry an image extension; downloads of any type pass once their
        // toggle is on.
        if (Partial(name) || (screenshot ? !toggles.Screenshots || !LooksLikeImage(name) : !toggles.Downloads))
        {
            return;
        }

        lock (gate)
        {
            // The key is the full path, so a file reported by both Created and Renamed, or by the
            // folder and the clipboard, is handled once. Entries are never removed, so a path that
            // is reused later is never announced again.
            if (!announcedFiles.Add(path))
            {
                return;
            }
        }

        _ = Task.Run(async () =>
        {
            // The file event fires the moment the file is created, which is before
            // the last byte lands. Give it a moment and skip a file that vanished
            // in the meantime.
            await Task.Delay(TimeSpan.FromSeconds(1.5)).ConfigureAwait(false);
            if (!File.Exists(path))
            {
                return;
            }
            // Claimed only after the delay and the existence check, so a file that vanished never
            // uses up the screenshot beat.
            if (screenshot && !ClaimShot())
            {
                return;
            }
            lives.Flash(
                screenshot ? "screenshot" : "download",
                screenshot ? new LiveKind.Screenshot(name) : new LiveKind.Download(name),
                FileFlash);

            // The flash goes out before the import, so a failed copy still leaves the announcement
            // shown.
            OnUi(() => shelf.ImportPath(path));
        });
    }

    private void OnClipboardCaptured(object? sender, ClipboardEntry? entry)
    {
        if (!Island.Activities.Screenshots || entry is not { Kind: ClipboardKind.FileRef, FilePath: { } path }
            || !ShelfStore.IsScreenClip(path))
        {
            return;
        }

        lock (gate)
        {
            if (!announcedFiles.Add(path))
            {
                return;
            }
        }

        // The path is marked as announced before the beat is claimed, so a clipboard image that
        // loses the beat is not retried by a later echo of the same path.
        if (!ClaimShot())
        {
            return;
        }

        OnUi(() =>
        {
            // The captured image is archived as a copy and announced once it is kept.
            var archived = shelf.ImportCopy(path, "Captura");
            // A null result means nothing was kept, and then nothing is announced.
            if (archived is not null)
            {
                lives.Flash(
                    "screenshot",
                    new LiveKind.Screenshot(archived.DisplayName),
                    FileFlash);
            }
        });
    }

    private bool ClaimShot()
    {
        lock (gate)
        {
            var now = DateTimeOffset.UtcNow;
            // Both routes share one timestamp: a second capture within three seconds of the last
            // announced one is swallowed. With a shot at 0 s and another at 2.5 s, only the first
            // flashes.
            if (now - lastShotAt < ShotEcho)
            {
                return false;
            }
            lastShotAt = now;
            return true;
        }
    }

    private void OnUi(Action import)
    {
        if (ui is { } sync)
        {
            sync.Post(_ => RunImport(import), null);
        }
        else
        {
            RunImport(import);
        }
    }

    // A copy that fails midway with an I/O or access error must never take the
    // notch down with it.
    private static void RunImport(Action import)
    {
        try
        {
            import();
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
        }
    }

    private static bool Partial(string name)
    {
        var lower = name.ToLowerInvariant();
        // Names are lowered first, so ".PART" and ".part" are both treated as unfinished.
        return lower.StartsWith('.') || lower.StartsWith("~$", StringComparison.Ordinal)
               || lower.EndsWith(".download", StringComparison.Ordinal)
               || lower.EndsWith(".crdownload", StringComparison.Ordinal)
               || lower.EndsWith(".part", StringComparison.Ordinal)
               || lower.EndsWith(".partial", StringComparison.Ordinal)
               || lower.EndsWith(".tmp", StringComparison.Ordinal)
               || lower.EndsWith(".opdownload", StringComparison.Ordinal);
    }

    private static bool LooksLikeImage(string name)
    {
        var ext = Path.GetExtension(name).ToLowerInvariant();
        return ext is ".png" or ".jpg" or ".jpeg" or ".heic" or ".webp";
    }

    public void Dispose()
    {
        foreach (var watcher in watchers)
        {
            watcher.Dispose();
        }
        // Detaches only the handlers held as methods; the lambdas added in Start stay attached to
        // their sources.
        cursor.Changed -= OnSessions;
        usage.ReadingsChanged -= OnReadings;
        platform.Clipboard.Captured -= OnClipboardCaptured;
    }
}
