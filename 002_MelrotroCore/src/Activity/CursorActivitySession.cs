using Melrotro.Core.Support;

namespace Melrotro.Core.Activity;

public static partial class CursorActivity
{
    /// One composer's session, or nothing when the row is no session worth showing.
    private static AgentSession? Session(CursorComposerRow row, CursorEditorPresence? editor, DateTimeOffset now)
    {
        // A background child belongs to its parent's run and is no session of its own.
        if (row.IsSubagent || CursorComposer.Parse(row.Json) is not { IsSubagent: false } composer) return null;
        var clock = composer.ActivityClock;
        // An unfinished run is work, unless its row stopped moving StaleAfter ago.
        if (composer.UnfinishedRunAt is { } run)
            return clock is { } moved && now.Since(moved) > StaleAfter ? null : Make(composer, AgentPhase.Busy, run);
        if (composer.HasBlockingPendingActions || composer.HasPendingPlan)
            return WaitIsLive(clock, editor ?? new CursorEditorPresence(null), now)
                ? Make(composer, AgentPhase.Waiting, clock ?? now) : null;
        // A finished run shows Success for SuccessHold seconds, then Idle for IdleHold more.
        if (clock is not { } done) return null;
        double since = now.Since(done);
        return since <= SuccessHold ? Make(composer, AgentPhase.Success, done)
            : since <= SuccessHold + IdleHold ? Make(composer, AgentPhase.Idle, done) : null;
    }
}
