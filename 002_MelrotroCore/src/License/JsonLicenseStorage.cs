/*
 * Keeps a saved license and a fallback device id in a folder, as license.json and a device-id text
 * file; MemoryLicenseStorage holds both in memory. Load returns null when the file is absent or
 * cannot be read or parsed, and each write creates the folder first.
 */
using System.Text.Json;
using Melrotro.Core.Support;

namespace Melrotro.Core.License;

/// Guarda la licencia en un JSON suelto. Si no se puede leer, se empieza sin
/// licencia guardada.
public sealed class JsonLicenseStorage : ILicenseStorage
{
    private string folder;

    public JsonLicenseStorage(string folder)
    {
        this.folder = folder;
    }

    private string LicensePath => Path.Combine(folder, "license.json");
    private string DevicePath => Path.Combine(folder, "device-id");

    public string? FallbackDeviceId
    {
        get => File.Exists(DevicePath) ? File.ReadAllText(DevicePath).Trim() : null;
        set
        {
            Directory.CreateDirectory(folder);
            // A null value writes an empty file, so the getter then returns an empty string rather
            // than null.
            File.WriteAllText(DevicePath, value ?? "");
        }
    }

    public StoredLicense? Load()
    {
        try
        {
            return File.Exists(LicensePath)
                ? JsonSerializer.Deserialize<StoredLicense>(File.ReadAllBytes(LicensePath), NotchJson.Options)
                : null;
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public void Save(StoredLicense license)
    {
        Directory.CreateDirectory(folder);
        // Each save replaces the whole file.
        File.WriteAllBytes(LicensePath, JsonSerializer.SerializeToUtf8Bytes(license, NotchJson.Options));
    }
}

public sealed class MemoryLicenseStorage : ILicenseStorage
{
    public StoredLicense? Stored { get; private set; }
    public string? FallbackDeviceId { get; set; }

    public StoredLicense? Load() => Stored;
    public void Save(StoredLicense license) => Stored = license;
}
