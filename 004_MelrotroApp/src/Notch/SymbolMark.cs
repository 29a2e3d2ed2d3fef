using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace Melrotro.App.Notch;

/// <summary>
/// One monochrome symbol master, drawn as an alpha mask in any tone rather than
/// recolored anti-aliased pixels.
/// </summary>
internal sealed partial class SymbolMark
{
    /// <summary>
    /// How many tinted colours a master keeps before its tint cache starts over.
    /// </summary>
    private const int TintCacheLimit = 24;
    private readonly string name;
    private readonly string? filledName;
    private readonly double rotation;

    public SymbolMark(string name, string? filledName = null, double rotation = 0)
    {
        this.name = name;
        this.filledName = filledName;
        this.rotation = rotation;
    }

    public string Name => name;

    /// <summary>
    /// Filled asks for the filled master and uses the outline master when none was given.
    /// </summary>
    public void Draw(DrawingContext context, Rect target, IBrush brush, bool filled = false)
    {
        // An empty or negative target draws nothing, and the master is never loaded for it.
        if (target.Width <= 0 || target.Height <= 0)
        {
            return;
        }
        // The coverage lookup is cached by master name, so an outline and a filled master are each
        // loaded once.
        var coverage = Coverage.For(filled && filledName != null ? filledName : name);
        if (coverage == null)
        {
            return;
        }
        // High-quality interpolation keeps the mask edges smooth when the master is scaled to the
        // target.
        using var pixels = context.PushRenderOptions(new RenderOptions
        {
            BitmapInterpolationMode = BitmapInterpolationMode.HighQuality
        });
        // A rotation turns the glyph in place, around the target's center.
        using var turned = rotation == 0 ? (DrawingContext.PushedState?)null : context.PushTransform(
            Matrix.CreateTranslation(-target.Center.X, -target.Center.Y) *
            Matrix.CreateRotation(rotation * Math.PI / 180) *
            Matrix.CreateTranslation(target.Center.X, target.Center.Y));
        // Solid brushes take the tint path. Gradients and image brushes are masked through the
        // shape instead.
        if (brush is ISolidColorBrush solid)
        {
            // A flat tone is the master tinted in that color, faded by the brush's opacity.
            var opacity = solid.Opacity * solid.Color.A / 255.0;
            // A tone that is effectively invisible is skipped before any bitmap is tinted. For
            // example, an opacity of 0.5 with an alpha of 0 gives 0.
            if (opacity <= 0.001)
            {
                return;
            }
            using var fade = context.PushOpacity(opacity);
            // The tinted bitmap already carries the color at full strength, so the brush's alpha
            // is applied once, through the pushed opacity above.
            context.DrawImage(coverage.Tinted(solid.Color), target);
            return;
        }
        // Any other brush floods the symbol's own outline through a white mask.
        using var mask = context.PushOpacityMask(new ImageBrush(coverage.Tinted(Colors.White))
        {
            Stretch = Stretch.Fill
        }, target);
        // Only the part of the rectangle under the mask's alpha shows, which gives the brush the
        // symbol's outline.
        context.FillRectangle(brush, target);
    }

    private sealed partial class Coverage
    {
        /// <summary>
        /// This dictionary is a per-process cache that is never evicted. Null entries are kept, so
        /// a missing master is not read again on every draw.
        /// </summary>
        private static readonly Dictionary<string, Coverage?> Loaded =
            new(StringComparer.Ordinal);
        private readonly byte[] alpha;
        private readonly PixelSize size;
        private readonly Dictionary<uint, Bitmap> tints = new();

        private Coverage(byte[] alpha, PixelSize size)
        {
            this.alpha = alpha;
            this.size = size;
        }

        /// <summary>
        /// The master's alpha coverage, read once per symbol; a master that cannot be
        /// read is remembered as none.
        /// </summary>
        public static Coverage? For(string symbol)
        {
            // A cached null counts as a hit, and it returns without trying the file again.
            if (Loaded.TryGetValue(symbol, out var hit))
            {
                return hit;
            }
            Coverage? loaded = null;
            try
            {
                using var stream = AssetLoader.Open(
                    new Uri($"avares://Melrotro/Assets/Symbols/{symbol}.png"));
                using var source = new Bitmap(stream);
                // 96 dpi pins the layout size to the pixel count.
                using var buffer = new WriteableBitmap(
                    source.PixelSize, new Vector(96, 96),
                    PixelFormats.Bgra8888, AlphaFormat.Premul);
                using var frame = buffer.Lock();
                source.CopyPixels(frame, AlphaFormat.Premul);
                // Rows can be padded past width times 4 bytes, so rows are indexed by RowBytes
                // rather than by the width.
                var stride = frame.RowBytes;
                var pixels = new byte[stride * frame.Size.Height];
                System.Runtime.InteropServices.Marshal.Copy(frame.Address, pixels, 0, pixels.Length);
                var alpha = new byte[frame.Size.Width * frame.Size.Height];
                for (var y = 0; y < frame.Size.Height; y++)
                {
                    for (var x = 0; x < frame.Size.Width; x++)
                    {
                        // Only the alpha byte is kept. For pixel (2, 1) in a 10-pixel-wide master
                        // with 40-byte rows, that is byte 40 + 8 + 3 = 51.
                        alpha[y * frame.Size.Width + x] = pixels[y * frame.RowBytes + x * 4 + 3];
                    }
                }
                loaded = new Coverage(alpha, frame.Size);
            }
            catch (Exception error) when (error is IOException or InvalidOperationException or NotSupportedException)
            {
                // A missing or unreadable master changes a glyph, never the room holding it:
                // the caller simply draws nothing for the one unavailable symbol.
            }
            // Both success and failure are stored, so each name is resolved exactly once.
            Loaded[symbol] = loaded;
            return loaded;
        }
    }
}
