using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Melrotro.Core.Geometry;
using System.Globalization;
using Melrotro.Core.Island;
using Melrotro.Core.Motion;
using Melrotro.Core.Settings;
using Avalonia.Controls.Shapes;
using Melrotro.Core.Localization;

namespace Melrotro.App.Notch;

internal sealed partial class NotchCanvas : Control
{
	/// <summary>
	/// Chooses the painter for one home column. The guarded Media case comes first, so the plain
	/// Media case only sees a null NowPlaying. A widget value with no case draws nothing.
	/// </summary>
	private void DrawHomeWidget(DrawingContext context, NotchHost host, HomeWidget widget, Rect column, double scale, AppLanguage language)
	{
		switch (widget)
		{
			case HomeWidget.Media when host.NowPlaying is { } now:
				DrawCompactPlayer(context, column, now, scale);
				break;
			case HomeWidget.Media:
				DrawNothingPlaying(context, column, scale, language);
				break;
			case HomeWidget.Todos:
				DrawTodos(context, host, column, scale);
				break;
			case HomeWidget.Calendar:
				DrawHomeCalendar(context, host, column, scale, language);
				break;
			case HomeWidget.Mirror:
				DrawHomeMirror(context, host, column, scale, language);
				break;
			case HomeWidget.Notes:
				DrawHomeNotes(context, host, column, scale);
				break;
			case HomeWidget.Timer:
				DrawHomeTimer(context, host, column, scale, language);
				break;
			case HomeWidget.Shortcuts:
				DrawHomeShortcuts(context, host, column, scale, language);
				break;
		}
	}

	private void DrawCompactPlayer(DrawingContext context, Rect column, NowPlaying now, double scale)
	{
		var transport = 28.0 * scale;
		// The art is never smaller than transport + 8 and never larger than 78, all times scale.
		// With scale 1 and a column 100 high: max(36, 100 - 28 - 10 = 62) = 62, which is under 78,
		// so art is 62. A column 200 high caps at 78; a column 50 high rises to 36.
		var art = Math.Min(78.0 * scale, Math.Max(transport + 8.0 * scale, column.Height - transport - 10.0 * scale));
		var block = art + 10.0 * scale + transport;
		// Centres the art, gap and scrubber block vertically. When the block is taller than the
		// column, top clamps to the column's top and the block runs past the bottom.
		var top = column.Y + Math.Max(0, (column.Height - block) / 2);
		// The cover eases to 92% of the art size while paused, and the offsets below keep it
		// centred in the art square as it shrinks.
		var coverSize = art * Motion.Value("media:cover", now.Playing ? 1.0 : 0.92, NotchMotion.Peek);
		var area = new Rect(column.X + (art - coverSize) / 2, top + (art - coverSize) / 2, coverSize, coverSize);
		DrawCover(context, area, now, 20.0 * scale);

		var textLeft = column.X + art + 12.0 * scale;
		var textWidth = Math.Max(0, column.Right - textLeft);
		var identity = $"media:track:{now.Title}\u0001{now.Artist}";
		var enter = Math.Clamp(Enter(identity), 0.0, 1.0);

		var title = Text(now.Title, 14.0 * scale, NotchPalette.InkBrush, bold: true);
		title.MaxTextWidth = textWidth;
		// A height cap of 2.4 times the font size allows about two lines of title before the
		// ellipsis.
		title.MaxTextHeight = 14.0 * scale * 2.4;
		title.Trimming = TextTrimming.CharacterEllipsis;
		var y = top;
		// The same entrance progress drives both the fade and a scale about the title's
		// left-middle point.
		using (context.PushOpacity(enter))
		using (context.PushTransform(About(new Point(textLeft, top + title.Height / 2.0), Bloom(enter, 0.9).Item1)))
		{
			context.DrawText(title, new Point(textLeft, top));
			y += title.Height + 2.0 * scale;
			if (!string.IsNullOrWhiteSpace(now.Artist))
			{
				var artist = Text(now.Artist, 11.0 * scale, NotchPalette.Dim, weight: FontWeight.Medium);
				artist.MaxTextWidth = textWidth;
				artist.MaxLineCount = 1;
				artist.Trimming = TextTrimming.CharacterEllipsis;
				context.DrawText(artist, new Point(textLeft, y));
				y += artist.Height + 2.0 * scale;
			}
		}

		// The transport row follows whatever text was drawn, so it sits higher when the artist is
		// blank. The buttons are 28, 32 and 28 wide and placed edge to edge at offsets 0, 28 and
		// 60.
		var transportY = y + 2.0 * scale;
		var x = textLeft - 7.0 * scale;
		DrawTransport(context, x, transportY, 28.0 * scale, IslandIcons.Backward, 13.0 * scale, Chrome.Previous);
		DrawTransport(context, x + 28.0 * scale, transportY, 32.0 * scale, now.Playing ? IslandIcons.Pause : IslandIcons.Play, 16.0 * scale, Chrome.Toggle);
		DrawTransport(context, x + 60.0 * scale, transportY, 28.0 * scale, IslandIcons.Forward, 13.0 * scale, Chrome.Next);

		// The scrubber spans the whole column width just below the art square, using the same top
		// + art + 10 offset as the block height above.
		DrawScrubber(context, new Rect(column.X, top + art + 10.0 * scale, column.Width, transport), now, scale);
	}

