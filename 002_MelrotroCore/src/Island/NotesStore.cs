namespace Melrotro.Core.Island;

/// One note: its text, when it was last edited, and the styles its body is shown in.
public sealed record NoteItem(Guid Id, string Body, DateTimeOffset Edited,
    bool Large = false, bool Bold = false, bool Italic = false, bool Underline = false);

/// The notes, saved whole to notes.json on every change.
public sealed class NotesStore(string? path) : JsonListStore<NoteItem>(path)
{
    /// Most recently edited first.
    public IReadOnlyList<NoteItem> Ordered()
    {
        lock (gate) return items.OrderByDescending(note => note.Edited).ToList();
    }

    public NoteItem? Find(Guid id)
    {
        lock (gate) return items.Find(note => note.Id == id);
    }

    /// A new empty note, already stored.
    public NoteItem Add()
    {
        var note = new NoteItem(Guid.NewGuid(), string.Empty, DateTimeOffset.UtcNow);
        Change(list => list.Add(note));
        return note;
    }

    /// Same text as stored changes nothing, so the note keeps its place and date.
    public void Update(Guid id, string body) =>
        Replace(id, note => note.Body == body ? note : note with { Body = body, Edited = DateTimeOffset.UtcNow });

    public void ToggleStyle(Guid id, NoteStyle style) => Replace(id, note => style switch
    {
        NoteStyle.Size => note with { Large = !note.Large },
        NoteStyle.Bold => note with { Bold = !note.Bold },
        NoteStyle.Italic => note with { Italic = !note.Italic },
        _ => note with { Underline = !note.Underline },
    });

    public void Delete(Guid id) => Change(list => list.RemoveAll(note => note.Id == id));

    void Replace(Guid id, Func<NoteItem, NoteItem> edit) => Replace(note => note.Id == id, edit);
}
