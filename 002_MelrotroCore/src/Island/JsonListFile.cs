using System.Text.Json;
using Melrotro.Core.Support;

namespace Melrotro.Core.Island;

/// A list kept whole in one JSON file; a null path keeps it in memory only.
internal static class JsonListFile
{
    /// A missing or unreadable file gives an empty list.
    public static List<T> Load<T>(string? path)
    {
        try
        {
            return path is not null && File.Exists(path)
                ? JsonSerializer.Deserialize<List<T>>(File.ReadAllBytes(path), NotchJson.Options) ?? []
                : [];
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException) { return []; }
    }

    public static void Save<T>(string? path, IReadOnlyList<T> items)
    {
        if (path is null) return;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // Written beside the target and moved over it, so a crash mid-write keeps the old list.
            var temp = path + ".tmp";
            File.WriteAllBytes(temp, JsonSerializer.SerializeToUtf8Bytes(items, NotchJson.Options));
            File.Move(temp, path, overwrite: true);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }
}

/// A store of one list kept whole in a JSON file: each change edits a copy, swaps it in, saves it
/// and announces it; a change that changes nothing does neither.
public abstract class JsonListStore<T>
{
    readonly string? path;
    protected readonly System.Threading.Lock gate = new();
    // Swapped rather than changed in place, so a list handed out never changes under its reader.
    protected List<T> items;

    /// A null path keeps the list in memory only.
    protected JsonListStore(string? path)
    {
        this.path = path;
        items = JsonListFile.Load<T>(path);
    }

    protected void Replace(Predicate<T> match, Func<T, T> edit) => Change(list =>
    {
        var at = list.FindIndex(match);
        if (at >= 0) list[at] = edit(list[at]);
    });

    protected void Change(Action<List<T>> edit)
    {
        lock (gate)
        {
            var fresh = new List<T>(items);
            edit(fresh);
            // An unknown id or an unchanged item writes and announces nothing.
            if (fresh.SequenceEqual(items)) return;
            items = fresh;
            JsonListFile.Save(path, fresh);
        }
        // Fired outside the lock, so handlers may call back in.
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler? Changed;
}