	private void DrawTransport(DrawingContext context, double x, double y, double diameter, SymbolMark mark, double size, Chrome kind)
	{
		var box = new Rect(x, y, diameter, diameter);
		// The zone key names the button kind, so each button keeps its own hover and press state.
		var zone = Zone(box, $"transport:{kind}");
		var hot = Hover(zone);
		using (PushPress(context, box, zone, 0.86))
		{
			// A hover highlight this faint is skipped rather than drawn at near-zero opacity.
			if (hot > 0.004)
			{
				using (context.PushOpacity(hot))
				{
					context.DrawRectangle(NotchPalette.Chip, null, box, diameter / 2, diameter / 2);
				}
			}

			// The icon rests at 0.82 opacity and reaches full opacity when fully hovered.
			using (context.PushOpacity(0.82 + 0.18 * hot))
			{
				IslandIcons.Draw(context, mark, size, NotchPalette.InkBrush, box, true, IslandIcons.StrokeWeight);
			}
		}

		// The hit rectangle is recorded after drawing, so a button is only clickable in frames
		// where it was painted.
		chromeHits.Add((box, kind));
	}

	private static void DrawCover(DrawingContext context, Rect art, NowPlaying now, double radius)
	{
		// The bitmap is drawn only when artwork bytes exist and CoverArt.For returns an image.
		// Otherwise a chip with a music note sized at 30% of the width takes its place.
		if (now.Artwork is { Length: > 0 }
			&& CoverArt.For(now.Artwork) is { } bitmap)
		{
			using (context.PushClip(new RoundedRect(art, radius)))
			{
				context.DrawImage(bitmap, art);
			}

			return;
		}

		context.DrawRectangle(NotchPalette.Chip, null, art, radius, radius);
		IslandIcons.Draw(context, IslandIcons.MusicNote, art.Width * 0.3, NotchPalette.Dim, art, true, IslandIcons.StrokeWeight);
	}

