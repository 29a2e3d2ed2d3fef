using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Melrotro.Core.Support;

namespace Melrotro.Core.Usage;

/// Keeps the last readings on disk with a temp-file + move, so a crash mid-write
/// never leaves a half-document behind.
public sealed class JsonReadingArchive : IReadingArchive
{
    public const string FileName = "last-readings.json";
    public string Path { get; }

    public JsonReadingArchive(string path) => Path = path;

    public IReadOnlyList<UsageReading>? Load()
    {
        try
        {
            if (!File.Exists(Path)) return null;
            byte[] data = File.ReadAllBytes(Path);
            return JsonSerializer.Deserialize<List<UsageReading>>(data, NotchJson.Options);
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return null; // a corrupt archive is not worth crashing over
        }
    }

    public void Save(IReadOnlyList<UsageReading> readings)
    {
        try
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path)!);
            // The temp file sits beside the target, so the move replaces the file in one step.
            string tmp = Path + ".tmp";
            File.WriteAllBytes(tmp, JsonSerializer.SerializeToUtf8Bytes(readings, NotchJson.Options));
            File.Move(tmp, Path, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Losing the last snapshot is harmless; losing the app is not.
        }
    }
}

/// <summary>
/// Holds the list it was given with no copy, so later changes to that list show through.
/// </summary>
public sealed class MemoryReadingArchive : IReadingArchive
{
    public IReadOnlyList<UsageReading>? Saved { get; private set; }
    public MemoryReadingArchive(IReadOnlyList<UsageReading>? initial = null) => Saved = initial;
    public IReadOnlyList<UsageReading>? Load() => Saved;
    public void Save(IReadOnlyList<UsageReading> readings) => Saved = readings;
}
