using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.TextFormatting;
using Avalonia.Threading;
using Melrotro.Core.Localization;
using Melrotro.Core.Motion;
using Melrotro.Core.Settings;
using Melrotro.Core.Shelf;
using Melrotro.Platform;

namespace Melrotro.App.Notch;

internal sealed partial class NotchCanvas : Control
{
    public event Action? ShelfPasteRequested;

    /// <summary>
    /// Extensions are compared after ToLowerInvariant, so each entry here must be lowercase with
    /// its leading dot. Only these are opened as Bitmap directly; every other path asks the
    /// platform for a thumbnail.
    /// </summary>
    private static readonly string[] ShelfPictureTypes = [".png", ".jpg", ".jpeg", ".gif", ".bmp", ".webp"];

    /// The Shelf tab: one scrollable row of file tiles, a paste tile docked at the right end, and
    /// the tray lit while a drop hovers over the notch.
    private void DrawShelf(DrawingContext context, NotchHost host, Rect body, double scale, AppLanguage language)
    {
        var s = scale;
        var tray = Page(body, s);
        // The tray is recorded every frame so MoveShelf and WheelShelf hit-test against the
        // rectangle last drawn.
        shelfTray = tray;
        var files = host.ShelfFiles;
        // Clamped because this value multiplies the opacities below, both directly and as (1 -
        // drop).
        var drop = Math.Clamp(Motion.Value("shelf:drop", host.State.DropTargeted ? 1 : 0, NotchMotion.Content), 0, 1);
        using (context.PushOpacity(0.14 * drop))
        {
            context.DrawRectangle(NotchPalette.Drop, null, tray, 16 * s, 16 * s);
        }
        var dash = new DashStyle([4, 3], 0);
        // The resting outline is strong only while the tray is empty; the drop colour fades over it.
        using (context.PushOpacity((files.Count == 0 ? 0.6 : 0.2) * (1 - drop)))
        {
            context.DrawRectangle(null, new Pen(RestingTray, 1.2 * s, dash), tray.Deflate(0.6 * s), 16 * s, 16 * s);
        }
        using (context.PushOpacity(drop))
        {
            context.DrawRectangle(null, new Pen(DropTray, 1.6 * s, dash), tray.Deflate(0.8 * s), 16 * s, 16 * s);
        }

        var pad = 8 * s;
        var gap = 8 * s;
        // Held at 1 or more so a squashed tray still gives positive tile and label sizes.
        var tileHeight = Math.Max(1, tray.Height - 2 * pad);
        // Example: a tray 96 high at scale 1 gives tileHeight 80, then 80 * 0.82 = 65.6, which
        // lies within 56..84.
        var tileWidth = Math.Clamp(tileHeight * 0.82, 56 * s, 84 * s);
        var paste = new Rect(tray.Right - pad - 56 * s, tray.Y + pad, 56 * s, tileHeight);
        // The paste tile is drawn before the empty check, so it shows even when the shelf has no
        // files.
        DrawShelfPaste(context, paste, s, language);
        // The strip ends one gap before the paste tile; its width is floored at 0 when the tray is
        // narrower than the paste tile.
        var strip = new Rect(tray.X + pad, tray.Y + pad, Math.Max(0, paste.X - gap - tray.X - pad), tileHeight);
        if (files.Count == 0)
        {
            DrawEmptyState(context, strip, IslandIcons.TrayDown, host.State.DropTargeted
                ? Copy.Text("Solte para guardar", "Drop to keep", language)
                : Copy.Text("Arraste arquivos para cá", "Drag files here", language), s, "shelf:empty");
            return;
        }

        // These layout values are kept for ShelfSlot, which maps a dragged tile's x back to a
        // slot.
        shelfOrigin = strip.X;
        shelfStep = tileWidth + gap;
        shelfWidth = tileWidth;
        // Example: 5 tiles, step 70, gap 8 and a 300-wide strip give 350 - 8 - 300 = 42 of scroll.
        shelfMaxScroll = Math.Max(0, files.Count * shelfStep - gap - strip.Width);
        // Re-clamped each frame because removing files or narrowing the tray can shrink the
        // maximum below the current offset.
        shelfOffset = Math.Clamp(shelfOffset, 0, shelfMaxScroll);
        shelfScroll = Motion.Value("shelf:scroll", shelfOffset, NotchMotion.Tab);
        // The clip lasts to the end of the method, so the dragged tile is cut at the strip edges
        // too.
        using var clip = context.PushClip(strip);
        ShelfFile? dragged = null;
        for (var i = 0; i < files.Count; i++)
        {
            var file = files[i];
            if (file.FullPath == shelfDragPath)
            {
                dragged = file;
                continue;
            }
            // While a tile is dragged, the ones between its old and new slot step aside.
            var slot = i;
            // Example: dragging from slot 1 to slot 3 moves tiles 2 and 3 one slot left into the
            // gap.
            if (shelfDragPath is not null && shelfDragFrom < i && i <= shelfDragTo) slot--;
            else if (shelfDragPath is not null && shelfDragTo <= i && i < shelfDragFrom) slot++;
            // A tile dropped by a drag starts where it was let go and glides into its slot.
            double? from = shelfSettle.Remove(file.FullPath, out var settle) ? settle - shelfOrigin + shelfScroll : null;
            var x = shelfOrigin - shelfScroll + Motion.Value("shelf:x:" + file.FullPath, slot * shelfStep, NotchMotion.Tab, from);
            // Tiles fully outside the strip are skipped after their motion value is updated. They
            // then add no hit area, so a hidden tile cannot be pressed.
            if (x + tileWidth < strip.X || x > strip.Right) continue;
            DrawShelfTile(context, host, new Rect(x, strip.Y, tileWidth, tileHeight), file, s);
        }
        // The dragged tile rides on top, under the pointer.
        if (dragged is not null)
        {
            // shelfDragX is already a screen x, so no origin or scroll is applied here.
            DrawShelfTile(context, host, new Rect(shelfDragX, strip.Y, tileWidth, tileHeight), dragged, s);
        }
    }

