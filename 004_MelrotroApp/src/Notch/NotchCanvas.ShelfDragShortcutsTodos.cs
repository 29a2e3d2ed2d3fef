using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.TextFormatting;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Melrotro.Core.Island;
using Melrotro.Core.Localization;
using Melrotro.Core.Motion;
using Melrotro.Core.Settings;
using Melrotro.Core.Shelf;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Melrotro.App.Notch;

internal sealed partial class NotchCanvas : Control
{
    public event Action<Guid>? NoteDeleted;

    /// <summary>
    /// Returns true only when the move is used as a reorder drag or ends one to hand the file to
    /// the system. It returns false with no press, below the drag threshold, or when a first move
    /// outside the tray starts a drag-out.
    /// </summary>
    private bool MoveShelf(PointerEventArgs e, Point point)
    {
        var press = shelfPress;
        if (press is null)
        {
            return false;
        }
        // Recomputed on every move, so the same drag can switch between reordering and leaving the
        // tray.
        var inTray = shelfTray is { } tray && tray.Contains(point);
        if (shelfDragPath is null)
        {
            var dx = point.X - press.Origin.X;
            var dy = point.Y - press.Origin.Y;
            // Straight-line distance from the press point: a press at (100,20) moved to (103,24)
            // has travelled 5, and below ShelfDragThreshold it still counts as a tap.
            if (Math.Sqrt(dx * dx + dy * dy) < ShelfDragThreshold)
            {
                return false;
            }
            if (!inTray)
            {
                StartShelfOut(press, e);
                return false;
            }
            // Starting the reorder: shelfGrab keeps the tile under the same spot of the cursor,
            // e.g. a tile at X 40 pressed at 55 gives 15, so a cursor at 120 puts the tile's left
            // edge at 105.
            shelfDragPath = press.File.FullPath;
            shelfGrab = press.Origin.X - press.Bounds.X;
            // IndexOfShelf gives 0 for an unknown path, so a file no longer listed reorders from
            // the first slot.
            shelfDragFrom = IndexOfShelf(shelfDragPath);
            shelfDragTo = shelfDragFrom;
        }
        else if (!inTray)
        {
            // Dragging outward hands the drag to the operating system, like pulling the file out of an
            // explorer window once your cursor leaves it.
            EndShelf(commit: false);
            // The press was copied into a local before EndShelf cleared shelfPress, so the
            // hand-off still gets the file and the original press event.
            StartShelfOut(press, e);
            return true;
        }
        shelfDragX = point.X - shelfGrab;
        shelfDragTo = ShelfSlot(shelfDragX);
        return true;
    }

    /// Drops the shelf gesture: a press that never moved opens the file, a drag keeps its new order.
    private bool EndShelf(bool commit = true)
    {
        // False tells the caller that the release did not belong to a shelf gesture.
        if (shelfPress is null && shelfDragPath is null)
        {
            return false;
        }
        if (shelfDragPath is { } path)
        {
            // The item glides home instead of snapping: its slot is already at rest, so the reset eases
            // the leftover offset back to zero.
            shelfSettle[path] = shelfDragX;
            Motion.Forget("shelf:x:" + path);
            // From and to are read before the drag path is cleared, as the reorder needs them
            // after the reset.
            var from = shelfDragFrom;
            var to = shelfDragTo;
            shelfDragPath = null;
            // A drag-out ends with commit false, so the tray order is kept, and a drop in the
            // starting slot leaves the order unchanged too.
            if (commit && from != to)
            {
                Host?.MoveShelfItem(from, to);
            }
        }
        else if (commit && shelfPress is { } press)
        {
            // Reached only for a press that never became a reorder, which is the tap that opens
            // the file.
            NotchHost.OpenShelfItem(press.File.FullPath);
        }
        // Cleared in every branch, so the next gesture needs a fresh press.
        shelfPress = null;
        return true;
    }

    /// <summary>
    /// Clears the press and releases this control's pointer capture before the system drag starts.
    /// The async drag is not awaited, so the pointer handler returns at once.
    /// </summary>
    private void StartShelfOut(ShelfPress press, PointerEventArgs e)
    {
        shelfPress = null;
        e.Pointer.Capture(null);
        _ = DragShelfOutAsync(press.File, press.Trigger);
    }

