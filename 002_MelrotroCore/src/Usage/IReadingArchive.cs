using System.Collections.Generic;

namespace Melrotro.Core.Usage;

/// Persists the last readings so the notch has the previous numbers before it refreshes.
public interface IReadingArchive
{
    /// <summary>
    /// Returns the readings from the last Save, so the notch has numbers before its first refresh.
    /// </summary>
    IReadOnlyList<UsageReading> Load();
    void Save(IReadOnlyList<UsageReading> readings);
}
