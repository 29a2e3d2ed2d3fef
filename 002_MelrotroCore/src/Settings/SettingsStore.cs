using Melrotro.Core.Usage;

namespace Melrotro.Core.Settings;

/// <summary>
/// The live settings. Writers publish one change event per persisted change.
/// </summary>
public sealed class SettingsStore
{
    private readonly ISettingsStorage storage;
    private AppSettings current;
    private readonly Lock gate = new();

    public SettingsPage Page { get; set; } = SettingsPage.General;

    public SettingsStore(ISettingsStorage storage, Func<IReadOnlyList<string>, IReadOnlyList<string>> listIds)
    {
        this.storage = storage;
        AppSettings? loaded = storage.Load();
        // The account picker opens only when there is no readable settings file and no marker, so
        // a corrupt file after the first run does not reopen it.
        PresentAccountsOnLaunch = loaded is null && !storage.HasLaunchedBefore;
        AppSettings settings = loaded ?? AppSettings.Default;

        // Reconcile dynamic ids: providers follow the credentials directory and engines
        // their connections, so a row the user removed under them cannot survive a restart.
        var known = settings.Accounts.Select(a => a.Id).ToHashSet();
        var accounts = ConnectionCatalog.Reconcile(
            settings.Accounts,
            listIds(settings.Endpoints.Select(e => e.AccountId).ToList())).ToList();
        // Engine rows are forced on only when the loaded settings did not already list them; an
        // existing row keeps the user's own choice.
        if (!known.Contains("ollama-local") && settings.Ollama.Enabled)
            SetRow(accounts, "ollama-local", true);
        if (!known.Contains("lmstudio") && settings.LmStudio.Enabled)
            SetRow(accounts, "lmstudio", true);
        current = settings with { Accounts = accounts };

        // First run is the point at which the window may auto-open; mark it used.
        storage.HasLaunchedBefore = true;
    }

    /// <summary>True on the first run after install, when the window may open itself.</summary>
    public bool PresentAccountsOnLaunch { get; }

    public AppSettings Snapshot { get { using (gate.EnterScope()) return current; } }
    public IReadOnlyList<AccountPreference> Accounts => Snapshot.Accounts;
    public event EventHandler<SettingsChange>? Changed;

    public bool IsEnabled(string id) => Snapshot.IsEnabled(id);
    public bool IsMuted(string id) => Snapshot.IsMuted(id);
    public RingOptions RingOptions() => Snapshot.RingOptions();

    public void Update(Func<AppSettings, AppSettings> change)
    {
        AppSettings before;
        AppSettings after;
        using (gate.EnterScope())
        {
            before = current;
            // Engine mirroring runs inside the lock on every change, so an engine flag and its row
            // flip together in one event.
            after = MirrorEngines(before, change(before));
            // Comparing the records by value means a change that alters nothing neither saves nor
            // raises Changed, and a lambda that returns its input unchanged is how the writers
            // below signal "no-op".
            if (after == before) return;
            current = after;
            // Saved inside the lock, so two racing writers save in the order they changed.
            storage.Save(after);
        }
        // The event runs outside the lock so handlers may read Snapshot or call Update without
        // blocking.
        Changed?.Invoke(this, new SettingsChange(before, after));
    }

    public void SetEnabled(string id, bool enabled) => Update(settings =>
    {
        var accounts = settings.Accounts.ToList();
        var index = accounts.FindIndex(a => a.Id == id);
        if (index < 0) return settings;
        var row = accounts[index] with { Enabled = enabled };
        accounts.RemoveAt(index);
        if (enabled)
        {
            // Re-enabling puts the provider back at the end of the enabled run, keeping
            // the enabled rows contiguous so the meter preview shows the whole order.
            accounts.Insert(accounts.FindLastIndex(a => a.Enabled) + 1, row);
        }
        else
            accounts.Insert(index, row);
        return SyncEngine(settings with { Accounts = accounts }, id, enabled);
    });

    public void SetNickname(string id, string nickname) => EditRow(id, row => row with { Nickname = nickname.Trim() });
    public void SetMuted(string id, bool muted) => EditRow(id, row => row with { Muted = muted });

    /// <summary>Move one enabled provider to a drop slot among the enabled run.</summary>
    /// <param name="source">Position of the dragged provider within the enabled run.</param>
    /// <param name="toOffset">Boundary offset in 0..run count.</param>
    public void MoveEnabledAccount(int source, int toOffset) => Update(settings =>
    {
        var accounts = settings.Accounts.ToList();
        var runIndices = Enumerable.Range(0, accounts.Count)
            .Where(i => accounts[i].Enabled).ToList();
        if (source < 0 || source >= runIndices.Count) return settings;
        // Out-of-range drop offsets clamp to the run's ends rather than being rejected.
        var boundary = Math.Min(Math.Max(toOffset, 0), runIndices.Count);
        // Removing the dragged row shifts later rows up by one. Example: source 1 dropped at
        // boundary 3 lands at index 2 of the shortened run.
        var destination = boundary > source ? boundary - 1 : boundary; // absorb removal shift
        if (destination == source) return settings;

        var run = runIndices.Select(i => accounts[i]).ToList();
        var dragged = run[source];
        run.RemoveAt(source);
        run.Insert(destination, dragged);
        // Only enabled slots are rewritten, so disabled rows keep their absolute positions between
        // them.
        for (var i = 0; i < runIndices.Count; i++) accounts[runIndices[i]] = run[i];
        return settings with { Accounts = accounts };
    });