    /// <summary>
    /// Resolves the path to a folder when a directory exists there, otherwise to a file, then
    /// offers it as a copy drag started from the original press event. With no top level or no
    /// resolvable item it returns without dragging.
    /// </summary>
    private async Task DragShelfOutAsync(ShelfFile file, PointerPressedEventArgs trigger)
    {
        try
        {
            if (TopLevel.GetTopLevel(this) is not { } top)
            {
                return;
            }
            // Builds a file URI from the full path, and a path the constructor rejects raises
            // UriFormatException, which the catch below absorbs.
            var url = new Uri(file.FullPath);
            IStorageItem? item = Directory.Exists(file.FullPath)
                ? await top.StorageProvider.TryGetFolderFromPathAsync(url)
                : await top.StorageProvider.TryGetFileFromPathAsync(url);
            if (item is null)
            {
                return;
            }
            var data = new DataTransfer();
            data.Add(DataTransferItem.CreateFile(item));
            await DragDrop.DoDragDropAsync(trigger, data, DragDropEffects.Copy);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or UriFormatException)
        {
            // The drag may be refused outright (system protected folders, a busy shell); the tap-to-open
            // gesture stays available on the tile.
        }
    }

    /// The tray scrolls horizontally on the mouse wheel or a trackpad; outside the tray the wheel is
    /// left unhandled.
    private bool WheelShelf(PointerWheelEventArgs e)
    {
        if (shelfTray is not { } tray || !tray.Contains(e.GetPosition(this)))
        {
            return false;
        }
        // Uses whichever wheel axis moved more, so a vertical wheel and a horizontal trackpad
        // swipe both scroll the tray.
        var delta = Math.Abs(e.Delta.X) > Math.Abs(e.Delta.Y) ? e.Delta.X : e.Delta.Y;
        var scale = Host?.Settings.Appearance.Scale ?? 1;
        // A wheel step of Y -1 raises the offset by ShelfWheelPitch times the appearance scale,
        // clamped between 0 and shelfMaxScroll.
        shelfOffset = Math.Clamp(shelfOffset - delta * ShelfWheelPitch * scale, 0, shelfMaxScroll);
        e.Handled = true;
        return true;
    }

    /// <summary>
    /// Linear scan using exact string equality on FullPath, giving 0 when the path is absent or
    /// there is no host.
    /// </summary>
    private int IndexOfShelf(string path)
    {
        var index = 0;
        foreach (var file in Host?.ShelfFiles ?? [])
        {
            if (file.FullPath == path)
            {
                return index;
            }
            index++;
        }
        return 0;
    }

    /// <summary>
    /// Maps a dragged tile's left edge to a slot by its center. With origin 20, step 60, width 52
    /// and no scroll, a left edge of 100 gives center 126, so (126-20)/60 = 1.77 and slot 1. The
    /// result is clamped to the list, and with no host the count of 1 pins it to slot 0.
    /// </summary>
    private int ShelfSlot(double tileLeft)
    {
        var count = Host?.ShelfFiles.Count ?? 1;
        var center = tileLeft + shelfWidth / 2;
        var slot = (int)Math.Floor((center - shelfOrigin + shelfScroll) / shelfStep);
        return Math.Clamp(slot, 0, Math.Max(0, count - 1));
    }

    /// <summary>
    /// Menu labels come from Copy.Text in the current language. The remove action keeps this host,
    /// so it acts on the host the menu was built for.
    /// </summary>
    private void ShowShelfMenu(ShelfFile file)
    {
        if (Host is not { } host)
        {
            return;
        }
        var language = host.Settings.Appearance.Language;
        var menu = new ContextMenu();
        menu.Items.Add(ContextMenuItem(Copy.Text("Abrir", "Open", language), () => NotchHost.OpenShelfItem(file.FullPath)));
        menu.Items.Add(ContextMenuItem(Copy.Text("Mostrar no Explorer", "Show in Explorer", language),
            () => NotchHost.RevealShelfItem(file.FullPath)));
        menu.Items.Add(new Separator());
        menu.Items.Add(ContextMenuItem(Copy.Text("Remover da bandeja", "Remove from tray", language),
            () => host.RemoveShelfItem(file.FullPath)));
        menu.Open(this);
    }

    private static MenuItem ContextMenuItem(string header, Action run)
    {
        var item = new MenuItem { Header = header };
        item.Click += (_, _) => run();
        return item;
    }