	/// The scrubber is the slider the drag gesture steers. A live drag outranks the source;
	/// after release it holds the released position until the hold expires. Below the
	/// transport, captioned by its own elapsed/duration at opposite ends of the track.
	private void DrawScrubber(DrawingContext context, Rect area, NowPlaying now, double scale)
	{
		// With a Duration of 1 or less the position is unknown, so the bar shows empty.
		var fraction = now.Duration > 1 ? Math.Clamp(now.Elapsed() / now.Duration, 0.0, 1.0) : 0.0;
		// A held drag value outranks the playback position for this frame.
		if (scrubbing is { } frozen)
		{
			fraction = frozen;
			// A MinValue hold marks a drag still in progress, which never expires here. Once a set
			// hold has passed, the frozen value is still shown this frame and the source takes
			// over on the next.
			if (scrubHoldUntil > DateTime.MinValue && DateTime.UtcNow >= scrubHoldUntil)
			{
				scrubbing = null;
				scrubHoldUntil = DateTime.MinValue;
			}
		}

		var strip = new Rect(area.X, area.Y, area.Width, 10.0 * scale);
		var key = Zone(strip, "media:scrubber");

		// The stem, 5pt resting, swelling to 7 under a hovering pointer or a live drag.
		var swell = Motion.Value($"{key}\u0001t", hovered == key || scrubbing is not null ? 1.0 : 0.0, NotchMotion.Press);
		// The stem is 5 units thick at rest and 7 when swell is 1, all times scale.
		var thickness = (5.0 + 2.0 * swell) * scale;
		// The track is centred vertically inside the 10-unit hit strip, so the strip stays fixed
		// while the track grows.
		var track = new Rect(area.X, area.Y + (10.0 * scale - thickness) / 2, area.Width, thickness);
		context.DrawRectangle(NotchPalette.Chip, null, track, track.Height / 2, track.Height / 2);
		if (fraction > 0)
		{
			// The fill is at least as wide as the track is thick, so a tiny fraction still shows a
			// round dot.
			var fill = new Rect(track.X, track.Y, Math.Max(thickness, track.Width * fraction), track.Height);
			using (context.PushOpacity(0.8 + 0.2 * swell))
			{
				context.DrawRectangle(NotchPalette.InkBrush, null, fill, track.Height / 2, track.Height / 2);
			}
		}

		// With no usable duration, scrubberTrack is null and there is nothing to seek on.
		scrubberTrack = now.Duration > 1 ? strip : null;
		// The elapsed label follows fraction × Duration, so it tracks a drag. Without a duration
		// it falls back to the raw elapsed time.
		var elapsed = Text(NowPlaying.Clock(now.Duration > 1 ? fraction * now.Duration : now.Elapsed()), 9.0 * scale, NotchPalette.Dim, weight: FontWeight.Medium);
		context.DrawText(elapsed, new Point(area.X, track.Bottom + 4.0 * scale));
		if (now.Duration > 1)
		{
			var total = Text(NowPlaying.Clock(now.Duration), 9.0 * scale, NotchPalette.Dim, weight: FontWeight.Medium);
			context.DrawText(total, new Point(area.Right - total.Width, track.Bottom + 4.0 * scale));
		}
	}

	private static void DrawNothingPlaying(DrawingContext context, Rect column, double scale, AppLanguage language)
	{
		var title = Text(Copy.Text("Nada tocando", "Nothing playing", language), 13.0 * scale, NotchPalette.InkBrush, bold: true);
		var caption = Text(Copy.Text("Abra o Spotify", "Open Spotify", language), 11.0 * scale, NotchPalette.Dim, weight: FontWeight.Medium);
		var glyph = 40.0 * scale;
		var block = glyph + 8.0 * scale + title.Height + 6.0 * scale + caption.Height;
		// The glyph, title and caption are stacked as one block, centred both ways in the column,
		// and clamped to the top when the column is too short.
		var y = column.Y + Math.Max(0, (column.Height - block) / 2);
		var art = new Rect(column.X + (column.Width - glyph) / 2, y, glyph, glyph);
		context.DrawRectangle(NotchPalette.Chip, null, art, 10.0 * scale, 10.0 * scale);
		IslandIcons.Draw(context, IslandIcons.MusicNote, glyph * 0.5, NotchPalette.Dim, art, true, IslandIcons.StrokeWeight);

		y += glyph + 8.0 * scale;
		context.DrawText(title, new Point(column.X + (column.Width - title.Width) / 2, y));
		context.DrawText(caption, new Point(column.X + (column.Width - caption.Width) / 2, y + title.Height + 6.0 * scale));
	}

