namespace Melrotro.Core.Activity;

/// Notices that a session which was working has just finished: the vocal-noise
/// feedback fires on the emptying edge of the busy set, by polling only — no
/// runtime script, no agent hook.
public sealed class SessionCompletionWatcher
{
    /// <summary>
    /// Last phase per session id, replaced wholesale each poll so vanished sessions are forgotten.
    /// </summary>
    Dictionary<string, AgentPhase> seen = new();
    bool primed;

    /// The most recently active session that crossed Busy into a still-free
    /// phase in this poll, or null. The first poll only primes silently.
    public AgentSession? Observe(IReadOnlyList<AgentSession> sessions)
    {
        // Busy sessions already present at start are recorded without reporting, so launching
        // never announces a finish.
        if (!primed)
        {
            primed = true;
            // ToDictionary throws on duplicate ids; later polls let the last duplicate win.
            seen = sessions.ToDictionary(s => s.Id, s => s.Phase);
            return null;
        }

        AgentSession? finished = null;
        var next = new Dictionary<string, AgentPhase>();
        foreach (AgentSession session in sessions)
        {
            bool wasBusy = seen.TryGetValue(session.Id, out AgentPhase was) && was == AgentPhase.Busy;
            bool nowFree = session.Phase is AgentPhase.Waiting or AgentPhase.Success;
            // Among several finishes in one poll the latest Since wins; ties go to the later
            // session in the list.
            if (wasBusy && nowFree && (finished is null || session.Since >= finished.Since))
            {
                finished = session;
            }

            next[session.Id] = session.Phase;
        }

        seen = next;
        return finished;
    }
}
