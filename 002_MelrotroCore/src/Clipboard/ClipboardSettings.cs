namespace Melrotro.Core.Clipboard;

/// <summary>
/// Plain settings data; ClipboardStore takes its caps as constructor arguments, so these values
/// take effect only where a caller passes them through.
/// </summary>
public sealed record ClipboardSettings
{
    public bool Enabled { get; init; } = true;
    public bool KeepImages { get; init; } = true;

    /// <summary>
    /// Per-kind retention caps; unpinned text and image entries age out
    /// against theirs independently.
    /// </summary>
    public int MaxText { get; init; } = 200;
    /// <summary>
    /// Defaults match ClipboardStore.DefaultMaxText and DefaultMaxImages; change both together or
    /// the two sets of defaults drift apart.
    /// </summary>
    public int MaxImages { get; init; } = 50;
}
