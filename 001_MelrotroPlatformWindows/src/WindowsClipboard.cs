using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using Melrotro.Core.Clipboard;

namespace Melrotro.Platform.Windows;

/// <summary>
/// Clipboard captures from the message sink's update notifications: a copied file list first, then
/// text, then a bitmap as PNG. Captured is raised on the sink's thread; the subscriber marshals.
/// </summary>
[SupportedOSPlatform("windows10.0.19041.0")]
internal sealed class WindowsClipboard : IClipboardSource, IDisposable
{
    private readonly WindowsMessageSink sink = new();

    public event EventHandler<ClipboardEntry>? Captured;

    public WindowsClipboard() => sink.ClipboardChanged += OnClipboardChanged;

    public void Dispose()
    {
        sink.ClipboardChanged -= OnClipboardChanged;
        sink.Dispose();
    }

    /// <summary>Puts the entry back as the only clipboard content.</summary>
    public Task RestoreAsync(ClipboardEntry entry)
    {
        // The sink window becomes the owner, which is how its own echo is told apart.
        if (!Native.OpenClipboard(sink.Hwnd)) return Task.CompletedTask;
        try
        {
            Native.EmptyClipboard();
            switch (entry.Kind)
            {
                case ClipboardKind.Text:
                    Native.SetClipboardData(Native.CfUnicodeText, Global(Encoding.Unicode.GetBytes(entry.Text + "\0")));
                    break;
                case ClipboardKind.Image when entry.Png is { } png:
                    using (var stream = new MemoryStream(png))
                    using (var bitmap = new Bitmap(stream))
                    {
                        // The clipboard owns the bitmap handle once it is set.
                        Native.SetClipboardData(Native.CfBitmap, bitmap.GetHbitmap());
                    }
                    break;
                case ClipboardKind.FileRef when entry.FilePath is { } path:
                    Native.SetClipboardData(Native.CfHdrop, Global(DropFiles(path)));
                    break;
            }
        }
        finally
        {
            Native.CloseClipboard();
        }
        return Task.CompletedTask;
    }

    private void OnClipboardChanged(object? sender, EventArgs e)
    {
        // A restore is not a new copy.
        if (Native.GetClipboardOwner() == sink.Hwnd || !Native.OpenClipboard(sink.Hwnd)) return;
        List<ClipboardEntry> entries;
        try
        {
            entries = Read();
        }
        catch (Exception ex) when (ex is ExternalException or ArgumentException)
        {
            // A bitmap GDI+ cannot read; an exception here would end the pump.
            entries = [];
        }
        finally
        {
            Native.CloseClipboard();
        }
        // Raised once the clipboard is closed again, so handlers never hold it.
        foreach (var entry in entries) Captured?.Invoke(this, entry);
    }

    // No time is given: the store stamps the entries it records.
    private static List<ClipboardEntry> Read()
    {
        if (Native.GetClipboardData(Native.CfHdrop) is var drop and not 0)
        {
            // One entry per copied file or folder.
            uint count = Native.DragQueryFile(drop, uint.MaxValue, null, 0);
            var files = new List<ClipboardEntry>();
            for (uint i = 0; i < count; i++) files.Add(ClipboardEntry.ForFile(DroppedFile(drop, i), default));
            return files;
        }
        if (Native.GetClipboardData(Native.CfUnicodeText) is var text and not 0)
        {
            var pointer = Native.GlobalLock(text);
            try
            {
                return Marshal.PtrToStringUni(pointer) is { Length: > 0 } value ? [ClipboardEntry.ForText(value, default)] : [];
            }
            finally
            {
                Native.GlobalUnlock(text);
            }
        }
        // Windows synthesizes CF_BITMAP from a copied CF_DIB.
        if (Native.GetClipboardData(Native.CfBitmap) is var handle and not 0)
        {
            using var image = Image.FromHbitmap(handle);
            using var stream = new MemoryStream();
            image.Save(stream, ImageFormat.Png);
            return [ClipboardEntry.ForImage(stream.ToArray(), image.Width, image.Height, default)];
        }
        return [];
    }

    private static string DroppedFile(nint drop, uint index)
    {
        var buffer = new char[Native.DragQueryFile(drop, index, null, 0) + 1];
        Native.DragQueryFile(drop, index, buffer, (uint)buffer.Length);
        return new string(buffer, 0, buffer.Length - 1);
    }

    /// <summary>
    /// DROPFILES: the path list starts at byte 20 and is wide (fWide at byte 16), ending in two nulls.
    /// </summary>
    private static byte[] DropFiles(string path)
    {
        var bytes = new byte[20 + (path.Length + 2) * 2];
        BitConverter.TryWriteBytes(bytes.AsSpan(0), 20);
        BitConverter.TryWriteBytes(bytes.AsSpan(16), 1);
        Encoding.Unicode.GetBytes(path, bytes.AsSpan(20));
        return bytes;
    }

    /// <summary>Moveable global memory holding the bytes, as SetClipboardData takes it.</summary>
    private static nint Global(byte[] bytes)
    {
        var memory = Native.GlobalAlloc(Native.GmemMoveable, (nuint)bytes.Length);
        Marshal.Copy(bytes, 0, Native.GlobalLock(memory), bytes.Length);
        Native.GlobalUnlock(memory);
        return memory;
    }
}
