namespace Melrotro.Core.Island;

/// The live activities the closed pill can show: steady ones published under a key, and flashes
/// that expire. The top-ranked one is shown.
public sealed class LiveKindCenter(TimeProvider? time = null)
{
    private readonly TimeProvider clock = time ?? TimeProvider.System;
    private readonly Lock gate = new();
    private readonly Dictionary<string, LiveKind> steady = [];
    private readonly Dictionary<string, (LiveKind Kind, DateTimeOffset Until)> flashes = [];

    public event EventHandler? Changed;

    /// The lowest rank wins; among equals, a flash before a steady kind.
    public LiveKind? Current
    {
        get
        {
            lock (gate)
                return flashes.Values.Select(f => f.Kind).Concat(steady.Values).OrderBy(k => k.Rank).FirstOrDefault();
        }
    }

    /// Shows the kind under the key until it is published again; null takes it away.
    public void Publish(string key, LiveKind? kind)
    {
        lock (gate)
        {
            if (Equals(steady.GetValueOrDefault(key), kind)) return;
            if (kind is null) steady.Remove(key);
            else steady[key] = kind;
        }
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// Shows the kind under the key for the given time; a new flash under the key replaces it.
    public void Flash(string key, LiveKind kind, TimeSpan duration)
    {
        lock (gate) flashes[key] = (kind, clock.GetUtcNow() + duration);
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// Drops the flashes whose time is over.
    public void Tick()
    {
        lock (gate)
        {
            var now = clock.GetUtcNow();
            var over = flashes.Where(f => f.Value.Until <= now).Select(f => f.Key).ToList();
            if (over.Count == 0) return;
            foreach (var key in over) flashes.Remove(key);
        }
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