    /// <summary>
    /// Alpha runs from 0 to 1 into the byte channel, e.g. 0.5 gives 127.5, which Math.Round takes
    /// to the even value 128.
    /// </summary>
    private static Color Alpha(Color color, double alpha) =>
        Color.FromArgb((byte)Math.Round(255 * alpha), color.R, color.G, color.B);

    /// <summary>
    /// Linear mix per channel with t clamped to 0..1, e.g. black to white at 0.25 gives 63.75 and
    /// rounds to 64.
    /// </summary>
    private static Color Blend(Color from, Color to, double t)
    {
        static byte Mix(byte c, byte b, double f) => (byte)Math.Round(c + (b - c) * f);
        var f = Math.Clamp(t, 0, 1);
        return Color.FromArgb(Mix(from.A, to.A, f), Mix(from.R, to.R, f), Mix(from.G, to.G, f), Mix(from.B, to.B, f));
    }

    /// The Shortcuts tab: an actionable page, not editable text. Shortcuts fill a grid sized from the
    /// body; past its capacity the last tile becomes a "+N" that opens settings, so nothing scrolls
    /// and the tab never reads as a text area.
    private void DrawShortcutsTab(DrawingContext context, NotchHost host, Rect body, double s, AppLanguage language)
    {
        var page = Page(body, s);
        var shortcuts = host.ChosenShortcuts();
        if (shortcuts.Count == 0)
        {
            DrawShortcutsEmpty(context, page, s, language);
            return;
        }
        var gap = 8.0 * s;
        var min = 84 * s;
        // At scale 1 a 400-wide page fits floor(408/92) = 4 columns of 94; a 150-high page fits
        // floor(158/74) = 2 rows, so 8 tiles.
        var columns = Math.Max(1, (int)Math.Floor((page.Width + gap) / (min + gap)));
        var width = (page.Width - gap * (columns - 1)) / columns;
        double height = 66 * s;
        var rowsFit = Math.Max(1, (int)Math.Floor((page.Height + gap) / (height + gap)));
        var capacity = rowsFit * columns;
        // With 10 shortcuts and room for 8, overflow is 3 and 7 are shown, so the eighth tile
        // reads "+3" and stands for every shortcut not drawn.
        var overflow = shortcuts.Count > capacity ? shortcuts.Count - capacity + 1 : 0;
        var shown = overflow > 0 ? capacity - 1 : shortcuts.Count;
        // Counts only the rows actually used, so a short list is centered vertically instead of
        // anchored to the top.
        var rows = Math.Min(rowsFit, (int)Math.Ceiling((shown + (overflow > 0 ? 1 : 0)) / (double)columns));
        var top = page.Y + Math.Max(0, (page.Height - (rows * height + (rows - 1) * gap)) / 2);
        for (var i = 0; i < shown + (overflow > 0 ? 1 : 0); i++)
        {
            // Tiles fill row by row, with index 5 in 4 columns landing in row 1, column 1.
            var tile = new Rect(page.X + i % columns * (width + gap), top + i / columns * (height + gap), width, height);
            if (i == shown)
            {
                DrawShortcutTile(context, tile, "shortcuts:more", "+" + overflow, null, IslandIcons.Grid2x2Fill, s,
                    () => SettingsClicked?.Invoke());
                continue;
            }
            var shortcut = shortcuts[i];
            DrawShortcutTile(context, tile, "shortcuts:" + shortcut.Name, shortcut.Name,
                ShortcutPicture(host, shortcut.Target), ShortcutMark(shortcut.Target), s,
                () => ShortcutRequested?.Invoke(shortcut.Name));
        }
    }

    private void DrawShortcutTile(
        DrawingContext context, Rect tile, string id, string title, Bitmap? picture, SymbolMark mark,
        double s, Action run)
    {
        // The key ties hover and press state to this id, so a tile keeps its hover fade across
        // frames.
        var key = Button(tile, id, run);
        var hover = Hover(key);
        using var pressed = PushPress(context, tile, key, 0.94);
        context.DrawRectangle(new SolidColorBrush(Colors.White, 0.07 + 0.06 * hover), null, tile, 14 * s, 14 * s);
        var glyph = new Rect(tile.Center.X - 14 * s, tile.Y + 10 * s, 28 * s, 28 * s);
        // A thumbnail is drawn when one is cached; until then the tile shows the symbol mark.
        if (picture is not null)
        {
            DrawFitted(context, picture, glyph);
        }
        else
        {
            IslandIcons.Draw(context, mark, 16 * s / IslandIcons.IconScale, NotchPalette.Spark, glyph, true, IslandIcons.StrokeWeight);
        }
        var label = Text(title, 11 * s, NotchPalette.InkBrush, weight: FontWeight.Medium);
        // Label insets 6 on each side, one line, ellipsis-trimmed and centered within the tile.
        label.MaxTextWidth = Math.Max(1, tile.Width - 12 * s);
        label.MaxLineCount = 1;
        label.Trimming = TextTrimming.CharacterEllipsis;
        label.TextAlignment = TextAlignment.Center;
        context.DrawText(label, new Point(tile.X + 6 * s, glyph.Bottom + 6 * s));
    }

