/*
 * Builds every store the island renders from over one platform, using in-memory storage in demo
 * mode and JSON files under the platform data folder otherwise. The constructor wires the stores
 * together. Usage follows the enabled accounts in settings, the license uses a resolved device
 * identity, and the clipboard attaches to the platform clipboard. The activity hub receives
 * several of the other stores. Callers build an instance through Create, call Start, and finally
 * Dispose.
 */
using Melrotro.Core.Activity;
using Melrotro.Core.Clipboard;
using Melrotro.Core.Island;
using Melrotro.Core.License;
using Melrotro.Core.Settings;
using Melrotro.Core.Shelf;
using Melrotro.Core.Usage;

namespace Melrotro.Platform;

/// <summary>Every store the island renders from, built over one platform.</summary>
public sealed class NotchServices : IDisposable
{
    NotchServices(IPlatform platform, bool demo, IReadOnlyList<IUsageProvider> providers,
        ILicenseTransport? license)
    {
        Platform = platform;
        IsDemo = demo;
        // This assigns a static hook, so every language lookup in the process reads the preferred
        // languages of the most recently built instance.
        AppLanguageExtensions.SystemLanguageCodes = () => platform.Device.PreferredLanguages;

        var home = platform.Folders.Data;
        // The callback computes the listed connection ids from the home folder, whether the
        // kiro-cli command exists, whether the Devin app is installed, and the given endpoints.
        Settings = new SettingsStore(demo ? new MemorySettingsStorage()
            : new JsonSettingsStorage(home), endpoints => ConnectionCatalog.ListedIds(platform.Folders.Home,
            ToolProbe.CommandExists("kiro-cli"), platform.Apps.IsInstalled(new SignInRoute.OpenApp("com.devin.devin", "Devin")), endpoints));

        Usage = new UsageStore(providers, demo
            ? new MemoryReadingArchive()
            : new JsonReadingArchive(Path.Combine(home, "last-readings.json")),
            () => Settings.Accounts.Where(a => a.Enabled).Select(a => a.Id).ToHashSet(), demo);
        // The handler is subscribed only after Usage exists. Only account changes are forwarded,
        // filtered to enabled ids in the same way as the initial set above.
        Settings.Changed += (_, change) =>
        {
            if (change.AccountsChanged) Usage.ApplyConnection(change.After.Accounts.Where(account => account.Enabled).Select(account => account.Id));
        };

        // The same storage instance is passed to both LicenseStore and DeviceIdentity.Resolve.
        ILicenseStorage store = demo ? new MemoryLicenseStorage() : new JsonLicenseStorage(home);
        License = new LicenseStore(store, license ?? new LicenseHttpClient(platform.Http),
            DeviceIdentity.Resolve(platform.Device.MachineId, store),
            DeviceIdentity.DeviceName(platform.Device.Name, "PC"));

        Cursor = new CursorActivityMonitor(() => CursorActivityStore.Headers(platform.Folders.CursorState),
            platform.Apps.CursorPresence);
        // Limits are read once from the current snapshot and are not updated by later settings
        // changes here.
        Clipboard = new ClipboardStore(demo ? new MemoryClipboardArchive() : new JsonClipboardArchive(home),
            maxText: Settings.Snapshot.Clipboard.MaxText, maxImages: Settings.Snapshot.Clipboard.MaxImages);
        Clipboard.Attach(platform.Clipboard);

        LiveKinds = new LiveKindCenter();
        // In demo mode, null paths are passed instead of files under the data folder.
        Todos = new TodoStore(demo ? null : Path.Combine(home, "todos.json"));
        Notes = new NotesStore(demo ? null : Path.Combine(home, "notes.json"));
        Shelf = new ShelfStore(demo ? null : Path.Combine(home, "shelf.txt"),
            demo ? null : Path.Combine(home, "Shelf"));
        Timers = new TimerCenter(demo ? null : Path.Combine(home, "timers.json"));
        Days = new DayCenter(platform.Calendar);
        Inbox = new InboxCenter();

        // The hub is built last because it takes the platform, the settings and five of the stores
        // created above.
        Activity = new ActivityHub(platform, Settings, LiveKinds, Inbox, Shelf, Usage, Cursor);
    }

    public IPlatform Platform { get; }
    public bool IsDemo { get; }
    public SettingsStore Settings { get; }
    public UsageStore Usage { get; }
    public LicenseStore License { get; }
    public CursorActivityMonitor Cursor { get; }
    public ClipboardStore Clipboard { get; }
    public LiveKindCenter LiveKinds { get; }
    public TodoStore Todos { get; }
    public NotesStore Notes { get; }
    public ShelfStore Shelf { get; }
    public TimerCenter Timers { get; }
    public DayCenter Days { get; }
    public InboxCenter Inbox { get; }
    public ActivityHub Activity { get; }

    /// <summary>
    /// A null providers list becomes an empty one, and a null license transport becomes an HTTP
    /// client over platform.Http.
    /// </summary>
    public static NotchServices Create(IPlatform platform, bool demo,
        IReadOnlyList<IUsageProvider>? providers = null, ILicenseTransport? license = null) =>
        new(platform, demo, providers ?? [], license);

    /// <summary>
    /// Filtering and order come from ReadingOrder, using the current settings snapshot.
    /// </summary>
    public IReadOnlyList<UsageReading> VisibleReadings(IReadOnlyList<UsageReading>? models = null) =>
        ReadingOrder.Visible(Usage.Readings, models ?? [], Settings.Snapshot);

    public void Start()
    {
        Usage.Start();
        // The refresh runs unawaited with a default token, so its failures are not observed here.
        _ = Days.RefreshAsync(default);
        Activity.Start(IsDemo);
    }

    public void Dispose()
    {
        // Activity is disposed first because it holds Usage and Cursor, and only these four
        // members are disposed.
        Activity.Dispose();
        Cursor.Dispose();
        Usage.Dispose();
        Clipboard.Dispose();
    }
}