    private void DrawShelfTile(DrawingContext context, NotchHost host, Rect tile, ShelfFile file, double s)
    {
        // Hits are stored in draw order; BeginShelfPress scans them backwards, so the dragged tile
        // drawn last wins an overlap.
        shelfHits.Add((tile, file));
        var key = Zone(tile, "shelf:" + file.FullPath);
        var hover = Hover(key);
        var appear = Math.Clamp(Enter(key), 0, 1);
        using var shown = context.PushOpacity(appear);
        using var rise = context.PushTransform(About(tile.Center, Bloom(appear, 0.8).scale));
        using (PushPress(context, tile, key, 0.94))
        {
            context.DrawRectangle(new SolidColorBrush(Colors.White, 0.07 + 0.06 * hover), null, tile, 14 * s, 14 * s);
            var label = Text(file.DisplayName, 10.5 * s, NotchPalette.InkBrush, weight: FontWeight.Medium);
            label.MaxTextWidth = Math.Max(1, tile.Width - 10 * s);
            label.MaxLineCount = 1;
            label.Trimming = TextTrimming.CharacterEllipsis;
            label.TextAlignment = TextAlignment.Center;
            // The picture is a square that fits inside the side margins and above the label; it
            // never shrinks below 1.
            var side = Math.Max(1, Math.Min(tile.Width - 16 * s, tile.Height - label.Height - 18 * s));
            var picture = new Rect(tile.Center.X - side / 2, tile.Y + 8 * s, side, side);
            if (shelfImages.TryGetValue(file.FullPath, out var bitmap))
            {
                DrawFitted(context, bitmap, picture);
            }
            else
            {
                // The symbol stands in until the thumbnail arrives, or for good when there is none.
                if (shelfPending.Add(file.FullPath))
                {
                    LoadShelfPicture(file.FullPath, host.Services.Platform.Thumbnails);
                }
                var mark = IslandIcons.Named(Directory.Exists(file.FullPath) ? "folder.fill" : "doc.fill");
                IslandIcons.Draw(context, mark, side * 0.5 / IslandIcons.IconScale, NotchPalette.Dim, picture, true);
            }
            context.DrawText(label, new Point(tile.X + 5 * s, picture.Bottom + 6 * s));
        }
        // Also matching the ":remove" key keeps the button present while the pointer moves from
        // the tile onto it.
        if (hovered != key && hovered != key + ":remove")
        {
            return;
        }
        var size = 18 * s;
        var remove = new Rect(tile.Right - size - 3 * s, tile.Y + 3 * s, size, size);
        var removeKey = Button(remove, key + ":remove", () => host.RemoveShelfItem(file.FullPath));
        var pop = Math.Clamp(Enter(removeKey), 0, 1);
        using (context.PushOpacity(pop))
        using (context.PushTransform(About(remove.Center, Bloom(pop, 0.4).scale)))
        using (PushPress(context, remove, removeKey, 0.86))
        {
            context.DrawEllipse(new SolidColorBrush(Colors.Black, 0.6 + 0.2 * Hover(removeKey)), null, remove.Center, size / 2, size / 2);
            IslandIcons.Draw(context, IslandIcons.Close, 7 * s, NotchPalette.InkBrush, remove, false, 2.6);
        }
    }

