/*
 * Keeps string key/value secrets in a single file encrypted with Windows DPAPI for the current
 * user. Read, Write and Delete each hold the lock, then call Load, which decrypts and deserializes
 * the file on first use and afterwards returns the cached dictionary. Write and Delete change that
 * shared dictionary and pass it to Save, which encrypts it to a temporary file and moves that over
 * the real one. A missing, unreadable or undecryptable file loads as an empty set, and a failed
 * save keeps changes in memory only.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Melrotro.Platform.Windows;

/// <summary>Secrets in a DPAPI-encrypted, CurrentUser-scoped file under the app data folder.</summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows10.0.19041.0")]
internal sealed class WindowsSecrets : ISecretStore
{
    /// <summary>
    /// Mixed into both Protect and Unprotect, so the file only decrypts with this same derived
    /// value.
    /// </summary>
    private static readonly byte[] Entropy =
        SHA256.HashData(Encoding.UTF8.GetBytes("melrotro:secrets:v1"));

    private readonly string path;
    /// <summary>
    /// Null until the first Load; after that it is the one dictionary every call reads and changes.
    /// </summary>
    private Dictionary<string, string>? cache;
    private readonly System.Threading.Lock gate = new();

    public WindowsSecrets(string dataFolder) =>
        path = Path.Combine(dataFolder, "secrets.dat");

    public string? Read(string key)
    {
        using (gate.EnterScope())
        {
            return Load().TryGetValue(key, out var value) ? value : null;
        }
    }

    public void Write(string key, string value)
    {
        using (gate.EnterScope())
        {
            var dict = Load();
            dict[key] = value;
            Save(dict);
        }
    }

    public void Delete(string key)
    {
        using (gate.EnterScope())
        {
            var dict = Load();
            // Saves only when the key existed, so deleting an absent key leaves the file
            // untouched.
            if (dict.Remove(key)) Save(dict);
        }
    }

    private Dictionary<string, string> Load()
    {
        if (cache is not null) return cache;
        if (!File.Exists(path))
        {
            return cache = new Dictionary<string, string>(StringComparer.Ordinal);
        }

        try
        {
            var plain = ProtectedData.Unprotect(File.ReadAllBytes(path), Entropy,
                DataProtectionScope.CurrentUser);
            // Deserialize yields null for a JSON literal null, which falls back to an empty
            // dictionary.
            return cache =
                   JsonSerializer.Deserialize<Dictionary<string, string>>(plain)
                   ?? new Dictionary<string, string>(StringComparer.Ordinal);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
            or CryptographicException or JsonException)
        {
            return cache = new Dictionary<string, string>(StringComparer.Ordinal);
        }
    }

    private void Save(Dictionary<string, string> dict)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            var cipher = ProtectedData.Protect(JsonSerializer.SerializeToUtf8Bytes(dict), Entropy,
                DataProtectionScope.CurrentUser);
            // Writing to a temporary file and then moving it over the target means the target
            // holds either the old or the new encrypted content, never a partial write.
            var temp = path + ".tmp";
            File.WriteAllBytes(temp, cipher);
            File.Move(temp, path, overwrite: true);
            cache = dict;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or CryptographicException)
        {
            // Reads in this process still see the change even though the file was not updated.
            cache = dict; // memory-only this session
        }
    }
}