    private void DrawShortcutsEmpty(DrawingContext context, Rect area, double s, AppLanguage language)
    {
        var note = Text(Copy.Text("Escolha apps, pastas, sites ou comandos para abrir daqui.",
            "Pick apps, folders, sites or commands to open from here.", language),
            12 * s, NotchPalette.Faint, weight: FontWeight.Medium);
        note.MaxTextWidth = area.Width;
        note.TextAlignment = TextAlignment.Center;
        var action = Text(Copy.Text("Escolher atalhos", "Choose shortcuts", language), 11 * s, NotchPalette.InkBrush, weight: FontWeight.SemiBold);
        var mark = 20 * s;
        var pill = action.Height + 10 * s;
        // The stack is icon, 6 gap, note, 10 gap, pill; its full height centers the block in the
        // area.
        var block = mark + 6 * s + note.Height + 10 * s + pill;
        var top = area.Y + Math.Max(0, (area.Height - block) / 2);
        IslandIcons.Draw(context, IslandIcons.Bolt, 20 * s / IslandIcons.IconScale, NotchPalette.Faint,
            new Rect(area.Center.X - mark / 2, top, mark, mark), true, IslandIcons.StrokeWeight);
        context.DrawText(note, new Point(area.X, top + mark + 6 * s));
        var width = action.Width + 24 * s;
        var pillRect = new Rect(area.Center.X - width / 2, top + mark + 6 * s + note.Height + 10 * s, width, pill);
        var key = Button(pillRect, "shortcuts:choose", () => SettingsClicked?.Invoke());
        using var pressed = PushPress(context, pillRect, key, 0.94);
        // A corner radius of half the pill height makes both ends fully round.
        context.DrawRectangle(new SolidColorBrush(Colors.White, 0.12 + 0.06 * Hover(key)), null, pillRect, pill / 2, pill / 2);
        context.DrawText(action, new Point(pillRect.X + 12 * s, pillRect.Y + 5 * s));
    }

    private Bitmap? ShortcutPicture(NotchHost host, string target)
    {
        // Surrounding spaces and quotes are removed and environment variables expanded; a web
        // address or a command with arguments fails the existence test and gets no picture.
        var path = Environment.ExpandEnvironmentVariables(target.Trim().Trim('"'));
        if (path.Length == 0 || (!File.Exists(path) && !Directory.Exists(path)))
        {
            return null;
        }
        // Uses the same image cache and pending set as the shelf, so a path already loaded there
        // reuses its bitmap.
        if (shelfImages.TryGetValue(path, out var cached))
        {
            return cached;
        }
        // The load starts only when Add reports the path as newly added, so frames drawn while it
        // loads don't start it again; null is returned until the image is cached.
        if (shelfPending.Add(path))
        {
            LoadShelfPicture(path, host.Services.Platform.Thumbnails);
        }
        return null;
    }

    private static SymbolMark ShortcutMark(string target)
    {
        // A web address reads as a location; files, folders and command lines read as actions.
        var reference = Uri.TryCreate(target.Trim(), UriKind.Absolute, out var uri) && !uri.IsFile;
        return reference ? IslandIcons.Globe : IslandIcons.Bolt;
    }

    /// The body area under the header, less the content's own margins.
    private static Rect Page(Rect body, double scale) => new(
        body.X + 14 * scale,
        body.Y + 4 * scale,
        Math.Max(0, body.Width - 28 * scale),
        Math.Max(0, body.Height - 18 * scale));

