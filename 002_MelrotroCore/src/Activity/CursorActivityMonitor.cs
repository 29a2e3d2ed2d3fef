using System.Threading;

namespace Melrotro.Core.Activity;

/// <summary>
/// Polls Cursor's local composer headers on a timer and publishes the derived <see cref="AgentSession"/>s.
/// The SQLite read and the editor-state query happen here, so the snapshot function in
/// <see cref="CursorActivity"/> stays pure. Cursor is not the most responsive provider, so there is no reason
/// to hammer the database faster than every couple of seconds.
/// </summary>
public sealed class CursorActivityMonitor : IDisposable
{
    /// Raised whenever the published sessions change.
    public event Action<IReadOnlyList<AgentSession>>? Changed;

    /// <summary>
    /// Starts empty and is only ever replaced as a whole list by Publish, so a reader never sees a
    /// half-built list.
    /// </summary>
    public IReadOnlyList<AgentSession> Sessions { get; private set; } = [];

    public static readonly TimeSpan Interval = TimeSpan.FromSeconds(2);

    readonly Func<IReadOnlyList<CursorComposerRow>?> readHeaders;
    readonly Func<CursorEditorPresence?> editorPresence;
    readonly TimeProvider time;
    readonly Lock gate = new();
    ITimer? timer;
    /// <summary>
    /// Set to 1 while a Reload runs, so a timer tick that fires during a slow read skips that cycle
    /// instead of overlapping it.
    /// </summary>
    int reading;

    public CursorActivityMonitor(
        Func<IReadOnlyList<CursorComposerRow>?> readHeaders,
        Func<CursorEditorPresence?> editorPresence,
        TimeProvider? time = null)
    {
        this.readHeaders = readHeaders;
        this.editorPresence = editorPresence;
        this.time = time ?? TimeProvider.System;
        Sessions = [];
    }

    /// Begins polling. A no-op once started, so it is safe to call from every re-arm of the island.
    public void Start()
    {
        using var scope = gate.EnterScope();
        if (timer is not null) return;
        // A due time of zero runs the first poll at once rather than after two seconds. The static
        // lambda receives the monitor as state, so it captures no closure.
        timer = time.CreateTimer(static state => ((CursorActivityMonitor)state!).Reload(), this, TimeSpan.Zero, Interval);
    }

    /// Stops polling and clears the published sessions, so a disabled Cursor leaves no stale trace behind.
    public void Stop()
    {
        using (gate.EnterScope())
        {
            timer?.Dispose();
            timer = null;
        }
        // Publishes outside the gate. Changed fires only if the sessions were not already empty.
        Publish([]);
    }

    /// Runs one poll cycle synchronously at the given time, so a test does not wait on the timer.
    public void Tick(DateTimeOffset now)
    {
        var rows = readHeaders();
        // A null read keeps the previously published sessions rather than clearing them.
        if (rows is null) return;
        Publish(CursorActivity.Sessions(rows, editorPresence(), now));
    }

    public void Dispose() => Stop();

    void Reload()
    {
        // Exchange reads and sets the flag in one step, so two ticks cannot both pass this check.
        if (Interlocked.Exchange(ref reading, 1) == 1) return;
        try
        {
            var presence = editorPresence();
            var now = time.GetUtcNow();
            var rows = readHeaders();
            if (rows is not null) Publish(CursorActivity.Sessions(rows, presence, now));
        }
        finally { Volatile.Write(ref reading, 0); }
    }

    void Publish(IReadOnlyList<AgentSession> next)
    {
        lock (gate)
        {
            // SequenceEqual is structural, so a poll that sees no change publishes nothing.
            if (next.SequenceEqual(Sessions)) return;
            Sessions = next;
        }
        // Raised outside the lock, so a handler may read Sessions or call Stop without deadlocking
        // on the gate.
        Changed?.Invoke(next);
    }
}
