using System;
using System.Collections.Generic;

namespace Melrotro.Core.Clipboard;

/// Persists the clipboard history and the images captured with it.
public interface IClipboardArchive
{
    IReadOnlyList<ClipboardEntry> Load();
    void Save(IReadOnlyList<ClipboardEntry> entries);
    /// <summary>
    /// Images are stored per entry id, apart from the entry list that Save writes. Null means no
    /// image is stored for that id.
    /// </summary>
    byte[]? LoadImage(Guid id);
    void SaveImage(Guid id, byte[] png);
    void DeleteImage(Guid id);
}
