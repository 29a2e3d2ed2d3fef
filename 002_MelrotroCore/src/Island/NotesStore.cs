namespace Melrotro.Core.Island;

/// One note: its text, when it was last edited, and the styles its body is shown in.
public sealed record NoteItem(Guid Id, string Body, DateTimeOffset Edited,
    bool Large = false, bool Bold = false, bool Italic = false, bool Underline = false);

/// The notes, saved whole to notes.json on every change.
public sealed class NotesStore
{
    readonly string? path;
    readonly System.Threading.Lock gate = new();
    // Swapped rather than changed in place, so a list handed out never changes under its reader.
    List<NoteItem> items;

    /// A null path keeps the notes in memory only.
    public NotesStore(string? path)
    {
        this.path = path;
        items = JsonListFile.Load<NoteItem>(path);
    }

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

    void Replace(Guid id, Func<NoteItem, NoteItem> edit) => Change(list =>
    {
        var at = list.FindIndex(note => note.Id == id);
        if (at >= 0) list[at] = edit(list[at]);
    });

    void Change(Action<List<NoteItem>> edit)
    {
        lock (gate)
        {
            var fresh = new List<NoteItem>(items);
            edit(fresh);
            // An unknown id or an unchanged note writes and announces nothing.
            if (fresh.SequenceEqual(items)) return;
            items = fresh;
            JsonListFile.Save(path, fresh);
        }
        // Fired outside the lock, so handlers may call back in.
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler? Changed;
}
