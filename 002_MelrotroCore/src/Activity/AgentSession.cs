namespace Melrotro.Core.Activity;

/// <summary>
/// One supervised agent run shown in the activity lane list. Sessions
/// are ordered by phase rank then Since descending, so the user's eye
/// lands on the most actionable item first.
/// </summary>
public sealed record AgentSession(
    string Id,
    string ProviderId,
    string Title,
    string Detail,
    AgentPhase Phase,
    DateTimeOffset Since);

/// <summary>
/// Aggregate status for a caller that only needs a badge, so it does not
/// force every caller to walk the session list itself. Phases rank Waiting &gt; Busy &gt;
/// Success &gt; Idle, so the collapsed count surfaces the most-actionable
/// state present without forcing the view layer to expand every session
/// to find a hidden Waiting row behind a busy one.
/// </summary>
public static class ActivitySummary
{
    /// <summary>
    /// Returns null for an empty collection so a caller can hide the badge instead of showing Idle.
    /// </summary>
    public static AgentPhase? Phase(IReadOnlyCollection<AgentSession> sessions)
    {
        if (sessions.Count == 0) return null;

        // Checked in rank order so a single Waiting session wins over any number of Busy ones; any
        // other phase falls through to Idle.
        AgentPhase[] order = [AgentPhase.Waiting, AgentPhase.Busy, AgentPhase.Success];
        foreach (var phase in order)
        {
            if (sessions.Any(s => s.Phase == phase)) return phase;
        }

        return AgentPhase.Idle;
    }

    /// <summary>
    /// Orders sessions most-actionable first (Waiting before Busy before Success,
    /// then newest Since) so the activity lane surfaces the rows that need a
    /// human response without forcing the caller to compute a partition.
    /// </summary>
    public static IReadOnlyList<AgentSession> Ordered(IEnumerable<AgentSession> sessions) =>
        sessions
            .OrderBy(s => Rank(s.Phase))
            .ThenByDescending(s => s.Since)
            .ToList();

    /// <summary>
    /// Keep in step with the order array in Phase, or the badge and the ordered list will disagree
    /// on which phase comes first.
    /// </summary>
    private static int Rank(AgentPhase phase) => phase switch
    {
        AgentPhase.Waiting => 0,
        AgentPhase.Busy => 1,
        AgentPhase.Success => 2,
        _ => 3,
    };
}
