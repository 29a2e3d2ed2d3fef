using System.Text.Json;
using Melrotro.Core.Support;

namespace Melrotro.Core.Activity;

public static partial class CursorActivity
{
    /// Aligned with Codex: a brick whose row stopped moving for 15
    /// minutes is a session left open, not work to report.
    public const double StaleAfter = 900;
    /// <summary>
    /// Seconds; the hold constants are not read in this part of the class.
    /// </summary>
    public const double SuccessHold = 9;
    public const double IdleHold = 6;
    public const string ProviderId = "cursor";

    /// The working set in proposed order. Pure: presence and clocks are inputs,
    /// never read here.
    public static IReadOnlyList<AgentSession> Sessions(
        IEnumerable<CursorComposerRow> rows,
        CursorEditorPresence editor,
        DateTimeOffset now) =>
        ActivitySummary.Ordered(
            rows.Select(row => Session(row, editor, now)).OfType<AgentSession>());

    /// Whether a Waiting composer is still actionable. A wait that predates the running
    /// editor is a completed row left over from an aborted poll (the real logs showed
    /// one reappearing across several launches), so only a wait the clock moved after
    /// the current launch counts. With no presence signal, the staleness bound decides:
    /// on a closed editor nothing can be receiving answers either way.
    private static bool WaitIsLive(
        DateTimeOffset? clock,
        CursorEditorPresence editor,
        DateTimeOffset now)
    {
        // Without a launch time a wait counts only when it has a clock and that clock is at most
        // StaleAfter seconds old.
        if (editor.Launch is not { } launch)
        {
            return clock is { } bound && now.Since(bound) <= StaleAfter;
        }

        // With a launch time, a wait with no clock or one stamped at or after launch counts.
        return clock is not { } date || date >= launch;
    }

    /// <summary>
    /// The "cursor." prefix keeps ids distinct from sessions that other providers may produce.
    /// </summary>
    private static AgentSession? Make(CursorComposer composer, AgentPhase phase, DateTimeOffset since) =>
        new(
            "cursor." + composer.Id,
            ProviderId,
            composer.Name ?? ActivityCopy.Untitled,
            composer.Subtitle ?? ActivityCopy.FallbackDetail,
            phase,
            since);
}
