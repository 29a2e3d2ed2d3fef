using System.Text.Json;
using System.Text.Json.Serialization;
using Melrotro.Core.Support;

namespace Melrotro.Core.Island;

/// <summary>
/// One countdown. Length is its full run in seconds; Remaining is what was left at Start, the
/// moment it last resumed. A paused session has no Start and keeps Remaining as it stood.
/// </summary>
public sealed record TimerSession(Guid Id, TimerMode Mode, double Length, DateTimeOffset? Start, double Remaining)
{
    [JsonIgnore]
    public bool Running => Start is not null;

    /// Seconds left now, never below zero.
    [JsonIgnore]
    public double LeftNow =>
        Math.Max(0, Start is { } at ? Remaining - (DateTimeOffset.UtcNow - at).TotalSeconds : Remaining);
}

/// <summary>
/// The Timer tab's sessions and the minutes and mode the next one starts with. Sessions are kept
/// in timers.json, so a running countdown survives a restart; a null path keeps them in memory.
/// </summary>
public sealed class TimerCenter
{
    readonly string? path;
    readonly System.Threading.Lock gate = new();
    List<TimerSession> sessions = [];
    TimerMode mode;

    public TimerCenter(string? path)
    {
        this.path = path;
        sessions = JsonListFile.Load<TimerSession>(path);
    }

    /// Length of the next session, 1 to 90 (the ruler's span).
    public int Minutes { get; private set; } = 25;

    public TimerMode Mode
    {
        get => mode;
        set
        {
            if (mode == value) return;
            mode = value;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// Oldest first; a list handed out never changes under its reader.
    public IReadOnlyList<TimerSession> Sessions { get { lock (gate) return sessions; } }

    public bool HasRunning => Sessions.Any(session => session.Running);

    public double Left(TimerSession session) => session.LeftNow;

    public void SetMinutes(int minutes)
    {
        minutes = Math.Clamp(minutes, 1, 90);
        if (minutes == Minutes) return;
        Minutes = minutes;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// Starts a session of the chosen minutes in the current mode.
    public void Begin() => Change(list =>
        [.. list, new TimerSession(Guid.NewGuid(), Mode, Minutes * 60, DateTimeOffset.UtcNow, Minutes * 60)]);

    /// Pauses the session at the index, or resumes it when paused.
    public void Toggle(int index) => Change(list => index < 0 || index >= list.Count ? null
        : list.Select((session, at) => at != index ? session
            : session.Running ? session with { Start = null, Remaining = session.LeftNow }
            : session with { Start = DateTimeOffset.UtcNow }).ToList());

    public void Cancel(int index) => Change(list => index < 0 || index >= list.Count ? null
        : list.Where((_, at) => at != index).ToList());

    /// Drops running sessions that reached zero; true when one did.
    public bool Tick() => Change(list => list.Any(Done) ? list.Where(session => !Done(session)).ToList() : null);

    static bool Done(TimerSession session) => session.Running && session.LeftNow <= 0;

    /// Applies an edit that returns the new list, or null for no change; saves and announces it.
    bool Change(Func<List<TimerSession>, List<TimerSession>?> edit)
    {
        lock (gate)
        {
            if (edit(sessions) is not { } next) return false;
            sessions = next;
            JsonListFile.Save(path, next);
        }
        Changed?.Invoke(this, EventArgs.Empty);
        return true;
    }

    public event EventHandler? Changed;
}
