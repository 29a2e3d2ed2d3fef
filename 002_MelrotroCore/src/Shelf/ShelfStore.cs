using System.Globalization;

namespace Melrotro.Core.Shelf;

/// One file or folder on the shelf, by its full path.
public sealed record ShelfFile(string FullPath)
{
    /// The last path part; a root such as "C:\" shows whole.
    public string DisplayName =>
        Path.GetFileName(FullPath.TrimEnd('/', '\\')) is { Length: > 0 } name ? name : FullPath;
}

/// <summary>
/// The shelf: paths listed one a line in shelf.txt, in shelf order, and a Shelf folder for the
/// copies it makes itself (pasted text and images, screen clips). A null list path keeps the
/// order in memory; a null folder puts copies in the temp folder.
/// </summary>
public sealed class ShelfStore
{
    readonly string? listPath;
    readonly string folder;
    readonly System.Threading.Lock gate = new();
    List<ShelfFile> files = [];

    public ShelfStore(string? listPath, string? folder)
    {
        this.listPath = listPath;
        this.folder = folder ?? Path.Combine(Path.GetTempPath(), "Melrotro Shelf");
        try
        {
            // Paths gone from disk since the last run are left out.
            if (listPath is not null && File.Exists(listPath))
                files = File.ReadAllLines(listPath).Where(Exists).Distinct().Select(line => new ShelfFile(line)).ToList();
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }

    /// In shelf order; a list handed out never changes under its reader.
    public IReadOnlyList<ShelfFile> Files { get { lock (gate) return files; } }

    /// Whether the path is one of the system's screen clips: short-lived PNGs in a ScreenClip
    /// folder, which the shelf must copy before they are swept away.
    public static bool IsScreenClip(string path) =>
        path.Split('/', '\\').Contains("ScreenClip", StringComparer.OrdinalIgnoreCase);

    /// Puts an existing file or folder at the end of the shelf; one already there stays put.
    public ShelfFile? ImportPath(string path)
    {
        if (!Exists(path)) return null;
        var full = Path.GetFullPath(path);
        ShelfFile? file;
        lock (gate)
        {
            file = files.Find(item => item.FullPath == full);
            if (file is not null) return file;
            file = new ShelfFile(full);
            files = [.. files, file];
            Save();
        }
        Changed?.Invoke(this, EventArgs.Empty);
        return file;
    }

    /// Off the caller's thread, for drops of many or slow files.
    public Task<ShelfFile?> ImportPathAsync(string path) => Task.Run(() => ImportPath(path));

    /// Copies the file into the Shelf folder as "prefix date" and shelves the copy; null when the
    /// file is gone.
    public ShelfFile? ImportCopy(string path, string prefix)
    {
        if (!File.Exists(path)) return null;
        var copy = Fresh(prefix, Path.GetExtension(path));
        File.Copy(path, copy);
        return ImportPath(copy);
    }

    public ShelfFile? ImportImage(byte[] png)
    {
        var copy = Fresh("Imagem", ".png");
        File.WriteAllBytes(copy, png);
        return ImportPath(copy);
    }

    public ShelfFile? ImportText(string text)
    {
        var copy = Fresh("Texto", ".txt");
        File.WriteAllText(copy, text);
        return ImportPath(copy);
    }

    public void Move(int from, int to)
    {
        lock (gate)
        {
            if (from == to || from < 0 || to < 0 || from >= files.Count || to >= files.Count) return;
            var next = files.ToList();
            var file = next[from];
            next.RemoveAt(from);
            next.Insert(to, file);
            files = next;
            Save();
        }
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// Takes the path off the shelf; a copy the shelf made itself is deleted with it.
    public void Remove(string path)
    {
        lock (gate)
        {
            if (files.All(file => file.FullPath != path)) return;
            files = files.Where(file => file.FullPath != path).ToList();
            Save();
        }
        if (Path.GetDirectoryName(path) == Path.GetFullPath(folder))
        {
            try { File.Delete(path); }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
        }
        Changed?.Invoke(this, EventArgs.Empty);
    }

    static bool Exists(string path) => path.Length > 0 && (File.Exists(path) || Directory.Exists(path));

    /// A new name in the Shelf folder, e.g. "Captura 2025-03-01 14.05.09.png", numbered on a clash.
    string Fresh(string prefix, string extension)
    {
        Directory.CreateDirectory(folder);
        var stem = Path.Combine(folder, prefix + " " + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss", CultureInfo.InvariantCulture));
        var path = stem + extension;
        for (var n = 2; File.Exists(path); n++) path = $"{stem} ({n}){extension}";
        return path;
    }

    void Save()
    {
        if (listPath is null) return;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(listPath)!);
            var temp = listPath + ".tmp";
            File.WriteAllLines(temp, files.Select(file => file.FullPath));
            File.Move(temp, listPath, overwrite: true);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }

    public event EventHandler? Changed;
}
