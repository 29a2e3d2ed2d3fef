/*
 * Draws the agents and calendar tabs of the notch surface. The agents parts are usage rows with
 * animated meter bars and renewal or pace captions, a per-day token spark with hoverable bars,
 * phase marks and a first-run card. The calendar parts are a Sunday-first mini month and the
 * selected day's event list. Each drawing method lays out in units scaled by `s` or `scale`,
 * registers hit areas through `Button` or `Zone` under string keys, and reads them back through
 * `Hover`, `hovered` and `PushPress`. Animated values come from `Motion.Value` under keys derived
 * from account, window, session or date, so equal keys carry animation across frames. Shared state
 * is `calendarMonth`, which the chevrons set and a day click clears, plus `agentsOffset`, clamped
 * by `agentsMaxScroll`, and the `agentFlashes` set, which `FlashAmount` prunes.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Melrotro.Core.Activity;
using Melrotro.Core.Island;
using Melrotro.Core.Motion;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using Avalonia.Interactivity;
using Avalonia.Threading;
using System.Globalization;
using System.Linq;
using Melrotro.Core.Localization;
using Melrotro.Core.Settings;
using Melrotro.Core.Usage;

namespace Melrotro.App.Notch;

/// <summary>The notch surface: draws the islands and handles their gestures.</summary>
internal sealed partial class NotchCanvas : Control
{
    /// <summary>One usage window row: its name with the used percentage at the right, the meter bar, and - when there
    /// is a renewal time - a caption below it. Returns the y for the next row.</summary>
    private double DrawWindowRow(DrawingContext context, string accountId, UsageWindow window, Rect inner, double y,
        RingOptions options, double s, AppLanguage language, DateTimeOffset now)
    {
        // Clamped so over-quota or negative readings still draw within the track; a reported 1.2
        // becomes 1, which is full.
        var fraction = Math.Clamp(window.UsedFraction, 0, 1);
        // The percentage label is built first because its measured width decides how much room the
        // window name gets.
        var used = Text(Melrotro.Core.Localization.Copy.Text("%@ usado", "%@ used", language, Melrotro.Core.Usage.PercentCopy.Percent(fraction, language)),
            12 * s, NotchPalette.InkBrush, weight: FontWeight.SemiBold);
        // The name gets the inner width minus the label and a 6s gap, floored at 1 so `Clipped`
        // never receives a zero or negative width.
        var name = Clipped(UsageBoardCopy.CardName(window, language), 12 * s, NotchPalette.InkBrush, FontWeight.SemiBold, Math.Max(1, inner.Width - used.Width - 6 * s));
        context.DrawText(name, new Point(inner.X, y));
        context.DrawText(used, new Point(inner.Right - used.Width, y));
        // Advances by the taller of the two texts plus 3s, so mixed font metrics never overlap the
        // bar.
        y += Math.Max(name.Height, used.Height) + 3 * s;
        var bar = new Rect(inner.X, y, inner.Width, 3 * s);
        // The empty track spans the full width at 10% white, with corner radii of half its height
        // so both ends are round.
        context.DrawRectangle(new SolidColorBrush(Colors.White, 0.1), null, bar, bar.Height / 2, bar.Height / 2);
        // Animates toward the target fraction under a key unique to this account and window, then
        // clamps again so the drawn fill stays inside the track whatever value `Motion` returns.
        var filled = Math.Clamp(Motion.Value(MeterKey(accountId, window.Id), fraction, NotchMotion.Content), 0, 1);
        // Tested on the target fraction, not the animated value, so zero usage leaves only the
        // empty track.
        if (fraction > 0)
        {
            // A 3s minimum keeps tiny usage visible: on a 200-wide bar, an animated value of 0.005
            // gives 1, which is raised to 3s.
            var fill = new Rect(bar.X, bar.Y, Math.Max(3 * s, bar.Width * filled), bar.Height);
            // The colour is picked from the target fraction against the watch and critical
            // thresholds, so it does not change while the width animates.
            context.DrawRectangle(NotchPalette.Tone(fraction, options.Watch, options.Critical), null, fill, fill.Height / 2, fill.Height / 2);
        }

        // The row ends at the bar's bottom whenever `Caption` returns null.
        y = bar.Bottom;
        if (Caption(window, options, language, now) is { } caption)
        {
            y += 3 * s;
            var text = Clipped(caption, 10.5 * s, NotchPalette.Faint, FontWeight.Medium, inner.Width);
            context.DrawText(text, new Point(inner.X, y));
            y += text.Height;
        }

        return y;
    }

    /// <summary>The renewal label and, when pace is on and the window's span is known, the pace label.</summary>
    private static string? Caption(UsageWindow window, RingOptions options, AppLanguage language, DateTimeOffset now)
    {
        var parts = new List<string>();
        // Pace is computed only inside this branch, so a window with no reset time gets neither
        // label.
        if (window.ResetsAt is { } resetsAt)
        {
            parts.Add(ResetStyle.Label(resetsAt, now, options.Renewal, language));
            if (options.ShowPace && window.Span is { } span)
            {
                var pace = PaceMath.For(window.UsedFraction, resetsAt, span, now);
                // `PaceMath.For` may yield null, in which case the caption keeps only the renewal
                // label.
                if (pace is not null) parts.Add(PaceMath.Label(pace, language));
            }
        }

        // Null rather than an empty string tells `DrawWindowRow` to skip the caption and its 3s
        // spacing.
        return parts.Count == 0 ? null : string.Join(" · ", parts);
    }

    /// <summary>The usage spark for <paramref name="trend"/>: a header, a dashed zero line, a bar per day - the latest
    /// brightest against dimmed history, or the one the pointer is resting on - and a caption under the plot for the
    /// hovered day, else today or the last day with usage.</summary>
    private void DrawTrendBlock(DrawingContext context, string accountId, ProviderTrend trend, Rect inner, double minTop,
        double s, AppLanguage language, DateTimeOffset now)
    {
        var header = Text(Melrotro.Core.Localization.Copy.Text("Tendência de uso", "Usage trend", language), 12 * s, NotchPalette.InkBrush, weight: FontWeight.SemiBold);
        var zero = Text("0", 10.5 * s, NotchPalette.Faint, weight: FontWeight.Medium);
        var plotHeight = 22 * s;
        // The block is stacked up from the inner bottom: caption line (measured by the "0" text),
        // 4s, plot, 4s, header. `Math.Max` keeps it from rising above `minTop`, so on a short card
        // it runs down instead.
        var sparkTop = Math.Max(minTop, inner.Bottom - zero.Height - 4 * s - plotHeight - 4 * s - header.Height);
        context.DrawText(header, new Point(inner.X, sparkTop));
        var plot = new Rect(inner.X, sparkTop + header.Height + 4 * s, inner.Width, plotHeight);
        var days = trend.Days;
        // At least 1 so an empty trend does not divide the width by zero.
        int count = Math.Max(days.Count, 1);
        var step = plot.Width / count;
        // Bars take 55% of their slot, clamped to 1.5s–4s; a 10s slot gives 5.5s, which is capped
        // at 4s.
        var barWidth = Math.Max(1.5 * s, Math.Min(4 * s, step * 0.55));
        // Floored at 1 so the height division below is defined when there are no days or every day
        // has zero tokens.
        long peak = Math.Max(days.Count == 0 ? 0 : days.Max(d => d.Tokens), 1);
        int? hover = null;
        var hitPrefix = "agent:bar:" + accountId + ":";
        // Each day gets a hit zone the full slot wide, extended 4s above and below the plot, keyed
        // by prefix plus index.
        for (var i = 0; i < days.Count; i++)
            Zone(new Rect(plot.X + step * i, plot.Y - 4 * s, step, plot.Height + 8 * s), hitPrefix + i.ToString(CultureInfo.InvariantCulture));
        // The hovered key is mapped back to a day index only if it carries this account's prefix,
        // parses as an integer, and falls within the current day count.
        if (hovered is { } tipKey && tipKey.StartsWith(hitPrefix, StringComparison.Ordinal)
            && int.TryParse(tipKey.AsSpan(hitPrefix.Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out var index)
            && index >= 0 && index < days.Count)
            hover = index;
        // The dashed zero line sits half a unit above the plot bottom.
        var baseline = plot.Bottom - 0.5 * s;
        context.DrawLine(new Pen(new SolidColorBrush(Colors.White, 0.22), 1, new DashStyle(new double[] { 2 * s, 3 * s }, 0)),
            new Point(plot.X, baseline), new Point(plot.Right, baseline));
        for (var i = 0; i < days.Count; i++)
        {
            // Zero-token days draw no bar, leaving only the dashed line in their slot.
            if (days[i].Tokens <= 0) continue;
            // Height scales with the peak day, minimum 2s: with a peak of 1000, a 250-token day on
            // a 22s plot gets 5.5s.
            var height = Math.Max(2 * s, plot.Height * days[i].Tokens / peak);
            // With a hovered bar, it shows at 0.95 and the rest at 0.35. Without one, the last day
            // shows at 0.9 and history at 0.5.
            var opacity = hover is { } highlighted ? (highlighted == i ? 0.95 : 0.35) : (i == days.Count - 1 ? 0.9 : 0.5);
            // Each bar is centred within its slot.
            var bar = new Rect(plot.X + step * i + (step - barWidth) / 2, plot.Bottom - height, barWidth, height);
            context.DrawRectangle(new SolidColorBrush(Colors.White, opacity), null, bar, 1 * s, 1 * s);
        }

        // The caption day is the hovered bar first, then today if it has tokens, then the latest
        // day with tokens.
        var day = hover is { } pointed ? days[pointed]
            : trend.Today is { Tokens: > 0 } today ? today : days.LastOrDefault(d => d.Tokens > 0);
        // No caption is drawn when nothing is hovered and no day has usage.
        if (day is not null)
        {
            var caption = Clipped($"{TrendCopy.Day(day.Day, now, language)} · {TrendCopy.Tokens(day.Tokens)} tokens · {TrendCopy.Cost(day.Cost)}",
                10.5 * s, NotchPalette.Faint, FontWeight.Medium, inner.Width);
            context.DrawText(caption, new Point(inner.X, plot.Bottom + 4 * s));
        }
    }

    /// <summary>
    /// Draws the agent phase indicator at `centre`: a rotating arc when busy, a pulsing dot when
    /// waiting, and a calm or faint dot otherwise.
    /// </summary>
    private void DrawPhaseMark(DrawingContext context, AgentPhase phase, Point centre, double radius, double s)
    {
        // Wall-clock seconds as a double; the spin angle and pulse alpha are derived from it, so
        // they stay continuous between frames.
        var t = DateTime.UtcNow.Ticks / (double)TimeSpan.TicksPerSecond;
        switch (phase)
        {
            case AgentPhase.Busy:
                // Open C arc turning at 1.1 s per revolution.
                Spinning = true;
                var angle = (t % AgentSpinSeconds) / AgentSpinSeconds * Math.PI * 2;
                // Translating to the origin, rotating, then translating back turns the arc about
                // `centre` rather than about the canvas origin.
                var transform = Matrix.CreateTranslation(-centre.X, -centre.Y)
                    * Matrix.CreateRotation(angle) * Matrix.CreateTranslation(centre.X, centre.Y);
                using (context.PushTransform(transform))
                    context.DrawGeometry(null, new Pen(NotchPalette.InkBrush, 1.6 * s) { LineCap = PenLineCap.Round }, Arc(centre, radius, 0.25));
                break;
            case AgentPhase.Waiting:
                // Opacity pulse between 0.35 and 1.0 over 1.8 s - a question the user has not yet answered.
                var alpha = 0.675 + 0.325 * Math.Cos(t * Math.PI * 2 / AgentPulseSeconds);
                using (context.PushOpacity(alpha))
                    context.DrawEllipse(NotchPalette.Focus, null, centre, radius, radius);
                break;
            case AgentPhase.Success:
                context.DrawEllipse(NotchPalette.Calm, null, centre, radius, radius);
                break;
            // Every phase other than busy, waiting and success draws the faint dot.
            default:
                context.DrawEllipse(NotchPalette.Faint, null, centre, radius, radius);
                break;
        }
    }

    /// <summary>How strong the completion flash still is. It is released once it has faded, so a finished agent
    /// is not redrawn forever.</summary>
    private double FlashAmount(string sessionId)
    {
        // Sessions not in `agentFlashes` report 0 without touching `Motion`.
        if (!agentFlashes.Contains(sessionId)) return 0;
        // Asks `Motion` for the flash value under a per-session key, with 0 as its target.
        var amount = Motion.Value(FlashKey(sessionId), 0, NotchMotion.Content, 1);
        // Once the value drops below 0.01 the session is dropped from the set, so later calls
        // return 0 immediately.
        if (amount < 0.01)
        {
            agentFlashes.Remove(sessionId);
            return 0;
        }

        return amount;
    }

    /// <summary>The centred first-run card: one line saying no account is connected and a button opening Accounts.</summary>
    private void DrawAgentsEmpty(DrawingContext context, Rect area, double s, AppLanguage language)
    {
        var message = Text(Melrotro.Core.Localization.Copy.Text("Nenhuma conta conectada.", "No accounts connected.", language), 12 * s, NotchPalette.Faint, weight: FontWeight.Medium);
        var label = Text(Melrotro.Core.Localization.Copy.Text("Abrir Contas", "Open Accounts", language), 12 * s, NotchPalette.InkBrush, weight: FontWeight.SemiBold);
        var height = 26 * s;
        // The chip is sized to the label plus 14s of padding on each side.
        var width = label.Width + 28 * s;
        var block = message.Height + AgentCardGap * s + height;
        // The message and chip are centred as one block; `Math.Max` pins them to the top when the
        // area is shorter than the block.
        var top = area.Y + Math.Max(0, (area.Height - block) / 2);
        context.DrawText(message, new Point(area.X + (area.Width - message.Width) / 2, top));
        var chip = new Rect(area.X + (area.Width - width) / 2, top + message.Height + AgentCardGap * s, width, height);
        // The key returned by `Button` drives both the hover emphasis and the press effect below.
        var key = Button(chip, "agent:accounts", () => AccountsRequested?.Invoke());
        var emphasis = Hover(key);
        using var _ = PushPress(context, chip, key, 0.94);
        // Fill opacity rises from 0.1 to 0.18 as hover reaches full.
        context.DrawRectangle(new SolidColorBrush(Colors.White, 0.1 + 0.08 * emphasis), null, chip,
            chip.Height / 2, chip.Height / 2);
        context.DrawText(label, new Point(chip.Center.X - label.Width / 2, chip.Center.Y - label.Height / 2));
    }

    /// <summary>Scrolls the card strip with the wheel when the pointer is over it, and says whether it was.</summary>
    private bool WheelAgents(PointerWheelEventArgs e)
    {
        // Returns false, leaving the event for other handlers, when there is no strip, nothing to
        // scroll, or the pointer is outside the strip.
        if (agentsStrip is not { } strip || agentsMaxScroll <= 0 || !strip.Contains(e.GetPosition(this))) return false;
        // Takes whichever axis moved more, so horizontal swipes and vertical wheels both scroll
        // the strip.
        var delta = Math.Abs(e.Delta.X) > Math.Abs(e.Delta.Y) ? e.Delta.X : e.Delta.Y;
        var scale = Host?.Settings.Appearance.Scale ?? 1;
        // The offset moves against the delta: with scale 1, a delta of −1 advances it by
        // `AgentsWheelPitch`. It is clamped between 0 and `agentsMaxScroll`.
        agentsOffset = Math.Clamp(agentsOffset - delta * AgentsWheelPitch * scale, 0, agentsMaxScroll);
        e.Handled = true;
        return true;
    }

    /// <summary>When the point is on an account card, shows the pin shortcut for it; false otherwise.</summary>
    private bool ShowAgentMenu(Point point)
    {
        if (Host is not { } host || agentsStrip is null) return false;
        // The first card rectangle containing the point wins.
        foreach (var (card, id) in agentCardHits)
        {
            if (!card.Contains(point)) continue;
            var lang = host.Settings.Appearance.Language;
            // Pinned state is captured when the menu opens; the item then either clears the pin or
            // sets this id.
            var pinned = host.Settings.Island.PinnedProviderId == id;
            var menu = new ContextMenu();
            // Because the setting holds one provider id, pinning a card replaces any previous pin.
            menu.Items.Add(ContextMenuItem(pinned ? Melrotro.Core.Localization.Copy.Text("Soltar", "Unpin", lang) : Melrotro.Core.Localization.Copy.Text("Fixar", "Pin", lang),
                () => host.Services.Settings.Update(settings => settings with
                {
                    Island = settings.Island with { PinnedProviderId = pinned ? null : id }
                })));
            menu.Open(this);
            return true;
        }

        return false;
    }

    /// <summary>One line of text, ellipsised at the tail to fit <paramref name="maxWidth"/>.</summary>
    private static FormattedText Clipped(string text, double size, IBrush brush, FontWeight weight, double maxWidth)
    {
        var formatted = Text(text, size, brush, weight: weight);
        // Floored at 1 so a collapsed area still yields a valid one-line layout.
        formatted.MaxTextWidth = Math.Max(1, maxWidth);
        formatted.MaxLineCount = 1;
        formatted.Trimming = TextTrimming.CharacterEllipsis;
        return formatted;
    }

    /// <summary>Asks the host for Calendar permission.</summary>
    public event System.Action? CalendarAccessRequested;

    /// <summary>The calendar tab: the mini month on the left, a hairline, and the selected day's schedule on the right.
    /// <paramref name="body"/> is the detail area.</summary>
    private void DrawCalendarTab(DrawingContext context, NotchHost host, Rect body, double scale, AppLanguage language)
    {
        var frame = Page(body, scale);
        var culture = CalendarCulture(language);
        var gutter = 16 * scale;
        // The month column takes at most 200 units or 46% of the frame, whichever is smaller.
        var monthWidth = Math.Min(200 * scale, frame.Width * 0.46);
        var monthArea = new Rect(frame.X, frame.Y, monthWidth, frame.Height);
        // The schedule gets what remains after the gutter, floored at 0 on narrow frames.
        var scheduleArea = new Rect(monthArea.Right + gutter, frame.Y, Math.Max(0, frame.Right - monthArea.Right - gutter), frame.Height);
        // The one-unit hairline sits in the middle of the gutter.
        context.DrawRectangle(NotchPalette.Hairline, null, new Rect(monthArea.Right + gutter / 2, frame.Y, 1, frame.Height));
        DrawMiniMonth(context, host, monthArea, culture, scale);
        DrawDaySchedule(context, host, scheduleArea, culture, scale, language);
    }

    /// <summary>The month's title with back and forward chevrons, the weekday initials, and the grid of its weeks.</summary>
    private void DrawMiniMonth(DrawingContext context, NotchHost host, Rect area, CultureInfo culture, double s)
    {
        var days = host.Days;
        // `calendarMonth`, when set, overrides the selected day's month. Both are normalised to
        // the 1st.
        var month = calendarMonth is { } shown ? new DateOnly(shown.Year, shown.Month, 1)
            : new DateOnly(days.Selected.Year, days.Selected.Month, 1);
        var header = 22 * s;
        var title = Text(Capitalise(month.ToDateTime(TimeOnly.MinValue).ToString("MMMM yyyy", culture), culture),
            13 * s, NotchPalette.InkBrush, weight: FontWeight.SemiBold);
        context.DrawText(title, new Point(area.X, area.Y + (header - title.Height) / 2));
        var chevron = 18 * s;
        // The forward chevron sits at the right edge, and the back chevron sits 2s to its left.
        var next = new Rect(area.Right - chevron, area.Y + (header - chevron) / 2, chevron, chevron);
        var previous = new Rect(next.X - chevron - 2 * s, next.Y, chevron, chevron);
        // `month` is always day 1, so `AddMonths` never needs to clamp an end-of-month day.
        DrawChevron(context, previous, "cal:prev", back: true, s, () => calendarMonth = month.AddMonths(-1));
        DrawChevron(context, next, "cal:next", back: false, s, () => calendarMonth = month.AddMonths(1));
        var cell = area.Width / 7;
        var weekTop = area.Y + header + 4 * s;
        for (var day = 0; day < 7; day++)
        {
            // `DayNames` starts at Sunday, so the initials are Sunday-first in every culture,
            // matching the `DayOfWeek` offset used for the grid.
            var name = Text(culture.DateTimeFormat.DayNames[day][..1].ToUpper(culture), 9 * s,
                NotchPalette.Dim, weight: FontWeight.SemiBold);
            context.DrawText(name, new Point(area.X + day * cell + (cell - name.Width) / 2, weekTop));
        }

        // `DayOfWeek` counts from Sunday as 0, which is how many leading days come from the
        // previous month.
        var offset = (int)month.DayOfWeek;
        // Rounds up to whole weeks: a 31-day month starting on Saturday gives (6 + 31 + 6) / 7 = 6
        // rows.
        var weeks = (offset + DateTime.DaysInMonth(month.Year, month.Month) + 6) / 7;
        var first = month.AddDays(-offset);
        // Requests day data for every visible cell, including the spill days of the neighbouring
        // months.
        days.Ensure(first, first.AddDays(weeks * 7 - 1));
        // 12s is reserved for the weekday initials, plus a 4s gap.
        var gridTop = weekTop + 12 * s + 4 * s;
        // Rows are never taller than a column is wide and are shrunk to fit the remaining height.
        var rowHeight = Math.Max(0, Math.Min(cell, (area.Bottom - gridTop) / weeks));
        var numberDiameter = Math.Min(Math.Min(cell, rowHeight), 26 * s) - 3 * s;
        for (var i = 0; i < weeks * 7; i++)
        {
            var date = first.AddDays(i);
            // `i % 7` gives the column and `i / 7` the row.
            var square = new Rect(area.X + (i % 7) * cell, gridTop + (i / 7) * rowHeight, cell, rowHeight);
            DrawMonthDay(context, days, square, date, month, numberDiameter, s);
        }
    }

    /// <summary>One day of the mini month: its number in a circle - filled for the selected day, ringed for today, dimmed
    /// outside the month - and a small dot under days with events. Clicking selects the day and returns to its month.
    /// <paramref name="diameter"/> is the circle's size, fitted to the rows by the caller.</summary>
    private void DrawMonthDay(DrawingContext context, DayCenter days, Rect cell, DateOnly date, DateOnly month, double diameter, double s)
    {
        // The invariant `yyyyMMdd` form gives each date the same key every frame, whatever the
        // culture.
        var key = "cal:day:" + date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        var inMonth = date.Month == month.Month && date.Year == month.Year;
        var selected = date == days.Selected;
        var isToday = date == days.Today;
        var radius = diameter / 2;
        var circle = new Point(cell.Center.X, cell.Center.Y - 1.5 * s);
        var ring = new Rect(circle.X - radius, circle.Y - radius, diameter, diameter);
        // Clearing `calendarMonth` makes the grid follow the selected day, even when it is a spill
        // day from another month.
        Button(cell, key, () =>
        {
            calendarMonth = null;
            days.Select(date);
        });
        var hover = Hover(key);
        var selection = Motion.Value(key + "\u0001sel", selected ? 1 : 0, NotchMotion.Tab);
        using (PushPress(context, ring, key, 0.9))
        {
            // The hover fill fades out as the selection fill takes over; near-zero values skip
            // drawing.
            if (hover > 0.004 && selection < 0.996)
            {
                using var _fill = context.PushOpacity(hover * (1 - selection));
                context.DrawEllipse(NotchPalette.Chip, null, circle, radius, radius);
            }

            if (selection > 0.004)
            {
                using var _sel = context.PushOpacity(Math.Min(1, selection));
                context.DrawEllipse(NotchPalette.InkBrush, null, circle, radius, radius);
            }

            // Today gets a ring only when it is not selected, inset by half the stroke so it stays
            // inside the circle.
            if (isToday && !selected)
                context.DrawEllipse(null, new Pen(NotchPalette.Focus, 1.2 * s), circle, radius - 0.6 * s, radius - 0.6 * s);
            // Text colour is chosen in order: black on the selected fill, then the focus colour
            // for today, then ink in the month and faint outside it.
            IBrush brush = selected ? Brushes.Black : isToday ? NotchPalette.Focus : inMonth ? NotchPalette.InkBrush : NotchPalette.Faint;
            var glyph = Text(date.Day.ToString(CultureInfo.InvariantCulture), 11 * s, brush, weight: FontWeight.Medium);
            context.DrawText(glyph, new Point(circle.X - glyph.Width / 2, circle.Y - glyph.Height / 2));
        }

        // Event dots are drawn only for days inside the shown month.
        if (inMonth && days.HasEvents(date))
            context.DrawEllipse(NotchPalette.Dim, null, new Point(cell.Center.X, cell.Bottom - 3 * s), 1.6 * s, 1.6 * s);
    }

    /// <summary>A chevron on a round hover chip, pointing back or forward.</summary>
    private void DrawChevron(DrawingContext context, Rect box, string key, bool back, double s, System.Action run)
    {
        // The button is registered before `Hover` is read, so the chip reflects this frame's hit
        // area.
        Button(box, key, run);
        var hover = Hover(key);
        using var _ = PushPress(context, box, key, 0.86);
        if (hover > 0.004)
            using (context.PushOpacity(hover)) context.DrawEllipse(NotchPalette.Chip, null, box.Center, box.Width / 2, box.Height / 2);
        var wing = 3.2 * s;
        var stroke = new Pen(NotchPalette.InkBrush, 1.6 * s) { LineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round };
        var centre = box.Center;
        var direction = back ? -1 : 1;
        // The tip sits half a wing toward `direction`, and both arms run back to the centre's x at
        // ±wing vertically.
        var point = new Point(centre.X + direction * wing / 2, centre.Y);
        context.DrawLine(stroke, new Point(point.X - direction * wing / 2, centre.Y - wing), point);
        context.DrawLine(stroke, point, new Point(point.X - direction * wing / 2, centre.Y + wing));
    }

    /// <summary>
    /// Draws the selected day's header and then, in order of precedence, the access card, the empty
    /// state, or as many event rows as fit.
    /// </summary>
    private void DrawDaySchedule(DrawingContext context, NotchHost host, Rect area, CultureInfo culture, double s, AppLanguage language)
    {
        var days = host.Days;
        // The header pattern depends on the language; the day and month names come from the
        // culture.
        var header = Text(Capitalise(days.Selected.ToDateTime(TimeOnly.MinValue)
            .ToString(Melrotro.Core.Localization.Copy.Text("dddd, d 'de' MMMM", "dddd, MMMM d", language), culture), culture), 12 * s, NotchPalette.Dim, weight: FontWeight.SemiBold);
        context.DrawText(header, area.TopLeft);
        var listTop = area.Y + header.Height + 8 * s;
        var listArea = new Rect(area.X, listTop, area.Width, Math.Max(0, area.Bottom - listTop));
        // When calendar access is denied, the access card replaces the list entirely.
        if (days.Denied)
        {
            DrawCalendarAccessCard(context, listArea, s, language);
            return;
        }

        var events = days.SelectedEvents;
        if (events.Count == 0)
        {
            DrawEmptyState(context, listArea, IslandIcons.Sun, Melrotro.Core.Localization.Copy.Text("Nada agendado", "Nothing scheduled", language), s, "cal:empty");
            return;
        }

        var rowHeight = 38 * s;
        var y = listArea.Y;
        foreach (var calendarEvent in events)
        {
            // Rows stop once the next one would pass the bottom, with half a unit of tolerance;
            // later events are not drawn.
            if (y + rowHeight > listArea.Bottom + 0.5) break;
            var row = new Rect(listArea.X, y, listArea.Width, rowHeight);
            var key = "cal:ev:" + calendarEvent.Id;
            var emphasis = Hover(key);
            // Hover emphasis is read for this event's key and passed with the row into `Present`.
            Present(context, key, (c, progress) => DrawEventRow(c, host, row, calendarEvent, progress, emphasis, culture, s, language));
            y += rowHeight + 2 * s;
        }
    }
}
