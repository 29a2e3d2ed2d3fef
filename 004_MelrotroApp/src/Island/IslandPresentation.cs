using Melrotro.App.Notch;
using Melrotro.Core.Clipboard;
using Melrotro.Core.Island;
using Melrotro.Core.Settings;
using Melrotro.Core.Usage;

namespace Melrotro.App.Island;

/// <summary>
/// What the island's tab views read from the host, taken afresh on each Refresh so every view of
/// one refresh sees the same state.
/// </summary>
internal sealed class IslandPresentation
{
    public IslandPresentation(NotchHost host)
    {
        Host = host;
        Refresh();
    }

    public NotchHost Host { get; }
    public AppSettings Settings { get; private set; } = null!;
    public IslandTab Tab { get; private set; }
    public IReadOnlyList<UsageReading>? Readings { get; private set; }
    public IReadOnlyList<ClipboardEntry> ClipboardEntries { get; private set; } = [];

    public void Refresh()
    {
        Settings = Host.Settings;
        Tab = Host.State.Tab;
        Readings = Host.Readings;
        ClipboardEntries = Host.ClipboardEntries;
    }
}
