namespace Melrotro.Core.Activity;

/// When the running editor was launched, or nothing when no editor is known to run.
public sealed record CursorEditorPresence(DateTimeOffset? Launch)
{
    /// <summary>
    /// A sentinel value; WaitIsLive compares against Launch directly, so MinValue would make every
    /// dated wait count as live.
    /// </summary>
    public static DateTimeOffset UnknownLaunch => DateTimeOffset.MinValue;
}
