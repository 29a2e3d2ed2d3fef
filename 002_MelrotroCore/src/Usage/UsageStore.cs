using Melrotro.Core.Support;

namespace Melrotro.Core.Usage;

/// Each provider fetches on its own cadence: a failure or a refusal to answer is
/// that provider's, and neither stops the others or empties their rings.
public sealed class UsageStore(
    IReadOnlyList<IUsageProvider> providers,
    IReadingArchive archive,
    /// Called on every refresh, so a changed setting applies on the next cycle.
    Func<IReadOnlySet<string>> enabledIds,
    bool isDemo = false,
    TimeProvider? time = null) : IDisposable
{
    /// Polled every minute while watched or while an agent is busy, otherwise every
    /// five minutes.
    public static readonly TimeSpan RestingInterval = TimeSpan.FromMinutes(5);
    public static readonly TimeSpan ActiveInterval = TimeSpan.FromMinutes(1);

    /// A floor under whatever retry delay the provider asks for.
    public const double MinimumBackoff = 60;

    private readonly Lock gate = new();
    private readonly SemaphoreSlim refreshing = new(1, 1);
    private readonly TimeProvider time = time ?? TimeProvider.System;
    /// <summary>
    /// The last connected reading with a ring for each provider, which a failed or refused fetch
    /// falls back to as stale.
    /// </summary>
    private readonly Dictionary<string, UsageReading> lastGood = [];
    /// <summary>
    /// The time before which a provider is not asked again; while it holds, the provider's current
    /// reading is reused.
    /// </summary>
    private readonly Dictionary<string, DateTimeOffset> blockedUntil = [];

    private readonly TrendScanner scanner = new();

    /// <summary>
    /// Seeded from the enabled set at construction so the first ApplyConnection can tell added from
    /// removed ids.
    /// </summary>
    private HashSet<string> connectedIds = [.. enabledIds()];
    private IReadOnlyList<UsageReading> readings = [];
    private UsageLedger ledger = UsageLedger.Empty;
    private bool watching, agentBusy;
    private CancellationTokenSource? loop;
    /// <summary>
    /// 1 while a ledger scan runs; swapped atomically so only one scan runs at a time.
    /// </summary>
    private int scanning;

    public UsageLedger Ledger { get { lock (gate) return ledger; } }

    public event EventHandler? ReadingsChanged;
    public event EventHandler? LedgerChanged;

    /// <summary>
    /// The semaphore holds one slot, so a count of zero means a cycle is running.
    /// </summary>
    public bool IsRefreshing => refreshing.CurrentCount == 0;
    public bool IsDemo { get; } = isDemo;
    public IReadOnlyList<UsageReading> Readings { get { lock (gate) return readings; } }

    public TimeSpan PollInterval { get { lock (gate) return watching || agentBusy ? ActiveInterval : RestingInterval; } }

    public void Start()
    {
        if (IsDemo)
        {
            lock (gate) ledger = Fixtures.DemoLedger(time.GetLocalNow());
            Publish(Fixtures.Demo(time.GetLocalNow()));
            LedgerChanged?.Invoke(this, EventArgs.Empty);
            return;
        }

        // The last saved set is shown until the first refresh answers.
        var archived = archive.Load();
        if (archived is not null)
        {
            lock (gate)
            {
                readings = archived;
                foreach (var reading in archived) lastGood[reading.Id] = reading;
            }
            ReadingsChanged?.Invoke(this, EventArgs.Empty);
        }

        // Runs after the archive is loaded, so the first refresh merges against the restored
        // readings.
        RestartLoop();
    }

    /// A newly connected provider fetches now rather than waiting for the next
    /// cycle; a disconnected one has its reading dropped from the set and the archive.
    public void ApplyConnection(IEnumerable<string> enabled)
    {
        var next = enabled.ToHashSet();
        bool removed;
        bool added;

        lock (gate)
        {
            var turnedOff = connectedIds.Except(next).ToHashSet();
            added = next.Except(connectedIds).Any();
            connectedIds = next;

            removed = turnedOff.Count > 0;
            if (removed)
            {
                // Published as the persisted set is rewritten, so a restart can never
                // bring back what the user switched off.
                readings = readings.Where(r => !turnedOff.Contains(r.Id)).ToList();
                foreach (var id in turnedOff) lastGood.Remove(id);
            }
        }

        if (removed)
        {
            Persist();
            ReadingsChanged?.Invoke(this, EventArgs.Empty);
        }
        // Runs after the lock is released, because RefreshAsync takes the same gate.
        if (added) RefreshNow();
    }

    public void SetWatching(bool isWatching)
    {
        lock (gate)
        {
            if (IsDemo || watching == isWatching) return;
            watching = isWatching;
        }

        // Only a change to watching restarts the loop, so the faster interval applies at once; a
        // change back takes effect after the current delay.
        if (isWatching) RestartLoop();
    }

    /// While an agent is busy, polling runs at the active interval.
    public void SetAgentBusy(bool busy)
    {
        lock (gate)
        {
            if (IsDemo || agentBusy == busy) return;
            agentBusy = busy;
        }

        if (busy) RestartLoop();
    }

    /// Starts a refresh without waiting for the next cycle.
    public void RefreshNow()
    {
        if (!IsDemo) _ = RefreshAsync();
    }

    /// Runs off the fetch path on a worker thread. A scan already in flight answers
    /// for this one too; the ledger is only replaced, and listeners told, when its
    /// trends changed.
    public void RefreshLedger()
    {
        // A second call during a scan returns at once instead of queuing a scan.
        if (IsDemo || Interlocked.Exchange(ref scanning, 1) == 1) return;

        _ = Task.Run(() =>
        {
            try
            {
                var fresh = scanner.Scan(time.GetLocalNow());

                bool changed;
                lock (gate)
                {
                    changed = !fresh.SameTrends(ledger);
                    if (changed) ledger = fresh;
                }
                if (changed) LedgerChanged?.Invoke(this, EventArgs.Empty);
            }
            finally { Volatile.Write(ref scanning, 0); }
        });
    }

    /// A cycle already in flight answers for this one too.
    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        // A zero timeout means an overlapping call returns at once instead of waiting for the
        // running cycle.
        if (IsDemo || !await refreshing.WaitAsync(0, cancellationToken).ConfigureAwait(false))
            return;

        try
        {
            // The ledger is rescanned alongside every refresh.
            RefreshLedger();

            // One timestamp is used for every provider in the cycle, for both the block check and
            // the backoff arithmetic.
            var now = time.GetUtcNow();
            var enabled = enabledIds();
            var results = new List<UsageReading>();

            foreach (var provider in providers.Where(p => enabled.Contains(p.Id)))
            {
                UsageReading? blocked;

                lock (gate)
                    blocked = blockedUntil.TryGetValue(provider.Id, out var until) && until > now
                        ? readings.FirstOrDefault(r => r.Id == provider.Id)
                        : null;

                if (blocked is not null)
                {
                    results.Add(blocked);
                    continue;
                }

                var fresh = await provider.FetchAsync(now, cancellationToken).ConfigureAwait(false);

                UsageReading merged;
                lock (gate)
                {
                    if (fresh.RetryAfter is { } seconds)
                        blockedUntil[provider.Id] = now.Adding(Math.Max(MinimumBackoff, seconds));
                    else if (fresh.Status is ReadingStatus.Live)
                        blockedUntil.Remove(provider.Id);

                    merged = UsageMerge.Apply(fresh, lastGood.GetValueOrDefault(provider.Id));

                    // Only a connected reading with a ring is kept to fall back on; one
                    // that needs auth, or is connected without a ring, clears it.
                    if (merged.Status is ReadingStatus.Live && merged.ShowsRing) lastGood[provider.Id] = merged;
                    else if (merged.Status is ReadingStatus.NeedsAuth or ReadingStatus.Live) lastGood.Remove(provider.Id);
                }

                results.Add(merged);
            }

            // Providers that are disabled or absent from the list drop out of the published set.
            Publish(results);
            Persist();
        }
        finally
        {
            // Also runs on cancellation or a provider exception, so a failed cycle never blocks
            // later ones.
            refreshing.Release();
        }
    }

    private void RestartLoop()
    {
        // Each loop owns its own token, so cancelling the previous one stops only that loop.
        var source = new CancellationTokenSource();
        CancellationTokenSource? previous;
        lock (gate) { previous = loop; loop = source; }

        // The old loop is cancelled after the swap, so a racing restart can never leave two
        // sources both installed.
        previous?.Cancel();
        previous?.Dispose();

        _ = PollAsync(source.Token);
    }

    private async Task PollAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Yield first so the caller returns before the first refresh runs.
            await Task.Yield();

            while (!cancellationToken.IsCancellationRequested)
            {
                await RefreshAsync(cancellationToken).ConfigureAwait(false);
                // An explicit TimeProvider, so the delay follows the injected clock.
                await Task.Delay(PollInterval, time, cancellationToken).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) { } // superseded by a newer loop or disposed
    }

    private void Publish(IReadOnlyList<UsageReading> next)
    {
        lock (gate) readings = next;
        ReadingsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// Only readings that show a ring are kept; waiting and missing placeholders
    /// mean nothing after a restart.
    private void Persist() => archive.Save(Readings.Where(r => r.ShowsRing).ToList());

    public void Dispose()
    {
        CancellationTokenSource? source;
        lock (gate) { source = loop; loop = null; }
        source?.Cancel();
        source?.Dispose();
        // The semaphore is disposed even if a cycle is still running.
        refreshing.Dispose();
    }
}
