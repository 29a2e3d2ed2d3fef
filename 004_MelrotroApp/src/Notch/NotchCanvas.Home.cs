/*
 * Draws the home page's columns on the notch canvas and handles input on its day strip. Each
 * drawing method lays out a block from the scale s and registers clickable areas through Button
 * with string keys. It then reads Hover and PushPress for those same keys to animate chip opacity
 * and the press effect. Clicks raise canvas events (calendar access, settings, shortcuts), call
 * host services, or change host state such as the selected day, island tab or timer. The strip
 * handlers share homeDragFrom and homeDragRaw across press, move and release, and the wheel
 * handler keeps a fractional remainder in homeWheel between calls.
 */
using Avalonia;
using Avalonia.Media;
using Melrotro.Core.Island;
using Melrotro.Core.Localization;

namespace Melrotro.App.Notch;

sealed partial class NotchCanvas
{
    /// <summary>
    /// Picks one of three layouts from the day center. When calendar access is denied it draws an
    /// access prompt with an Allow pill. When the selected day has no events it draws a sun and an
    /// empty message. Otherwise it draws up to two event rows plus a "+N" count for the rest. The
    /// first two branches return early, so nothing else is drawn over them.
    /// </summary>
    private void DrawHomeEvents(
        DrawingContext context, NotchHost host, Rect area, double s,
        System.Globalization.CultureInfo culture, Melrotro.Core.Settings.AppLanguage language)
    {
        var days = host.Days;
        if (days.Denied)
        {
            FormattedText copy = Text(
                Copy.Text("O Calendário está bloqueado", "Calendar access is off", language), 11 * s,
                NotchPalette.Dim, weight: FontWeight.Medium);
            context.DrawText(copy, area.TopLeft);
            FormattedText button = Text(
                Copy.Text("Permitir", "Allow", language), 11 * s, Brushes.Black, weight: FontWeight.SemiBold);
            const double height = 22;
            // The pill sits 6*s below the copy and pads the label by 11*s on each side, so its
            // width is the label width plus 22*s.
            var box = new Rect(area.X, area.Y + copy.Height + 6 * s, button.Width + 22 * s, height * s);
            // Button returns the key that Hover and PushPress read, so the press effect below
            // matches this hit area.
            string key = Button(box, "home:cal:allow", () => CalendarAccessRequested?.Invoke());
            using DrawingContext.PushedState press = PushPress(context, box, key);
            // Corner radii of half the height turn the rectangle into a full pill.
            context.DrawRectangle(NotchPalette.Focus, null, box, height * s / 2, height * s / 2);
            context.DrawText(button, new Point(box.X + 11 * s, box.Y + (height * s - button.Height) / 2));
            return;
        }

        IReadOnlyList<CalendarEvent> chosen = days.SelectedEvents;
        if (chosen.Count == 0)
        {
            var glyph = new Rect(area.X, area.Y + 1 * s, 13 * s, 13 * s);
            IslandIcons.Draw(context, IslandIcons.Sun, 11 * s, NotchPalette.Faint, glyph, false, 1.8);
            FormattedText copy = Text(
                Copy.Text("Nada agendado", "Nothing scheduled", language), 11 * s,
                NotchPalette.Faint, weight: FontWeight.Medium);
            context.DrawText(copy, new Point(glyph.Right + 6 * s, area.Y + 1 * s + (glyph.Height - copy.Height) / 2));
            return;
        }

        // Rows reuse the strip's cell width as their height, so event rows and day cells share one
        // size.
        double rowHeight = HomeCellWidth * s;
        double y = area.Y;
        foreach (CalendarEvent calendarEvent in chosen.Take(2))
        {
            // A row that would cross the bottom edge is not drawn, and the loop stops there. The
            // 0.5 tolerance keeps rounding from dropping a row that fits exactly.
            if (y + rowHeight > area.Bottom + 0.5) return;
            DrawHomeEventRow(context, host, new Rect(area.X, y, area.Width, rowHeight), calendarEvent, s, culture,
                language);
            y += rowHeight + 2 * s;
        }

        // The overflow count needs 12*s of room below the last row. With five events it reads
        // "+3".
        if (chosen.Count > 2 && y + 12 * s <= area.Bottom + 0.5)
        {
            FormattedText more = Text(
                "+" + (chosen.Count - 2).ToString(System.Globalization.CultureInfo.InvariantCulture), 10 * s,
                NotchPalette.Faint, weight: FontWeight.SemiBold);
            context.DrawText(more, new Point(area.X, y));
        }
    }

