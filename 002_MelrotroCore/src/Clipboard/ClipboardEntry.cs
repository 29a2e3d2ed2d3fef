using System.Text.Json.Serialization;

namespace Melrotro.Core.Clipboard;

/// <summary>
/// Clipboard archive entry — an immutable snapshot of one clipboard item
/// the user copied. The archive is plain data: which OS API produced it
/// lives on the outside (a platform source in app land), so this type
/// stays identical across the merged history that backs search.
///
/// `Text` is null for image entries, `Png`/`Width`/`Height` are null for
/// text ones, and `Png` travels through IO for clarity but disk-backed
/// stores drop it during serialization — a freshly loaded text-only
/// archive must not inflate into bytes on the next save.
///
/// Equality covers the full payload as value-record semantics require;
/// `Png` is compared by reference, so two snapshots only compare equal
/// when they share the same byte array.
/// </summary>
public sealed record ClipboardEntry
{
    /// <summary>
    /// Row key for the persisted index and the per-entry image sidecar.
    /// </summary>
    public Guid Id { get; init; } = Guid.NewGuid();

    /// <summary>
    /// When the clipboard held this item. A default value is stamped with
    /// the store's clock when the entry is recorded.
    /// </summary>
    public DateTimeOffset At { get; init; }

    /// <summary>
    /// Selects which payload field is set: Text for Text, Png with Width and Height for Image,
    /// FilePath for FileRef. Preview and the store's search both switch on it.
    /// </summary>
    public ClipboardKind Kind { get; init; }

    /// <summary>UTF-8 payload for text entries. Null for image and file entries.</summary>
    public string? Text { get; init; }

    /// <summary>
    /// Absolute path for a file reference — a file (or folder) the user
    /// copied in Explorer. Null outside file entries.
    /// </summary>
    public string? FilePath { get; init; }

    /// <summary>
    /// Display name of the foreground window at copy time, when the OS
    /// API exposes it. Treated as bookmark metadata by the store —
    /// persisted on disk but not part of dedup, so the same text copied
    /// from two applications still collapses into one entry. Null when
    /// unknown.
    /// </summary>
    public string? SourceApp { get; init; }

    /// <summary>
    /// Bookmarked entries. Pinned entries skip the bounded eviction;
    /// callers flip this through <c>ClipboardStore.Pin</c>.
    /// </summary>
    public bool Pinned { get; init; }

    /// <summary>PNG-encoded payload for image entries. Null for text and file entries.</summary>
    [JsonIgnore]
    public byte[]? Png { get; init; }

    /// <summary>Pixel dimensions of the image when known. Null for text and file entries.</summary>
    public int? Width { get; init; }
    /// <summary>
    /// Width and Height are nullable because a capture may not know the dimensions; a null means
    /// unknown, not zero.
    /// </summary>
    public int? Height { get; init; }

    /// <summary>
    /// Leaves At at its argument; passing default lets the store stamp its own clock on Record. Id
    /// is fresh per call, so two calls never share a key.
    /// </summary>
    public static ClipboardEntry ForText(string text, DateTimeOffset at, string? sourceApp = null) => new()
    {
        At = at,
        Kind = ClipboardKind.Text,
        Text = text,
        SourceApp = sourceApp,
    };

    /// <summary>
    /// The byte array is held as given, and since equality compares Png by reference, a caller that
    /// mutates it afterwards changes the stored entry too.
    /// </summary>
    public static ClipboardEntry ForImage(byte[] png, int? width, int? height, DateTimeOffset at, string? sourceApp = null) => new()
    {
        At = at,
        Kind = ClipboardKind.Image,
        Png = png,
        Width = width,
        Height = height,
        SourceApp = sourceApp,
    };

    /// <summary>
    /// The path is stored as given; Preview derives the basename, so a root path such as "C:\"
    /// shows in full.
    /// </summary>
    public static ClipboardEntry ForFile(string path, DateTimeOffset at, string? sourceApp = null) => new()
    {
        At = at,
        Kind = ClipboardKind.FileRef,
        FilePath = path,
        SourceApp = sourceApp,
    };

    /// <summary>
    /// Short label for list rows. Image entries skip `png` on purpose:
    /// a binding evaluating this per row must not allocate a throwaway
    /// decoder for every paint. File references show the basename — the
    /// full path lives in `FilePath` for callers that want it whole.
    /// </summary>
    [JsonIgnore]
    public string Preview => Kind switch
    {
        ClipboardKind.Text => (Text ?? "").Trim(),
        // Just the name; the full path lives in FilePath, and an empty
        // basename value (root path, trailing separator) falls back to
        // it so the row is never blank.
        ClipboardKind.FileRef => Path.GetFileName(FilePath ?? "") is { Length: > 0 } name ? name : (FilePath ?? ""),
        _ => "",
    };
}
