using System;
using System.Threading.Tasks;

namespace Melrotro.Core.Clipboard;

/// Reports what lands on the system clipboard and puts an entry back on it.
public interface IClipboardSource
{
    /// <summary>
    /// The captured entry is passed to handlers as the event argument.
    /// </summary>
    event EventHandler<ClipboardEntry>? Captured;
    Task RestoreAsync(ClipboardEntry entry);
}
