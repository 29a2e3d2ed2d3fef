/*
 * Keeps the clipboard history and its image bytes either on disk or in memory, behind one archive
 * interface. The disk version serializes the whole entry list to one JSON file and stores each
 * image as its own file named from the entry id. Both of its writers write a ".tmp" sibling first
 * and then move it over the target. Failed reads come back empty or null, and failed writes are
 * dropped silently.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Melrotro.Core.Support;

namespace Melrotro.Core.Clipboard;

/// <summary>
/// The clipboard archive as files: the list at <see cref="FileName"/> in the data folder, one
/// PNG per image item beside it. The snapshot is rewritten whole on every change. File errors
/// are swallowed: loading yields nothing and saving is skipped.
/// </summary>
public sealed class JsonClipboardArchive : IClipboardArchive
{
    /// <summary>The list file's name inside the data folder.</summary>
    public const string FileName = "clipboard.json";

    /// <summary>The image folder's name inside the data folder.</summary>
    public const string ImagesFolder = "clipboard-images";

    private readonly string jsonPath;
    private readonly string imagesPath;

    public JsonClipboardArchive(string dataFolder)
    {
        jsonPath = Path.Combine(dataFolder, FileName);
        imagesPath = Path.Combine(dataFolder, ImagesFolder);
    }

    public IReadOnlyList<ClipboardEntry> Load()
    {
        try
        {
            if (!File.Exists(jsonPath))
            {
                // A missing list file counts as an empty archive, as on a first run.
                return [];
            }
            // A file holding the JSON literal null deserializes to null, which is also turned into
            // an empty list.
            return JsonSerializer.Deserialize<List<ClipboardEntry>>(File.ReadAllBytes(jsonPath), NotchJson.Options) ?? [];
        }
        catch (Exception exc) when (exc is IOException or System.Text.Json.JsonException or UnauthorizedAccessException)
        {
            return [];
        }
    }

    public void Save(IReadOnlyList<ClipboardEntry> entries)
    {
        try
        {
            // Creating the data folder first lets the very first save succeed when the folder does
            // not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(jsonPath)!);
            string tmpPath = jsonPath + ".tmp";
            File.WriteAllBytes(tmpPath, JsonSerializer.SerializeToUtf8Bytes(entries, NotchJson.Options));
            // Because the full content is written to the temporary file before the move, a write
            // that fails leaves the previous list file in place.
            File.Move(tmpPath, jsonPath, overwrite: true);
        }
        catch (Exception exc) when (exc is IOException or UnauthorizedAccessException)
        {
        }
    }

    public byte[]? LoadImage(Guid id)
    {
        try
        {
            string path = ImagePath(id);
            // A missing image returns null, the same as a read error, so callers cannot tell the
            // two apart.
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
        catch (Exception exc) when (exc is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public void SaveImage(Guid id, byte[] png)
    {
        if (png is null)
        {
            return;
        }
        try
        {
            Directory.CreateDirectory(imagesPath);
            string path = ImagePath(id);
            string tmpPath = path + ".tmp";
            File.WriteAllBytes(tmpPath, png);
            File.Move(tmpPath, path, overwrite: true);
        }
        catch (Exception exc) when (exc is IOException or UnauthorizedAccessException)
        {
        }
    }

    public void DeleteImage(Guid id)
    {
        try
        {
            string path = ImagePath(id);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception exc) when (exc is IOException or UnauthorizedAccessException)
        {
        }
    }

    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens, so each id maps to exactly one file
    /// name.
    /// </summary>
    private string ImagePath(Guid id) => Path.Combine(imagesPath, id.ToString("N") + ".png");
}

/// <summary>The clipboard archive in memory.</summary>
public sealed class MemoryClipboardArchive : IClipboardArchive
{
    /// <summary>The entries most recently saved — what tests inspect.</summary>
    public IReadOnlyList<ClipboardEntry> Saved { get; private set; } = [];

    private readonly Dictionary<Guid, byte[]> images = [];

    /// <summary>
    /// Returns the very list object last passed to Save, not a copy.
    /// </summary>
    public IReadOnlyList<ClipboardEntry> Load() => Saved;

    public void Save(IReadOnlyList<ClipboardEntry> entries) => Saved = entries;

    public byte[]? LoadImage(Guid id) => images.GetValueOrDefault(id);

    public void SaveImage(Guid id, byte[] png)
    {
        if (png is null)
        {
            return;
        }
        images[id] = png;
    }

    /// <summary>
    /// Removing an id that is not present does nothing.
    /// </summary>
    public void DeleteImage(Guid id) => images.Remove(id);
}