    private void DrawHomeEventRow(
        DrawingContext context, NotchHost host, Rect row, CalendarEvent calendarEvent, double s,
        System.Globalization.CultureInfo culture, Melrotro.Core.Settings.AppLanguage language)
    {
        // The link is read before the click handler is built, so the handler opens this event's
        // own meeting URL. An event without one still registers a button that shows hover but does
        // nothing on click.
        Uri? link = calendarEvent.MeetingUrl;
        string key = "home:ev:" + calendarEvent.Id;
        Button(row, key, () => { if (link is not null) host.Services.Platform.Apps.OpenUrl(link); });
        double hover = Hover(key);
        // Near-zero hover values are skipped, so a chip that has fully faded out is not drawn.
        if (hover > 0.004)
        {
            using DrawingContext.PushedState hovered = context.PushOpacity(hover);
            context.DrawRectangle(NotchPalette.Chip, null, row, 8 * s, 8 * s);
        }

        // The event's colour string is parsed as a colour, and any string that fails to parse
        // falls back to the accent brush.
        IBrush tick = Color.TryParse(calendarEvent.Color, out Color hex)
            ? new SolidColorBrush(hex)
            : NotchPalette.Accent;
        // A 3 by 26 point bar, scaled by s and centred vertically on the row, marks the event.
        var rule = new Rect(row.X, row.Center.Y - 13 * s, 3 * s, 26 * s);
        context.DrawRectangle(tick, null, rule, 1.5 * s, 1.5 * s);
        double left = rule.Right + 7 * s;

        FormattedText title = Text(
            calendarEvent.Title.Length > 0 ? calendarEvent.Title : Copy.Text("Evento", "Event", language), 11 * s,
            NotchPalette.InkBrush, weight: FontWeight.SemiBold);
        // The title is limited to one line with an ellipsis, in the space to the right of the bar.
        // Math.Max keeps the width from going negative in a narrow row.
        title.MaxTextWidth = Math.Max(0, row.Right - left);
        title.MaxLineCount = 1;
        title.Trimming = TextTrimming.CharacterEllipsis;
        // All-day events show a label instead of a time. Other events show their start in local
        // time, using the culture's short time pattern.
        FormattedText time = Text(
            calendarEvent.AllDay ? Copy.Text("Dia todo", "All day", language) :
            calendarEvent.Start.LocalDateTime.ToString("t", culture), 10 * s,
            NotchPalette.Dim, weight: FontWeight.Medium);
        // Title and time are stacked with 1*s between them, and the pair is centred vertically in
        // the row.
        double block = title.Height + 1 * s + time.Height;
        double top = row.Y + (row.Height - block) / 2;
        context.DrawText(title, new Point(left, top));
        context.DrawText(time, new Point(left, top + title.Height + 1 * s));
    }

    // The strip's days under the finger: a drag settled under four pixels is a tap, on
    // the day itself.
    private bool HomeStripPressed(Point point)
    {
        // Only a press inside the strip starts a drag. The start X is kept until release, and the
        // raw offset starts at zero.
        if (homeStrip is not { } strip || !strip.Contains(point)) return false;
        homeDragFrom = point.X;
        homeDragRaw = 0;
        return true;
    }

    private bool HomeStripMoved(Point point)
    {
        // A move is only handled when a strip press is in progress; otherwise false tells the
        // caller the move was not the strip's.
        if (homeDragFrom is not { } from) return false;
        homeDragRaw = point.X - from;
        return true;
    }

    private bool HomeStripReleased(Point point, NotchHost host)
    {
        // Drag state is cleared before acting, so a later move without a new press is ignored.
        if (homeDragFrom is not { } start) return false;
        double offset = homeDragRaw;
        homeDragFrom = null;
        homeDragRaw = 0;
        DayCenter days = host.Days;
        if (Math.Abs(offset) < 4)
        {
            // A tap selects the day whose cell contains the release point. A point between cells
            // selects nothing but is still reported as handled.
            foreach ((Rect cell, DateOnly day) in homeCells)
            {
                if (cell.Contains(point)) { days.Select(day); break; }
            }
            return true;
        }
        // Dragging left moves forward. Travel is damped to 0.6 and divided by one scaled cell
        // width; at scale 1 with a 30 wide cell, -100 becomes 60 / 30 = 2
        // days.
        int move = (int)Math.Round(-(offset * 0.6) / (HomeCellWidth * homeScale));
        // A small drag that rounds to zero days leaves the selection unchanged.
        if (move != 0) days.Select(days.Selected.AddDays(move));
        return true;
    }

