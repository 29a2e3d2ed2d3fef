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
