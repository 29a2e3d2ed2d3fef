using System;
using System.Collections.Generic;
using System.Linq;
using Melrotro.Core.Settings;

namespace Melrotro.Core.Usage;

/// Which readings the ring shows, and in what order. Settings is the source
/// of truth: disabling a provider removes it here even while its reading is in
/// memory, and nickname saves rename the visible provider.
public static class ReadingOrder
{
    public static IReadOnlyList<UsageReading> Visible(
        IReadOnlyList<UsageReading> quota,
        IReadOnlyList<UsageReading> models,
        AppSettings settings,
        UsageReading? pricing = null)
    {
        var byId = new Dictionary<string, UsageReading>();
        // If two readings share an Id, the later one wins. Readings that don't show a ring never
        // appear.
        foreach (UsageReading reading in quota.Where(r => r.ShowsRing))
            byId[reading.Id] = reading;

        AppLanguage language = settings.Appearance.Language;
        var visible = new List<UsageReading>();
        // Output order follows the account order in settings, not the order of the readings.
        foreach (AccountPreference preference in settings.Accounts.Where(a => a.Enabled))
        {
            if (byId.TryGetValue(preference.Id, out UsageReading? reading))
                visible.Add(preference.Nickname.Length == 0 ? reading : reading with { Name = preference.Nickname });
            else if (ConnectionCatalog.ShowsPlaceholder(preference.Id))
                visible.Add(ConnectionCatalog.Placeholder(preference.Id, preference.Nickname, language));

            // Model rows follow their account even when the account has neither a reading nor a
            // placeholder.
            visible.AddRange(models.Where(m => Belongs(m.Id, preference.Id)));
        }
        return visible;
    }

    /// Which model readings are listed under an account.
    private static bool Belongs(string modelId, string accountId) => accountId switch
    {
        "ollama-local" => modelId.StartsWith("ollama:", StringComparison.Ordinal),
        "lmstudio" => modelId.StartsWith("lmstudio:", StringComparison.Ordinal),
        _ when accountId.StartsWith(ConnectionCatalog.EndpointPrefix, StringComparison.Ordinal) =>
            modelId.Contains(accountId[ConnectionCatalog.EndpointPrefix.Length..], StringComparison.Ordinal),
        _ => false,
    };
}