    private bool HomeStripWheel(Point point, Vector delta, NotchHost host)
    {
        if (homeStrip is not { } strip || !strip.Contains(point)) return false;
        // Both wheel axes count, negated so that negative deltas move forward. Each whole unit
        // steps one day, and the fraction stays in homeWheel for later events. For example, a
        // combined delta of -1.5 calls Next once and leaves 0.5 stored.
        homeWheel += -(delta.X + delta.Y);
        while (Math.Abs(homeWheel) >= 1)
        {
            int direction = Math.Sign(homeWheel);
            homeWheel -= direction;
            if (direction > 0) host.Days.Next(); else host.Days.Previous();
        }
        return true;
    }

    // A frosted disc with the camera icon. Clicking it surfaces the Espelho page.
    private void DrawHomeMirror(DrawingContext context, NotchHost host, Rect column, double s,
        Melrotro.Core.Settings.AppLanguage language)
    {
        // The disc side is the smaller of the column width less 4*s and the column height less
        // 8*s, held between 40*s and 100*s. At s 1, an 80 by 120 column gives 76.
        double side = Math.Max(40 * s, Math.Min(100 * s, Math.Min(column.Width - 4 * s, column.Height - 8 * s)));
        var face = new Rect(column.X + (column.Width - side) / 2, column.Y + (column.Height - side) / 2, side, side);
        // Clicking switches the island to the Mirror tab and passes along the configured tab list.
        string key = Button(face, "home:mirror", () => host.State.SelectTab(IslandTab.Mirror, host.Settings.Island.Tabs));
        double hover = Hover(key);
        double glyph = 16 * s * IslandIcons.IconScale;
        // This text is only measured for centring. The copy that is actually drawn below is
        // rebuilt with the hover-dependent ink.
        FormattedText copy = Text(
            Copy.Text("Espelho", "Mirror", language), 11 * s, NotchPalette.InkBrush, weight: FontWeight.SemiBold);
        // The icon, a 6*s gap and the label form one block, centred vertically in the disc.
        double block = glyph + 6 * s + copy.Height;
        double top = face.Y + (face.Height - block) / 2;
        // Hover raises the ink opacity from 0.6 to 0.85, grows the disc by up to 4% about its
        // centre, and brightens its fill from 0.10 to 0.16.
        IBrush ink = new SolidColorBrush(NotchPalette.Ink, 0.6 + 0.25 * hover);
        using DrawingContext.PushedState press = PushPress(context, face, key, 0.93);
        using IDisposable lift = context.PushTransform(About(face.Center, 1 + 0.04 * hover));
        context.DrawEllipse(new SolidColorBrush(Colors.White, 0.10 + 0.06 * hover), null, face.Center, side / 2,
            side / 2);
        IslandIcons.Draw(context, IslandIcons.WebCamera, 16 * s, ink,
            new Rect(face.X, top, face.Width, glyph), false, 2);
        context.DrawText(Text(
            Copy.Text("Espelho", "Mirror", language), 11 * s, ink, weight: FontWeight.SemiBold),
            new Point(face.X + (face.Width - copy.Width) / 2, top + glyph + 6 * s));
    }

    // The short note next to the mirror, without a label, with its formatting bar
    // beneath the text.
    private void DrawHomeNotes(DrawingContext context, NotchHost host, Rect column, double s)
    {
        var card = column;
        context.DrawRectangle(new SolidColorBrush(Colors.White, 0.05), null, card, 20 * s, 20 * s);
        // Only the first note in order is shown. With no notes, a blank placeholder note stands in
        // so the format bar and editor still lay out.
        IReadOnlyList<NoteItem> notes = host.Notes.Ordered();
        NoteItem shown = notes.Count > 0 ? notes[0] : new NoteItem(Guid.Empty, string.Empty,
            DateTimeOffset.MinValue);
        // The format bar is drawn first because its top edge bounds the editor area.
        Rect strip = DrawFormatBar(context, card, shown, s, 20 * s);
        // Publishes where the text editor should sit and how to style it. The editor fills the
        // card above the bar, with 8*s side insets and 6*s top and bottom insets. Its font size is
        // 16 or 13 points, depending on the note's Large flag.
        NoteEditor = new NoteEditorSpec(
            new Rect(card.X + 8 * s, card.Y + 6 * s, Math.Max(0, card.Width - 16 * s),
                Math.Max(0, (strip.Y - card.Y) - 12 * s)),
            (shown.Large ? 16 : 13) * s, shown.Bold, shown.Italic, shown.Underline, shown.Id);
    }

