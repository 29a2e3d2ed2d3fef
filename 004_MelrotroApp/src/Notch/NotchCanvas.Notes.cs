using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Melrotro.Core.Island;
using Melrotro.Core.Localization;
using Melrotro.Core.Motion;
using Melrotro.Core.Settings;

namespace Melrotro.App.Notch;

internal sealed partial class NotchCanvas : Control
{
    /// The Notes tab: an add button over a scrollable list of notes on the left, the selected
    /// note's card on the right. The card only frames the host's text box and its format bar.
    private void DrawNotesTab(DrawingContext context, NotchHost host, Rect body, double scale, AppLanguage language)
    {
        var page = Page(body, scale);
        var s = scale;
        var notes = host.Notes.Ordered();
        // A selection that no longer exists falls back to the newest note; with none, an empty id
        // stands in so the editor still gets a spec and the host creates the note on first text.
        var shown = notes.FirstOrDefault(note => note.Id == SelectedNote) ?? notes.FirstOrDefault()
            ?? new NoteItem(Guid.Empty, string.Empty, DateTimeOffset.MinValue);
        // The list column takes 200 scaled units but never more than 38% of the page. A page 400
        // wide at scale 1 gives 152.
        var column = Math.Min(200 * s, page.Width * 0.38);

        var addLabel = Text(Copy.Text("Nova nota", "New note", language), 12 * s, NotchPalette.InkBrush, weight: FontWeight.SemiBold);
        var add = new Rect(page.X, page.Y, column, 30 * s);
        var addKey = Button(add, "notes:add", () => NoteAdded?.Invoke());
        using (PushPress(context, add, addKey, 0.95))
        {
            context.DrawRectangle(new SolidColorBrush(Colors.White, 0.08 + 0.06 * Hover(addKey)), null, add, add.Height / 2, add.Height / 2);
            IslandIcons.Draw(context, IslandIcons.Plus, 11 * s, NotchPalette.InkBrush, new Rect(add.X + 10 * s, add.Y, 14 * s, add.Height), false, 2.6);
            context.DrawText(addLabel, new Point(add.X + 30 * s, add.Center.Y - addLabel.Height / 2));
        }

        // The list fills the page below the add button and an 8 unit gap; its height never goes
        // negative.
        var list = new Rect(page.X, add.Bottom + 8 * s, column, Math.Max(0, page.Bottom - add.Bottom - 8 * s));
        if (notes.Count == 0)
        {
            // With no notes the offset goes back to 0, so a list that fills again starts at the
            // top.
            notesOffset = 0;
            DrawEmptyState(context, list, IslandIcons.NoteText, Copy.Text("Nenhuma nota", "No notes yet", language), s, "notes:empty");
        }
        else DrawNoteRows(context, notes, shown.Id, list, s, language);

        var card = new Rect(page.X + column + 10 * s, page.Y, Math.Max(0, page.Width - column - 10 * s), page.Height);
        context.DrawRectangle(new SolidColorBrush(Colors.White, 0.05), null, card, 16 * s, 16 * s);
        var strip = DrawFormatBar(context, card, shown, s, 22 * s);
        // The editor sits 10 units inside the card and stops 14 units above the format strip. Its
        // font is 16 or 13 times the scale, following the note's size toggle.
        NoteEditor = new NoteEditorSpec(
            new Rect(card.X + 10 * s, card.Y + 8 * s, Math.Max(0, card.Width - 20 * s), Math.Max(0, strip.Y - card.Y - 14 * s)),
            (shown.Large ? 16 : 13) * s, shown.Bold, shown.Italic, shown.Underline, shown.Id);
    }

