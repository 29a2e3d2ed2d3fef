using System.Collections.Generic;

namespace Melrotro.Platform;

/// <summary>
/// Non-persistent secrets — the dev harness, and anywhere the OS store is unavailable. Values
/// are merely "present" until restart; nothing is ever written to disk, so an unavailable store
/// can never leak secrets into plaintext the way a file fallback would.
/// </summary>
public sealed class MemorySecrets : ISecretStore
{
    /// <summary>
    /// Plain dictionary with no locking: concurrent writers from several threads are not guarded
    /// here. Keys compare ordinally and case-sensitively.
    /// </summary>
    private readonly Dictionary<string, string> values = new();

    /// <summary>
    /// Null for a key never written or already deleted.
    /// </summary>
    public string? Read(string key) => values.GetValueOrDefault(key);

    /// <summary>
    /// Writing an existing key replaces its value rather than throwing.
    /// </summary>
    public void Write(string key, string value) => values[key] = value;

    /// <summary>
    /// Deleting an absent key is a no-op.
    /// </summary>
    public void Delete(string key) => values.Remove(key);
}