    /// The dedicated task page: an inline composer seated over the list, a readable empty state
    /// (the body is too short for it to read as an empty box), then the rows.
    private void DrawTodosTab(DrawingContext context, NotchHost host, Rect body, double scale, AppLanguage language)
    {
        var page = Page(body, scale);
        var s = scale;
        var rowHeight = 34 * s;
        // A rounded pill, not an outlined box.
        var composer = new Rect(page.X, page.Y, page.Width, rowHeight);
        context.DrawRectangle(NotchPalette.Field, null, composer, rowHeight / 2, rowHeight / 2);
        IslandIcons.Draw(context, IslandIcons.Plus, 12 * s, NotchPalette.Dim,
            new Rect(composer.X + 14 * s, composer.Y, 12 * s, rowHeight), false, 2.6);
        // The send button docks into the composer's right edge the moment the draft has text, the
        // capture surface's trailing action, rather than floating as a circle beside it.
        var hasDraft = !string.IsNullOrWhiteSpace(ComposerDraft);
        var diameter = 24 * s;
        var submit = new Rect(composer.Right - 6 * s - diameter,
            composer.Y + (rowHeight - diameter) / 2, diameter, diameter);
        if (hasDraft)
        {
            var key = Button(submit, "todos:submit", () => TodoSubmitted?.Invoke());
            // The appear value, clamped to 0..1, drives both fade and scale, so the button grows
            // in as it shows.
            var appear = Math.Clamp(Enter("todos:submit"), 0, 1);
            using (context.PushOpacity(appear))
            using (context.PushTransform(About(submit.Center, Bloom(appear, 0.4).Item1)))
            using (PushPress(context, submit, key, 0.86))
            {
                context.DrawRectangle(new SolidColorBrush(Colors.White, 0.1 + 0.06 * Hover(key)), null, submit, diameter / 2, diameter / 2);
                IslandIcons.Draw(context, IslandIcons.ArrowUp, 11 * s, NotchPalette.InkBrush, submit, false, 2.6);
            }
        }
        // Rebuilt every frame: the field's width leaves room for the button plus a 10 gap when a
        // draft exists, or a 12 margin otherwise.
        Composer = new ComposerSpec(new Rect(composer.X, composer.Y,
            Math.Max(0, composer.Width - (hasDraft ? diameter + 10 * s : 12 * s)), rowHeight),
            13 * s, rowHeight / 2, 34 * s, Copy.Text("Nova tarefa", "New task", language));
        // Which tasks show depends on the completed-task and archive settings.
        var todos = host.Todos.Visible(host.Settings.Island.ShowCompletedTodos, host.Settings.Island.ArchiveCompletedAfterDays);
        var listTop = composer.Bottom + 8 * s;
        if (todos.Count == 0)
        {
            // Fills the rest of the body, so the state sits where the rows will land instead of
            // leaving the tab ending in empty space under a small centered block.
            var emptyArea = new Rect(page.X, listTop, page.Width, Math.Max(0, page.Bottom - listTop));
            DrawEmptyState(context, emptyArea, IslandIcons.CheckSeal, Copy.Text("Nada pendente", "All clear", language), s, "todos:empty");
            return;
        }
        var y = listTop;
        var row = 32 * s;
        foreach (var todo in todos)
        {
            // Rows are 32 high with a 2 gap and there is no scrolling: the first row that would
            // cross the page bottom ends the list, with 0.5 slack for rounding.
            if (y + row > page.Bottom + 0.5)
            {
                break;
            }
            DrawTodoRow(context, new Rect(page.X, y, page.Width, row), todo, s);
            y += row + 2 * s;
        }
    }