	private void DrawTodos(DrawingContext context, NotchHost host, Rect column, double scale)
	{
		var composer = new Rect(column.X, column.Y, column.Width, 30.0 * scale);
		context.DrawRectangle(NotchPalette.Field, null, composer, 9 * scale, 9 * scale);
		todoComposer = composer;
		Composer = new ComposerSpec(composer, 12.0 * scale, 9.0 * scale, 10.0 * scale, Copy.Text("Nova tarefa…", "New task…", host.Settings.Appearance.Language));
		var y = composer.Bottom + 8.0 * scale;
		var rowHeight = 24.0 * scale;
		var rowGap = 2.0 * scale;
		// The settings for showing completed tasks and for archiving them after a number of days
		// decide which items come back.
		foreach (var item in host.Todos.Visible(host.Settings.Island.ShowCompletedTodos, host.Settings.Island.ArchiveCompletedAfterDays))
		{
			// Drawing stops at the first row that would cross the column bottom, with 0.5 of
			// slack. Later items are neither drawn nor given hit rectangles.
			if (y + rowHeight > column.Bottom + 0.5)
			{
				return;
			}

			var row = new Rect(column.X, y, column.Width, rowHeight);
			DrawHomeTodoRow(context, row, item, scale);
			// Each drawn row's rectangle is paired with the item's Id for hit testing.
			todoHits.Add((row, item.Id));
			y += rowHeight + rowGap;
		}
	}

	/// One task: an open ring that fills with a check as it completes, and a title
	/// with the strikethrough a completion earns.
	private void DrawHomeTodoRow(DrawingContext context, Rect row, TodoItem item, double scale)
	{
		var zone = Zone(row, $"home:todo:{item.Id}");
		var hot = Hover(zone);
		if (hot > 0.004)
		{
			using (context.PushOpacity(hot))
			{
				context.DrawRectangle(NotchPalette.Field, null, row, 7 * scale, 7 * scale);
			}
		}

		var diameter = 12.0 * scale;
		var center = new Point(row.X + 4.0 * scale + diameter / 2, row.Y + row.Height / 2);
		var radius = diameter / 2;
		var done = Motion.Value($"{zone}\u0001d", item.Done ? 1.0 : 0.0, NotchMotion.Peek);
		var ring = new Pen(NotchPalette.Dim, Math.Max(1.0, 1.15 * scale));
		// The radius shrinks by half the pen width, so the stroked ring stays inside the 12-unit
		// diameter.
		context.DrawEllipse(null, ring, center, radius - ring.Thickness / 2, radius - ring.Thickness / 2);
		if (done > 0.004)
		{
			using (context.PushOpacity(Math.Min(1.0, done)))
			using (context.PushTransform(About(center, Math.Clamp(done, 0.2, 1.0))))
			{
				context.DrawEllipse(NotchPalette.Focus, null, center, radius, radius);
				IslandIcons.Draw(context, IslandIcons.Checkmark, diameter * 0.62, Brushes.Black, new Rect(center.X - radius, center.Y - radius, diameter, diameter), false, 2.8);
			}
		}

		var title = Text(item.Title, 12.0 * scale, item.Done ? NotchPalette.Dim : NotchPalette.InkBrush, weight: FontWeight.Medium);
		// The text width leaves room for the ring and 18 units of padding.
		title.MaxTextWidth = Math.Max(0, row.Width - diameter - 18.0 * scale);
		title.MaxLineCount = 1;
		title.Trimming = TextTrimming.CharacterEllipsis;
		var at = new Point(center.X + radius + 6.0 * scale, row.Y + (row.Height - title.Height) / 2);
		context.DrawText(title, at);
		if (item.Done)
		{
			// The strike line sits at 55% of the text height and spans the measured text width.
			var middle = at.Y + title.Height * 0.55;
			context.DrawLine(new Pen(NotchPalette.Dim, Math.Max(1.0, scale)), new Point(at.X, middle), new Point(at.X + title.Width, middle));
		}
	}