    // The timer column: the soonest running session's time in the middle, or the preset
    // length with a button that begins the countdown.
    private void DrawHomeTimer(DrawingContext context, NotchHost host, Rect column, double s,
        Melrotro.Core.Settings.AppLanguage language)
    {
        TimerCenter timer = host.Clock;
        // The running session that ends soonest is shown. Without one, the preset length in
        // minutes is shown instead.
        var running = timer.Sessions.Where(session => session.Running).ToList();
        TimerSession? shown = running.Count > 0 ? running.MinBy(timer.Left) : null;
        // Remaining time is rounded up, so 0.2 seconds left still shows 0:01. The clock reads
        // minutes and zero-padded seconds, so 125 seconds gives 2:05.
        double seconds = shown is not null ? Math.Ceiling(timer.Left(shown)) : timer.Minutes * 60;
        string clock = $"{(int)seconds / 60}:{(int)seconds % 60:00}";
        // The hero digits roll only on the first draw, while homeTimerSeconds is still negative,
        // or when the value drops. The value is stored for the next frame to compare against.
        bool tick = homeTimerSeconds < 0 || seconds < homeTimerSeconds;
        homeTimerSeconds = seconds;

        FormattedText copy = Text(Copy.Text("Timer", "Timer", language), 12 * s, NotchPalette.Dim,
            weight: FontWeight.SemiBold);
        double hero = 34 * s;
        FormattedText clockText = Face(clock, hero, NotchPalette.Focus, RoundedBold);
        FormattedText action = Text(Copy.Text("Começar", "Start", language), 12 * s, Brushes.Black,
            weight: FontWeight.SemiBold);
        const double height = 26;
        double width = action.Width + 24 * s;
        // The block reserves room for the start pill only when no session is running, so a running
        // clock is centred without it.
        double block = copy.Height + 6 * s + clockText.Height + (shown is null ? 8 * s + height * s : 0);
        double top = column.Y + Math.Max(0, (column.Height - block) / 2);
        context.DrawText(copy, new Point(column.X, top));
        var heroAt = new Point(column.X, top + copy.Height + 6 * s);
        DrawRolling(context, "home:timer:hero", clock, hero, NotchPalette.Focus, RoundedBold, heroAt, tick);
        // While a session runs, no start button is drawn.
        if (shown is not null) return;
        var pill = new Rect(column.X, heroAt.Y + clockText.Height + 8 * s, width, height * s);
        string key = Button(pill, "home:timer:start", () =>
        {
            // Redraws right away so the running clock replaces the button.
            timer.Begin();
            InvalidateVisual();
        });
        using DrawingContext.PushedState press = PushPress(context, pill, key, 0.92);
        context.DrawRectangle(NotchPalette.Focus, null, pill, height * s / 2, height * s / 2);
        context.DrawText(action, new Point(pill.X + 12 * s, pill.Y + (height * s - action.Height) / 2));
    }

    // The shortcuts track: a prompt to pick some while none are chosen, otherwise a pill
    // per shortcut with its icon in front.
    public event Action<string>? ShortcutRequested;

