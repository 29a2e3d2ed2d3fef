namespace Melrotro.Core.Island;

/// One task of the Todos tab.
public sealed record TodoItem(Guid Id, string Title, bool Done = false, bool Priority = false);

/// The tasks, newest first, saved whole to todos.json on every change.
public sealed class TodoStore
{
    readonly string? path;
    readonly System.Threading.Lock gate = new();
    // Swapped rather than changed in place, so a list handed out never changes under its reader.
    List<TodoItem> items;

    /// A null path keeps the tasks in memory only.
    public TodoStore(string? path)
    {
        this.path = path;
        items = JsonListFile.Load<TodoItem>(path);
    }

    /// Open tasks before done ones, starred first, at most <paramref name="limit"/>.
    public IReadOnlyList<TodoItem> Visible(bool showDone, int limit)
    {
        lock (gate)
            return items.Where(item => showDone || !item.Done)
                .OrderBy(item => item.Done).ThenByDescending(item => item.Priority)
                .Take(limit).ToList();
    }

    /// Empty text adds nothing.
    public void Add(string title)
    {
        if (title.Length == 0) return;
        Change(list => list.Insert(0, new TodoItem(Guid.NewGuid(), title)));
    }

    public void Delete(Guid id) => Change(list => list.RemoveAll(item => item.Id == id));

    public void ToggleDone(Guid id) => Replace(id, item => item with { Done = !item.Done });

    public void TogglePriority(Guid id) => Replace(id, item => item with { Priority = !item.Priority });

    void Replace(Guid id, Func<TodoItem, TodoItem> edit) => Change(list =>
    {
        var at = list.FindIndex(item => item.Id == id);
        if (at >= 0) list[at] = edit(list[at]);
    });

    void Change(Action<List<TodoItem>> edit)
    {
        lock (gate)
        {
            var fresh = new List<TodoItem>(items);
            edit(fresh);
            // An unknown id changes nothing, so nothing is written or announced.
            if (fresh.SequenceEqual(items)) return;
            items = fresh;
            JsonListFile.Save(path, fresh);
        }
        // Fired outside the lock, so handlers may call back in.
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler? Changed;
}
