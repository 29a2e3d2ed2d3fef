using System.Text.Json;
using Melrotro.Core.Support;

namespace Melrotro.Core.Settings;

/// <summary>Where the settings document lives. Real code uses the JSON file; tests memory.</summary>
public interface ISettingsStorage
{
    AppSettings? Load();
    void Save(AppSettings settings);

    /// <summary>True once the first-run auto-open marker exists.</summary>
    bool HasLaunchedBefore { get; set; }
}

/// <summary>Settings as JSON in settings.json under the given folder, saved via a temp file.</summary>
public sealed class JsonSettingsStorage : ISettingsStorage
{
    private readonly string folder;

    public JsonSettingsStorage(string folder) => this.folder = folder;

    public string SettingsPath => Path.Combine(folder, "settings.json");
    private string MarkerPath => Path.Combine(folder, ".launched");

    public bool HasLaunchedBefore
    {
        get => File.Exists(MarkerPath);
        set
        {
            // Clearing is ignored: once written, the marker is never removed through this
            // property.
            if (!value || File.Exists(MarkerPath)) return;
            Directory.CreateDirectory(folder);
            // Only the file's existence matters; its content is empty.
            File.WriteAllText(MarkerPath, "");
        }
    }

    public AppSettings? Load()
    {
        try
        {
            return File.Exists(SettingsPath)
                ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllBytes(SettingsPath), NotchJson.Options)
                : null;
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException) { return null; }
    }

    public void Save(AppSettings settings)
    {
        try
        {
            Directory.CreateDirectory(folder);
            var temp = SettingsPath + ".tmp";
            // Writing the whole document to a side file first means a crash mid-write leaves the
            // previous settings.json intact.
            File.WriteAllBytes(temp, JsonSerializer.SerializeToUtf8Bytes(settings, NotchJson.Options));
            File.Move(temp, SettingsPath, overwrite: true); // same-volume rename: no torn file
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }
}

/// <summary>In-memory storage for tests. Round-trips through the real JSON.</summary>
public sealed class MemorySettingsStorage : ISettingsStorage
{
    public string? Json { get; private set; }
    public bool HasLaunchedBefore { get; set; }
    /// <summary>
    /// Tests go through the same serializer options, so anything that does not survive JSON shows
    /// up in tests too.
    /// </summary>
    public AppSettings? Load() => Json is null ? null : JsonSerializer.Deserialize<AppSettings>(Json, NotchJson.Options);
    public void Save(AppSettings settings) => Json = JsonSerializer.Serialize(settings, NotchJson.Options);
}