    public void NoteDynamic(IEnumerable<string> ids) => Update(settings =>
    {
        var known = settings.Accounts.Select(a => a.Id).ToHashSet();
        // known.Add filters both ids already stored and duplicates inside ids; new rows arrive
        // enabled, unmuted, with no nickname.
        var appended = ids.Where(known.Add).Select(id => new AccountPreference(id, true, false, "")).ToList();
        return appended.Count == 0 ? settings : settings with { Accounts = settings.Accounts.Concat(appended).ToList() };
    });

    // 0 is the corner midpoint; the value is clamped to -1..1.
    public void SetOffset(double value) => Update(settings => settings with
    {
        Appearance = settings.Appearance with
        {
            Offsets = settings.Appearance.Offsets.With(
                Math.Min(Math.Max(value, -1.0), 1.0), settings.Appearance.Edge),
        },
    });

    public void Recenter() => SetOffset(0);

    /// <summary>Drop force overrides but keep the user's pricing visibility choice.</summary>
    public void RestoreDeepSeekDefault() => Update(settings => settings with
    {
        DeepSeek = DeepSeekSettings.CurrentDefault with { ShowPricing = settings.DeepSeek.ShowPricing },
    });

    /// <summary>Persist the current snapshot now.</summary>
    public void Flush() => storage.Save(Snapshot);

    private void EditRow(string id, Func<AccountPreference, AccountPreference> edit) => Update(settings =>
    {
        var accounts = settings.Accounts.ToList();
        var index = accounts.FindIndex(a => a.Id == id);
        if (index < 0) return settings;
        accounts[index] = edit(accounts[index]);
        return settings with { Accounts = accounts };
    });

    /// <summary>Mirror a row toggle onto the settings of its engine or endpoint.</summary>
    private static AppSettings SyncEngine(AppSettings settings, string id, bool enabled)
    {
        if (id == "ollama-local" && settings.Ollama.Enabled != enabled)
            return settings with { Ollama = settings.Ollama with { Enabled = enabled } };
        if (id == "lmstudio" && settings.LmStudio.Enabled != enabled)
            return settings with { LmStudio = settings.LmStudio with { Enabled = enabled } };
        if (id.StartsWith(ConnectionCatalog.EndpointPrefix, StringComparison.Ordinal)
            && Guid.TryParse(id[ConnectionCatalog.EndpointPrefix.Length..], out var guid))
        {
            var endpoints = settings.Endpoints.ToList();
            var index = endpoints.FindIndex(e => e.Id == guid);
            if (index >= 0 && endpoints[index].Enabled != enabled)
            {
                endpoints[index] = endpoints[index] with { Enabled = enabled };
                return settings with { Endpoints = endpoints };
            }
        }
        return settings;
    }

    /// <summary>Mirror an engine toggle onto its meter row. The dedicated settings panes
    /// and a direct checkbox toggle would otherwise leave the dropdown out of sync.</summary>
    private static AppSettings MirrorEngines(AppSettings before, AppSettings after)
    {
        var accounts = after.Accounts.ToList();
        var changed = false;
        // Only a flip compared with before is mirrored, so a row edit on its own never rewrites
        // the engine flag.
        if (after.Ollama.Enabled != before.Ollama.Enabled)
            changed |= SetRow(accounts, "ollama-local", after.Ollama.Enabled);
        if (after.LmStudio.Enabled != before.LmStudio.Enabled)
            changed |= SetRow(accounts, "lmstudio", after.LmStudio.Enabled);
        return changed ? after with { Accounts = accounts } : after;
    }

    private static bool SetRow(List<AccountPreference> accounts, string id, bool enabled)
    {
        var index = accounts.FindIndex(a => a.Id == id);
        // Returns false for a missing row or a matching state, so MirrorEngines copies the list
        // back only when something differs.
        if (index < 0 || accounts[index].Enabled == enabled) return false;
        accounts[index] = accounts[index] with { Enabled = enabled };
        return true;
    }
}

/// <summary>Broadcast after every persisted change.</summary>
public sealed record SettingsChange(AppSettings Before, AppSettings After)
{
    /// <summary>
    /// Compares rows by element value in order, so a reorder counts as a change.
    /// </summary>
    public bool AccountsChanged => !Before.Accounts.SequenceEqual(After.Accounts);
}
