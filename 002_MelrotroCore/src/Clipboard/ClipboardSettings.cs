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
    public int MaxText { get; init; } = ClipboardStore.DefaultMaxText;
    /// <summary>
    /// Defaults are ClipboardStore.DefaultMaxText and DefaultMaxImages, so the two sets of defaults
    /// cannot drift apart.
    /// </summary>
    public int MaxImages { get; init; } = ClipboardStore.DefaultMaxImages;
}