    private void DrawTodoRow(DrawingContext context, Rect row, TodoItem item, double s)
    {
        var id = item.Id.ToString();
        var zone = Zone(row, "todo:" + id);
        var appear = Math.Clamp(Enter("todo:" + id), 0, 1);
        var hover = Hover(zone);
        // The actions stay up while the cursor is over the row or any of its buttons.
        var actionsVisible = hovered is { } name && name.StartsWith("todo:" + id, StringComparison.Ordinal);
        using var shown = context.PushOpacity(appear);
        using var lift = context.PushTransform(About(new Point(row.X, row.Center.Y), Bloom(appear, 0.9).Item1));
        // Hover weights at or below 0.004 are treated as zero and the wash is skipped.
        if (hover > 0.004 || actionsVisible)
        {
            // The row washes to a softer white as the cursor enters it, revealing its actions.
            using var fade = context.PushOpacity(0.6 * Math.Max(hover, actionsVisible ? 1 : 0));
            context.DrawRectangle(NotchPalette.Chip, null, row, 11 * s, 11 * s);
        }
        var box = 18 * s;
        var check = new Rect(row.X + 10 * s, row.Y + (row.Height - box) / 2, box, box);
        var checkKey = Button(check, "todo:" + id + ":check", () => TodoToggled?.Invoke(item.Id));
        var center = check.Center;
        var radius = box / 2;
        // The done value animates between 0 and 1; the ring fades as it rises while the filled
        // disc grows in, scaled from no less than 0.2.
        var done = Motion.Value("todo:" + id + ":done", item.Done ? 1 : 0, NotchMotion.Peek);
        using (PushPress(context, check, checkKey, 0.8))
        {
            var ring = new Pen(new SolidColorBrush(NotchPalette.Ink, 0.4 * (1 - Math.Clamp(done, 0, 1))), 1.5 * s);
            context.DrawEllipse(null, ring, center, radius - ring.Thickness / 2, radius - ring.Thickness / 2);
            if (done > 0.004)
            {
                using (context.PushOpacity(Math.Min(1, done)))
                using (context.PushTransform(About(center, Math.Clamp(done, 0.2, 1))))
                {
                    context.DrawEllipse(NotchPalette.Accent, null, center, radius, radius);
                    IslandIcons.Draw(context, IslandIcons.Checkmark, 9 * s, Brushes.Black, check, false, 3.4);
                }
            }
        }
        // Reserves the star (22), the trash (22, only while actions show) and 18 of margin. A
        // 300-wide row at scale 1 with actions showing leaves 300 - 28 - 10 - 62 = 200 for the
        // title.
        var trailing = 22 * s + (actionsVisible ? 22 * s : 0) + 18 * s;
        var title = Text(item.Title, 12 * s, item.Done ? NotchPalette.Faint : NotchPalette.InkBrush, weight: FontWeight.Medium);
        title.MaxTextWidth = Math.Max(0, row.Width - (check.Right - row.X) - 10 * s - trailing);
        title.MaxLineCount = 1;
        title.Trimming = TextTrimming.CharacterEllipsis;
        var origin = new Point(check.Right + 10 * s, row.Y + (row.Height - title.Height) / 2);
        context.DrawText(title, origin);
        if (item.Done)
        {
            // The strike sits at 55% of the text height and spans the drawn text, up to the
            // title's width limit.
            var strike = origin.Y + title.Height * 0.55;
            context.DrawLine(new Pen(NotchPalette.Dim, Math.Max(1, s)),
                new Point(origin.X, strike), new Point(origin.X + Math.Min(title.Width, title.MaxTextWidth), strike));
        }
        var star = 22 * s;
        var starRect = new Rect(row.Right - 10 * s - star, row.Y + (row.Height - star) / 2, star, star);
        var starKey = Button(starRect, "todo:" + id + ":star", () => TodoPrioritised?.Invoke(item.Id));
        var starred = Motion.Value("todo:" + id + ":star", item.Priority ? 1 : 0, NotchMotion.Peek);
        using (PushPress(context, starRect, starKey, 0.8))
        using (context.PushTransform(About(starRect.Center, 1 + 0.12 * Math.Sin(Math.Clamp(starred, 0, 1) * Math.PI))))
        {
            IslandIcons.Draw(context, IslandIcons.Star, 12 * s, item.Priority ? NotchPalette.Spark : NotchPalette.Faint,
                starRect, item.Priority, 1.8);
        }
        // The trash button is drawn and hit-tested only while the row's actions show.
        if (!actionsVisible)
        {
            return;
        }
        var trash = 22 * s;
        // Sits 2 to the left of the star and keeps the 22 the title already reserved.
        var trashRect = new Rect(starRect.X - 2 * s - trash, row.Y + (row.Height - trash) / 2, trash, trash);
        var trashKey = Button(trashRect, "todo:" + id + ":trash", () => TodoDeleted?.Invoke(item.Id));
        var trashShown = Math.Clamp(Enter("todo:" + id + ":trash"), 0, 1);
        using (context.PushOpacity(trashShown))
        using (context.PushTransform(About(trashRect.Center, Bloom(trashShown, 0.4).Item1)))
        using (PushPress(context, trashRect, trashKey, 0.86))
        {
            // Ink opacity goes from 0.5 to 1 as the trash button is hovered.
            IslandIcons.Draw(context, IslandIcons.Trash, 10 * s,
                new SolidColorBrush(NotchPalette.Ink, 0.5 + 0.5 * Hover(trashKey)), trashRect, false, 1.8);
        }
    }
}
