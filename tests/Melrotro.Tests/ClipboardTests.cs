using Melrotro.Core.Clipboard;
using Xunit;

namespace Melrotro.Tests;

public sealed class ClipboardTests
{
    [Fact]
    public void EachKindDropsItsOldestUnpinnedPastItsCapAndKeepsPinned()
    {
        var at = new DateTimeOffset(2026, 3, 1, 12, 0, 0, TimeSpan.Zero);
        var archive = new MemoryClipboardArchive();
        // Pinned entries count toward the cap. Of four texts with a cap of 2, the pinned "keep"
        // stays and the oldest unpinned, "a" then "b", are dropped.
        var store = new ClipboardStore(archive, maxText: 2, maxImages: 1);
        var pinned = ClipboardEntry.ForText("keep", at) with { Pinned = true };
        var oldImage = ClipboardEntry.ForImage([1], 1, 1, at.AddMinutes(1));
        var newImage = ClipboardEntry.ForImage([2], 1, 1, at.AddMinutes(5));

        store.Record(pinned);
        store.Record(oldImage);
        store.Record(ClipboardEntry.ForText("a", at.AddMinutes(2)));
        store.Record(ClipboardEntry.ForText("b", at.AddMinutes(3)));
        store.Record(ClipboardEntry.ForText("c", at.AddMinutes(4)));
        store.Record(newImage);

        Assert.Equal(["keep", "c"], store.Entries.Where(e => e.Kind == ClipboardKind.Text).Select(e => e.Text));
        Assert.Equal([newImage.Id], store.Entries.Where(e => e.Kind == ClipboardKind.Image).Select(e => e.Id));
        // A dropped image loses its stored bytes too, not just its list entry.
        Assert.Null(archive.LoadImage(oldImage.Id));
        Assert.Equal(store.Entries, archive.Saved);

        // Unpinning moves an entry below the pinned ones at once, in the list and the saved index.
        store.Pin(pinned.Id, false);
        // "keep" is older, 12:00 against 12:04, so once unpinned it sorts after "c".
        Assert.Equal(["c", "keep"], store.Entries.Where(e => e.Kind == ClipboardKind.Text).Select(e => e.Text));
        Assert.Equal(store.Entries, archive.Saved);
    }
}
