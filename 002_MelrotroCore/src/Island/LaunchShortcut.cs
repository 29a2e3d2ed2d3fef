namespace Melrotro.Core.Island;

/// A launcher in the Shortcuts tab: its shown name and what it opens (app, file or address).
public sealed record LaunchShortcut(string Name, string Target);

public static class LaunchShortcuts
{
    /// The user's own shortcuts first, then every found one whose name none of them takes.
    public static IEnumerable<LaunchShortcut> Merge(IEnumerable<LaunchShortcut> custom, IEnumerable<LaunchShortcut> found)
    {
        var mine = custom.ToList();
        return mine.Concat(found.Where(f => !mine.Any(c => SameName(c.Name, f.Name))));
    }

    /// A custom shortcut wins over a found one of the same name.
    public static LaunchShortcut? Find(string name, IEnumerable<LaunchShortcut> custom, IEnumerable<LaunchShortcut> found) =>
        custom.FirstOrDefault(c => SameName(c.Name, name)) ?? found.FirstOrDefault(f => SameName(f.Name, name));

    static bool SameName(string a, string b) => string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
}