    private void DrawHomeShortcuts(DrawingContext context, NotchHost host, Rect column, double s,
        Melrotro.Core.Settings.AppLanguage language)
    {
        // The prompt branch checks the configured names, while the pills below come from the
        // host's chosen shortcut list.
        if (host.Settings.Island.ShortcutNames.Count == 0)
        {
            FormattedText prompt = Text(
                Copy.Text("Selecione seus atalhos nas configurações.", "Pick your shortcuts in settings.", language),
                12 * s, NotchPalette.Dim, weight: FontWeight.Medium);
            // The prompt wraps to the column width.
            prompt.MaxTextWidth = column.Width;
            FormattedText action = Text(
                Copy.Text("Escolher atalhos", "Choose shortcuts", language), 12 * s, NotchPalette.InkBrush,
                weight: FontWeight.SemiBold);
            const double height = 26;
            double block = prompt.Height + 8 * s + height * s;
            double top = column.Y + Math.Max(0, (column.Height - block) / 2);
            context.DrawText(prompt, new Point(column.X, top));
            // The choose pill is capped at the column width, and clicking it raises
            // SettingsClicked.
            var pill = new Rect(column.X, top + prompt.Height + 8 * s, Math.Min(column.Width, action.Width + 24 * s),
                height * s);
            string key = Button(pill, "home:shortcut:choose", () => SettingsClicked?.Invoke());
            using DrawingContext.PushedState press = PushPress(context, pill, key);
            double hover = Hover(key);
            context.DrawRectangle(new SolidColorBrush(Colors.White, 0.12 + 0.06 * hover), null, pill,
                height * s / 2, height * s / 2);
            context.DrawText(action, new Point(pill.X + 12 * s, pill.Y + (height * s - action.Height) / 2));
            return;
        }

        IReadOnlyList<LaunchShortcut> shortcuts = host.ChosenShortcuts();
        const double gap = 6;
        double pillHeight = HomeCellWidth * s;
        double space = gap * s;
        // At most four pills are listed, and the list is centred in the column. For example, three
        // 30 point pills with 6 point gaps take 102 points.
        int amount = Math.Min(4, shortcuts.Count);
        double listHeight = amount * pillHeight + (amount - 1) * space;
        double y = column.Y + Math.Max(0, (column.Height - listHeight) / 2);
        for (int index = 0; index < amount; index++)
        {
            var row = new Rect(column.X, y, column.Width, pillHeight);
            string shortcutName = shortcuts[index].Name;
            // The key includes the shortcut name. Each handler captures its own name, so a click
            // raises ShortcutRequested for that shortcut.
            string key = Button(row, "home:shortcut:" + shortcutName,
                () => ShortcutRequested?.Invoke(shortcutName));
            double hover = Hover(key);
            using DrawingContext.PushedState press = PushPress(context, row, key);
            context.DrawRectangle(new SolidColorBrush(Colors.White, 0.10 + 0.05 * hover), null, row,
                pillHeight / 2, pillHeight / 2);
            var iconBox = new Rect(row.X + 10 * s, row.Y, 16 * s, pillHeight);
            // A picture for the shortcut's target is fitted into a 16*s square centred on the row.
            // Without a picture, a sparkles glyph stands in.
            Avalonia.Media.Imaging.Bitmap? picture = ShortcutPicture(host, shortcuts[index].Target);
            if (picture is not null)
                DrawFitted(context, picture, new Rect(iconBox.X, row.Center.Y - 8 * s, 16 * s, 16 * s));
            else IslandIcons.Draw(context, IslandIcons.Sparkles, 12 * s, NotchPalette.Spark, iconBox, true, IslandIcons.StrokeWeight);
            FormattedText label = Text(shortcutName, 12 * s, NotchPalette.InkBrush,
                weight: FontWeight.Medium);
            // The label starts 32*s in, stops 8*s short of the row's right end, and is trimmed to
            // one line.
            label.MaxTextWidth = Math.Max(0, row.Width - 40 * s);
            label.MaxLineCount = 1;
            label.Trimming = TextTrimming.CharacterEllipsis;
            context.DrawText(label, new Point(row.X + 32 * s, row.Y + (pillHeight - label.Height) / 2));
            y += pillHeight + space;
        }
    }

    // A bare glyph, no ring behind it; a soft chip shows up only on hover.
    private void DrawHomeIconButton(DrawingContext context, Rect box, string key, SymbolMark mark, double size)
    {
        // Hover fades in a round chip behind the glyph and lifts the glyph from 82% to full
        // opacity. PushPress receives 0.86 here.
        double hover = Hover(key);
        using DrawingContext.PushedState press = PushPress(context, box, key, 0.86);
        if (hover > 0.004)
        {
            using DrawingContext.PushedState hovered = context.PushOpacity(hover);
            context.DrawEllipse(NotchPalette.Chip, null, box.Center, box.Width / 2, box.Height / 2);
        }
        using DrawingContext.PushedState contrast = context.PushOpacity(0.82 + 0.18 * hover);
        IslandIcons.Draw(context, mark, size, NotchPalette.InkBrush, box);
    }
}