    private void DrawNoteRows(DrawingContext context, IReadOnlyList<NoteItem> notes, Guid selected, Rect list, double s, AppLanguage language)
    {
        // Kept for WheelNotes, which only scrolls while the pointer is over this rectangle.
        notesList = list;
        var row = 40 * s;
        var gap = 2 * s;
        // Rows are 40 units with 2 unit gaps and no trailing gap. Five notes at scale 1 make 208,
        // so a list 150 tall can scroll 58.
        notesMaxScroll = Math.Max(0, notes.Count * (row + gap) - gap - list.Height);
        // Clamped each frame: a deleted note or a shorter page can leave the old offset past the end.
        notesOffset = Math.Clamp(notesOffset, 0, notesMaxScroll);
        // Rows are laid out at the animated offset, so their hit rectangles follow what is shown
        // rather than the target offset.
        var scroll = Motion.Value("notes:scroll", notesOffset, NotchMotion.Tab);
        var culture = CalendarCulture(language);
        using var clip = context.PushClip(list);
        for (var i = 0; i < notes.Count; i++)
        {
            var note = notes[i];
            var bounds = new Rect(list.X, list.Y + i * (row + gap) - scroll, list.Width, row);
            // Rows entirely outside the list are neither drawn nor registered, so they cannot be
            // hit.
            if (bounds.Bottom < list.Y || bounds.Y > list.Bottom) continue;
            // Hits are clipped to the list so a half-scrolled row is only clickable where it shows.
            var hit = bounds.Intersect(list);
            // These hits serve the right-click menu through NoteRowAt.
            noteRowHits.Add((hit, note.Id));
            var key = Button(hit, "note:" + note.Id.ToString("N"), () => NoteSelected?.Invoke(note.Id));
            var appear = Math.Clamp(Enter(key), 0, 1);
            // The selected row always shows its full wash; other rows show up to 0.6 of it, and
            // only on hover.
            var wash = note.Id == selected ? 1 : 0.6 * Hover(key);
            using var fade = context.PushOpacity(appear);
            using var press = PushPress(context, bounds, key, 0.97);
            if (wash > 0.004)
            {
                using (context.PushOpacity(wash))
                    context.DrawRectangle(NotchPalette.Chip, null, bounds, 11 * s, 11 * s);
            }
            // The title is the first non-empty line. A line of only spaces trims to empty and
            // shows as an empty note.
            var line = note.Body.Split('\n', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault()?.Trim();
            var title = Clipped(string.IsNullOrEmpty(line) ? Copy.Text("Nota vazia", "Empty note", language) : line, 12 * s,
                string.IsNullOrEmpty(line) ? NotchPalette.Faint : NotchPalette.InkBrush, FontWeight.SemiBold, bounds.Width - 20 * s);
            // Notes edited today show the short time; older ones show day and month.
            var edited = note.Edited.ToLocalTime();
            var when = Text(edited.Date == DateTime.Today ? edited.ToString("t", culture) : edited.ToString("d MMM", culture),
                10 * s, NotchPalette.Dim, weight: FontWeight.Medium);
            var top = bounds.Y + (row - title.Height - 1 * s - when.Height) / 2;
            context.DrawText(title, new Point(bounds.X + 10 * s, top));
            context.DrawText(when, new Point(bounds.X + 10 * s, top + title.Height + 1 * s));
        }
    }

    /// The size, bold, italic and underline toggles along the card's bottom-left corner, each a
    /// square of <paramref name="size"/>; returns the strip they occupy.
    private Rect DrawFormatBar(DrawingContext context, Rect card, NoteItem note, double s, double size)
    {
        var gap = 4 * s;
        // Four squares and three gaps: at size 22 and scale 1 the strip is 4 × 22 + 3 × 4 = 100
        // wide.
        var strip = new Rect(card.X + 8 * s, card.Bottom - 6 * s - size, 4 * size + 3 * gap, size);
        var styles = new[]
        {
            (NoteStyle.Size, "A", note.Large, new Typeface(UiFace, FontStyle.Normal, FontWeight.SemiBold)),
            (NoteStyle.Bold, "B", note.Bold, new Typeface(UiFace, FontStyle.Normal, FontWeight.Black)),
            (NoteStyle.Italic, "I", note.Italic, new Typeface(UiFace, FontStyle.Italic, FontWeight.SemiBold)),
            (NoteStyle.Underline, "U", note.Underline, new Typeface(UiFace, FontStyle.Normal, FontWeight.SemiBold)),
        };
        for (var i = 0; i < styles.Length; i++)
        {
            var (style, letter, active, face) = styles[i];
            var box = new Rect(strip.X + i * (size + gap), strip.Y, size, size);
            var key = Button(box, "note:format:" + style, () => NoteStyled?.Invoke(note.Id, style));
            // Each toggle's key gets its own spring, so the on state eases instead of snapping.
            var on = Math.Clamp(Motion.Value(key + ":on", active ? 1 : 0, NotchMotion.Peek), 0, 1);
            using var press = PushPress(context, box, key, 0.88);
            context.DrawRectangle(new SolidColorBrush(Colors.White, 0.06 * Hover(key) + 0.14 * on), null, box, 7 * s, 7 * s);
            // The size letter grows from 11 to 13 units while large text is on.
            var glyph = Face(letter, (style == NoteStyle.Size && active ? 13 : 11) * s, new SolidColorBrush(NotchPalette.Ink, 0.5 + 0.5 * on), face);
            var at = new Point(box.Center.X - glyph.Width / 2, box.Center.Y - glyph.Height / 2);
            context.DrawText(glyph, at);
            if (style == NoteStyle.Underline)
                context.DrawLine(new Pen(new SolidColorBrush(NotchPalette.Ink, 0.5 + 0.5 * on), Math.Max(1, s)),
                    new Point(at.X, at.Y + glyph.Baseline + 1.5 * s), new Point(at.X + glyph.Width, at.Y + glyph.Baseline + 1.5 * s));
        }
        return strip;
    }

    /// The notes list scrolls vertically under the wheel; elsewhere the wheel is left unhandled.
    private bool WheelNotes(PointerWheelEventArgs e)
    {
        // The wheel only scrolls when the list was drawn this frame, has room to scroll and lies
        // under the pointer.
        if (notesList is not { } list || notesMaxScroll <= 0 || !list.Contains(e.GetPosition(this))) return false;
        var scale = Host?.Settings.Appearance.Scale ?? 1;
        // A positive Delta.Y lowers the offset and scrolls toward the top; the result stays within
        // 0 and notesMaxScroll.
        notesOffset = Math.Clamp(notesOffset - e.Delta.Y * NoteWheelPitch * scale, 0, notesMaxScroll);
        e.Handled = true;
        return true;
    }

    /// <summary>
    /// The first matching row from the last draw wins.
    /// </summary>
    private Guid? NoteRowAt(Point point)
    {
        foreach (var (bounds, id) in noteRowHits)
            if (bounds.Contains(point)) return id;
        return null;
    }

    private void ShowNoteMenu(Guid id)
    {
        // With no host the menu text falls back to the system language.
        var language = Host?.Settings.Appearance.Language ?? AppLanguage.System;
        var menu = new ContextMenu();
        menu.Items.Add(ContextMenuItem(Copy.Text("Apagar nota", "Delete note", language), () => NoteDeleted?.Invoke(id)));
        menu.Open(this);
    }

    /// A timer tab session: mode dot, time left and mode, then pause or resume and cancel drawn
    /// over the zones the caller registered.
    private void DrawSessionRow(DrawingContext context, TimerSession session, Rect row, Rect pause, string pauseKey,
        Rect cancel, string cancelKey, double s, AppLanguage language, bool showSeconds)
    {
        context.DrawRectangle(NotchPalette.Field, null, row, 12 * s, 12 * s);
        var tint = session.Mode == TimerMode.Focus ? NotchPalette.Focus : NotchPalette.Calm;
        context.DrawEllipse(tint, null, new Point(row.X + 14 * s, row.Center.Y), 3.5 * s, 3.5 * s);
        // Rounded up, so the row reaches 0:00 only when the time is fully up.
        var left = (int)Math.Ceiling(session.LeftNow);
        // In minutes mode the seconds round up: 125 seconds shows "2:05" with seconds and "3 min"
        // without.
        var clock = Face(showSeconds ? $"{left / 60}:{left % 60:00}" : $"{(left + 59) / 60} min", 16 * s,
            session.Running ? tint : NotchPalette.Dim, RoundedBold);
        context.DrawText(clock, new Point(row.X + 26 * s, row.Center.Y - clock.Height / 2));
        var mode = session.Mode == TimerMode.Focus ? Copy.Text("Foco", "Focus", language) : Copy.Text("Pausa", "Break", language);
        var label = Clipped(session.Running ? mode : mode + " · " + Copy.Text("pausado", "paused", language), 11 * s,
            NotchPalette.Faint, FontWeight.Medium, Math.Max(1, pause.X - row.X - 36 * s - clock.Width));
        context.DrawText(label, new Point(row.X + 34 * s + clock.Width, row.Center.Y - label.Height / 2));
        using (PushPress(context, pause, pauseKey, 0.86))
        {
            context.DrawEllipse(new SolidColorBrush(Colors.White, 0.08 + 0.08 * Hover(pauseKey)), null, pause.Center, pause.Width / 2, pause.Height / 2);
            if (session.Running) DrawPause(context, pause, NotchPalette.InkBrush);
            else DrawPlay(context, new Rect(pause.Center.X - 3 * s, pause.Center.Y - 4 * s, 7 * s, 8 * s), NotchPalette.InkBrush);
        }
        using (PushPress(context, cancel, cancelKey, 0.86))
        {
            context.DrawEllipse(new SolidColorBrush(Colors.White, 0.08 + 0.08 * Hover(cancelKey)), null, cancel.Center, cancel.Width / 2, cancel.Height / 2);
            IslandIcons.Draw(context, IslandIcons.Close, 9 * s, NotchPalette.InkBrush, cancel, false, 2.6);
        }
    }
}