	private static void DrawCheck(DrawingContext context, Point center, double radius, IBrush brush)
	{
		// The stroke width is 0.38 of the radius, never under 1.1, with round caps so the
		// three-point tick has soft ends.
		var pen = new Pen(brush, Math.Max(1.1, radius * 0.38), lineCap: PenLineCap.Round, lineJoin: PenLineJoin.Round);
		var geometry = new StreamGeometry();
		using (var sink = geometry.Open())
		{
			sink.BeginFigure(new Point(center.X - radius * 0.85, center.Y), false);
			sink.LineTo(new Point(center.X - radius * 0.2, center.Y + radius * 0.62));
			sink.LineTo(new Point(center.X + radius, center.Y - radius * 0.78));
			sink.EndFigure(false);
		}

		context.DrawGeometry(null, pen, geometry);
	}

	private static double TabRowWidth(IReadOnlyList<IslandTab> tabs, IslandTab selected, TabLabels labels, AppLanguage language, double fit)
	{
		var total = 0.0;
		foreach (var tab in tabs)
		{
			// A tab shows its label when labels is All, or when it is Selected and this tab is the
			// selected one.
			var showLabel = labels is TabLabels.All || (labels is TabLabels.Selected && tab == selected);
			total += PillWidth(tab, showLabel, language, fit) + 2.0 * fit;
		}

		// A 2·fit gap follows every pill, and the trailing one is removed. Pills of 50 and 60 at
		// fit 1 give 50+2+60+2−2 = 112. An empty list gives 0.
		return Math.Max(0, total - 2.0 * fit);
	}

	private static double PillWidth(IslandTab tab, bool showLabel, AppLanguage language, double fit)
	{
		var width = TabIconExtent(fit);
		if (showLabel)
		{
			// The label width is measured at 13·fit in the same bold face the tab draws with, so
			// the width matches the painted text.
			width += 4.0 + Text(tab.Title(language), 13.0 * fit, NotchPalette.InkBrush, bold: true).Width;
		}

		return width + (showLabel ? 20d : 16d) * fit;
	}

	/// <summary>
	/// Icons stop growing once fit passes TabIconsFit.
	/// </summary>
	private static double TabIconExtent(double fit) => 18.0 * Math.Min(fit, TabIconsFit);

	private static void Centered(DrawingContext context, Rect area, string message, double size, IBrush brush)
	{
		var text = Text(message, size, brush);
		context.DrawText(text, new Point(area.X + (area.Width - text.Width) / 2.0, area.Y + (area.Height - text.Height) / 2.0));
	}

