namespace Melrotro.Core.Island;

/// One task of the Todos tab.
public sealed record TodoItem(Guid Id, string Title, bool Done = false, bool Priority = false);

/// The tasks, newest first, saved whole to todos.json on every change.
public sealed class TodoStore(string? path) : JsonListStore<TodoItem>(path)
{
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

    void Replace(Guid id, Func<TodoItem, TodoItem> edit) => Replace(item => item.Id == id, edit);
}
