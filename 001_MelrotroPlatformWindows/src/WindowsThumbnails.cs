/*
 * Turns a file's shell-associated icon into PNG bytes scaled to a square of the requested size.
 * PngAsync runs the work on the thread pool and raises the size to at least 16, then Render looks
 * up a concurrent cache keyed by path and size before encoding. Failures produce null, and that
 * null is cached like any image.
 */
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace Melrotro.Platform.Windows;

/// <summary>
/// Per-format thumbnail via the shell associated icon, cached in memory per path and size.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows10.0.19041.0")]
internal sealed class WindowsThumbnails : IFileThumbnails
{
    private readonly ConcurrentDictionary<(string Path, int Pixels), byte[]?> cache = new();

    public Task<byte[]?> PngAsync(string path, int pixels, CancellationToken cancellationToken = default) =>
        Task.Run(() => Render(path, Math.Max(16, pixels)), cancellationToken);

    private byte[]? Render(string path, int pixels) =>
        cache.GetOrAdd((path, pixels), key => Encode(key.Path, key.Pixels));

    private static byte[]? Encode(string path, int pixels)
    {
        try
        {
            using var icon = Icon.ExtractAssociatedIcon(path);
            if (icon is null) return null;

            using var source = icon.ToBitmap();
            using var target = new Bitmap(pixels, pixels);
            using (var graphics = Graphics.FromImage(target))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                // Stretches the icon to fill the whole target square, whatever its native size.
                graphics.DrawImage(source, new Rectangle(0, 0, pixels, pixels));
            }

            using var stream = new MemoryStream();
            target.Save(stream, ImageFormat.Png);
            return stream.ToArray();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
            or ArgumentException or ExternalException or InvalidOperationException)
        {
            return null;
        }
    }
}