	/// <summary>
	/// An explicit weight wins over bold; bold alone means SemiBold.
	/// </summary>
	private static FormattedText Text(string text, double size, IBrush brush, bool bold = false, FontWeight? weight = null)
	{
		return new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
			new Typeface(UiFace, weight: weight ?? (bold ? FontWeight.SemiBold : FontWeight.Normal)), size, brush);
	}

	/// A caller-chosen face instead of the UI one.
	private static FormattedText Face(string text, double size, IBrush brush, Typeface face)
	{
		return new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, face, size, brush);
	}

	/// `fraction` of the circumference, clockwise from twelve, as a Avalonia geometry.
	private static StreamGeometry Arc(Point center, double radius, double fraction)
	{
		var geometry = new StreamGeometry();
		using var context = geometry.Open();
		var sweep = Math.Min(fraction, 0.9999); // a full lap has no arc to draw
		var start = new Point(center.X, center.Y - radius);
		// Cos and Sin count from three o'clock, so π/2 is taken off to start at twelve. A fraction
		// of 0.25 gives angle 0, which ends at three o'clock.
		var angle = sweep * 2 * Math.PI - Math.PI / 2;
		var end = new Point(center.X + radius * Math.Cos(angle), center.Y + radius * Math.Sin(angle));
		context.BeginFigure(start, false);
		// The large-arc flag is needed past half a turn; otherwise the renderer would take the
		// shorter way round.
		context.ArcTo(end, new Size(radius, radius), 0, sweep > 0.5, SweepDirection.Clockwise);
		context.EndFigure(false);
		return geometry;
	}

	private static StreamGeometry Geometry(IReadOnlyList<PathCommand> path)
	{
		var geometry = new StreamGeometry();
		using var context = geometry.Open();
		var started = false;
		foreach (var command in path)
		{
			switch (command)
			{
				// A MoveTo closes any figure still open before starting a new filled one.
				case PathCommand.MoveTo move:
					if (started)
					{
						context.EndFigure(true);
					}

					context.BeginFigure(P(move.Point), true);
					started = true;
					break;
				case PathCommand.LineTo line:
					context.LineTo(P(line.Point), true);
					break;
				case PathCommand.QuadTo quad:
					context.QuadraticBezierTo(P(quad.Control), P(quad.Point), true);
					break;
				case PathCommand.ArcTo arc:
					// Arcs use equal radii and always the small-arc choice; only the direction
					// comes from the command.
					context.ArcTo(P(arc.Point), new Size(arc.Radius, arc.Radius), 0, false, arc.Clockwise ? SweepDirection.Clockwise : SweepDirection.CounterClockwise, true);
					break;
				case PathCommand.Close:
					context.EndFigure(true);
					started = false;
					break;
			}
		}

		// A path that ends without Close still has its last figure closed.
		if (started)
		{
			context.EndFigure(true);
		}

		return geometry;
	}

	private static Point P(PointD point) => new(point.X, point.Y);

	/// The calendar on the home surface: a strip of days with the selected one set
	/// against a plate, and below it the selected day's events.
	private void DrawHomeCalendar(DrawingContext context, NotchHost host, Rect column, double s, AppLanguage language)
	{
		var culture = CalendarCulture(language);
		var days = host.Days;
		var selected = days.Selected;
		var today = days.Today;
		// The scale, strip and cells are kept in fields for use after this paint returns.
		homeScale = s;
		var headerHeight = 20.0 * s;

		var header = Text(Capitalise(selected.ToDateTime(TimeOnly.MinValue).ToString("MMMM", culture), culture), 13 * s, NotchPalette.InkBrush, weight: FontWeight.SemiBold);
		context.DrawText(header, new Point(column.X, column.Y + (headerHeight - header.Height) / 2));
		// The 20pt glyph opens the calendar tab.
		var openGlyph = new Rect(column.Right - 20.0 * s, column.Y, 20.0 * s, headerHeight);
		// The header glyph registers a button that switches to the Calendar tab.
		var openZone = Button(openGlyph, "home:cal:open", () => host.State.SelectTab(IslandTab.Calendar, host.Settings.Island.Tabs));
		DrawHomeIconButton(context, openGlyph, openZone, IslandIcons.Calendar, 10 * s);

		var strip = new Rect(column.X, column.Y + headerHeight + 6 * s, column.Width, 42.0 * s);
		homeStrip = strip;
		// homeCells is rebuilt each frame with only the cells that were on screen.
		homeCells.Clear();
		var cell = HomeCellWidth * s;
		// The window spans at least 7 days before and 14 after today, widened to 8 days either
		// side of the selection. With today at N and the selection at N+20: start min(N−7, N+12) =
		// N−7, end max(N+14, N+28) = N+28.
		var start = DateOnly.FromDayNumber(Math.Min(today.DayNumber - 7, selected.DayNumber - 8));
		var end = DateOnly.FromDayNumber(Math.Max(today.DayNumber + 14, selected.DayNumber + 8));
		// The store is asked for the whole window the strip can show rather than the
		// week it happens to centre on this frame.
		days.Ensure(start, end);

		var focusAt = Motion.Value("home:cal:at", (selected.DayNumber - today.DayNumber) * cell, NotchMotion.Tab);
		// The raw drag is damped to 60% and eased under the same motion as the focus.
		var drag = Motion.Value("home:cal:drag", homeDragRaw * 0.6, NotchMotion.Tab);
		var center = strip.X + strip.Width / 2;

		using (context.PushClip(strip))
		{
			for (var day = start.DayNumber; day <= end.DayNumber; day++)
			{
				// Cells sit on an axis anchored at today; subtracting the animated focus offset
				// slides the selected day to the centre, and the damped drag adds on top. With a
				// 30pt cell and selection two days ahead, focusAt settles at 60 and the selected
				// cell is centred.
				var x = center - cell / 2 + (day - today.DayNumber) * cell - focusAt + drag;
				// Cells wholly outside the strip are skipped; partly visible ones are drawn and
				// clipped.
				if (x + cell < strip.X || x > strip.Right)
				{
					continue;
				}

				var date = DateOnly.FromDayNumber(day);
				var box = new Rect(x, strip.Y, cell, strip.Height);
				homeCells.Add((box, date));
				DrawHomeDay(context, days, box, strip, date, s, culture);
			}
		}

		var events = new Rect(column.X, strip.Bottom + 8 * s, column.Width, Math.Max(0, column.Bottom - (strip.Bottom + 8 * s)));
		DrawHomeEvents(context, host, events, s, culture, language);
	}

	private void DrawHomeDay(DrawingContext context, DayCenter days, Rect box, Rect strip, DateOnly date, double s, CultureInfo culture)
	{
		// The date in invariant yyyyMMdd form gives each day its own selection animation.
		var zone = $"home:cal:{date.ToString("yyyyMMdd", CultureInfo.InvariantCulture)}";
		var selected = date == days.Selected;
		var today = date == days.Today;
		var focus = Math.Clamp(
			Motion.Value($"{zone}\u0001sel", selected ? 1.0 : 0.0, NotchMotion.Tab),
			0.0,
			1.0);
		// Days fade out as they near either edge of the strip.
		var edgeFade = Math.Clamp(Math.Min(box.Center.X - strip.X, strip.Right - box.Center.X) / 22.0 / s, 0.0, 1.0);
		// The selected number is black so it reads on the ink-coloured plate. Today takes the
		// focus colour.
		var number = selected ? (IBrush)Brushes.Black : today ? NotchPalette.Focus : NotchPalette.InkBrush;
		using (context.PushOpacity(edgeFade))
		{
			if (focus > 0.004)
			{
				// The plate is 2·s narrower than the cell and 40·s tall, set at the top of the
				// 42·s strip. It scales from 0.6 to 1 as focus rises.
				var plate = new Rect(box.Center.X - (box.Width - 2 * s) / 2, box.Y, box.Width - 2 * s, 40 * s);
				using (context.PushOpacity(focus))
				using (context.PushTransform(About(plate.Center, 0.6 + 0.4 * focus)))
				{
					context.DrawRectangle(NotchPalette.InkBrush, null, plate, 10 * s, 10 * s);
				}
			}

			// The weekday is the first letter of the culture's day name, upper-cased in that
			// culture.
			var weekday = Text(culture.DateTimeFormat.DayNames[(int)date.DayOfWeek][..1].ToUpper(culture), 9 * s, new SolidColorBrush(NotchPalette.Ink, selected ? 0.6 : 0.4), weight: FontWeight.SemiBold);
			var day = Text(date.Day.ToString(CultureInfo.InvariantCulture), 13 * s, number, weight: FontWeight.SemiBold);
			var stack = weekday.Height + 2 * s + day.Height;
			var top = box.Y + (box.Height - stack) / 2;
			context.DrawText(weekday, new Point(box.Center.X - weekday.Width / 2, top));
			context.DrawText(day, new Point(box.Center.X - day.Width / 2, top + weekday.Height + 2 * s));
		}
	}
}
