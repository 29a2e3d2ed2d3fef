using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace Melrotro.App.Notch;

internal sealed partial class SymbolMark
{
    private sealed partial class Coverage
    {
        /// <summary>
        /// The master in one flat color at full strength, kept per color; past TintCacheLimit
        /// colors the cache starts over.
        /// </summary>
        public Bitmap Tinted(Color color)
        {
            // Forcing full alpha into the key means colors that differ only in alpha share one
            // entry; the color's own alpha never reaches the pixels.
            var key = color.ToUInt32() | 0xFF000000;
            if (tints.TryGetValue(key, out var cached)) return cached;
            // The whole cache is dropped rather than one entry, which keeps it at most
            // TintCacheLimit bitmaps.
            if (tints.Count >= TintCacheLimit) tints.Clear();
            var bitmap = new WriteableBitmap(size, new Vector(96, 96), PixelFormats.Bgra8888, AlphaFormat.Premul);
            using (var frame = bitmap.Lock())
            {
                // The buffer is one full stride wide, so any padding past Width * 4 is written as
                // zeros.
                var row = new byte[frame.RowBytes];
                for (var y = 0; y < size.Height; y++)
                {
                    for (var x = 0; x < size.Width; x++)
                    {
                        // Premultiplied: each channel scaled by the coverage.
                        var a = alpha[y * size.Width + x];
                        // Integer math floors the result. For example, B = 200 at coverage 128
                        // gives 200 * 128 / 255 = 100.
                        row[x * 4] = (byte)(color.B * a / 255);
                        row[x * 4 + 1] = (byte)(color.G * a / 255);
                        row[x * 4 + 2] = (byte)(color.R * a / 255);
                        row[x * 4 + 3] = a;
                    }
                    System.Runtime.InteropServices.Marshal.Copy(row, 0, frame.Address + y * frame.RowBytes, row.Length);
                }
            }
            return tints[key] = bitmap;
        }
    }
}