    /// Puts the newest clipboard entry on the shelf.
    private void DrawShelfPaste(DrawingContext context, Rect tile, double s, AppLanguage language)
    {
        var key = Button(tile, "shelf:paste", () => ShelfPasteRequested?.Invoke());
        using var pressed = PushPress(context, tile, key, 0.94);
        context.DrawRectangle(new SolidColorBrush(Colors.White, 0.05 + 0.07 * Hover(key)), null, tile, 14 * s, 14 * s);
        var label = Text(Copy.Text("Colar", "Paste", language), 10.5 * s, NotchPalette.Dim, weight: FontWeight.Medium);
        // Centres the 22-pixel glyph, the 4-pixel gap and the label as one block.
        var glyph = new Rect(tile.Center.X - 11 * s, tile.Center.Y - (22 * s + 4 * s + label.Height) / 2, 22 * s, 22 * s);
        IslandIcons.Draw(context, IslandIcons.Clipboard, 14 * s / IslandIcons.IconScale, NotchPalette.Dim, glyph, false);
        context.DrawText(label, new Point(tile.Center.X - label.Width / 2, glyph.Bottom + 4 * s));
    }

    /// A left press on a tile arms a tap (open) or a drag (MoveShelf); a right press opens its menu.
    private bool BeginShelfPress(PointerPressedEventArgs e, Point point)
    {
        // Scans backwards so the tile drawn last, which lies on top, takes the press.
        for (var i = shelfHits.Count - 1; i >= 0; i--)
        {
            var (bounds, file) = shelfHits[i];
            if (!bounds.Contains(point))
            {
                continue;
            }
            if (e.GetCurrentPoint(this).Properties.IsRightButtonPressed)
            {
                ShowShelfMenu(file);
            }
            else
            {
                // The original press event is kept because a later system drag must be started
                // from it.
                shelfPress = new ShelfPress(file, point, bounds, e);
            }
            e.Handled = true;
            return true;
        }
        return false;
    }

    /// Images are decoded themselves; anything else asks the platform. The bitmap lands in
    /// shelfImages on the UI thread; the path stays in shelfPending so a failure is not retried.
    private void LoadShelfPicture(string path, IFileThumbnails thumbnails)
    {
        // Decoding and the platform call run off the UI thread; shelfImages is changed only in the
        // posted callback.
        _ = Task.Run(async () =>
        {
            try
            {
                Bitmap? picture;
                if (ShelfPictureTypes.Contains(Path.GetExtension(path).ToLowerInvariant()))
                {
                    using var stream = File.OpenRead(path);
                    picture = Bitmap.DecodeToWidth(stream, 160);
                }
                else
                {
                    var png = await thumbnails.PngAsync(path, 160);
                    // A null or empty result counts as no thumbnail.
                    picture = png is { Length: > 0 } ? new Bitmap(new MemoryStream(png)) : null;
                }
                if (picture is null)
                {
                    return;
                }
                Dispatcher.UIThread.Post(() =>
                {
                    shelfImages[path] = picture;
                    InvalidateVisual();
                });
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or ArgumentException)
            {
                // No picture: the tile keeps its symbol.
            }
        });
    }
}
