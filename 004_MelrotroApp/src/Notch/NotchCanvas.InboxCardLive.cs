/*
 * Paints the island's live content and handles wheel scrolling of the inbox list. DrawInboxCard
 * draws one inbox entry. It registers the card and, once hovered, a close button under keys built
 * from the card key. Hover therefore stays on while the pointer moves onto that button, and the
 * button removes the item through the inbox. DrawClosedLive reads the host's settings and active
 * live activity and picks a layout: a notice card, a stacked vertical layout, or a leading mark
 * and trailing reading in the two wings. DrawLeading and DrawTrailing then pick their graphic or
 * text per LiveKind case. WheelInbox shares the inboxList, inboxMaxScroll and inboxOffset fields
 * with the inbox drawing and only reads the first two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Melrotro.Core.Activity;
using Melrotro.Core.Geometry;
using Melrotro.Core.Island;
using Melrotro.Core.Localization;
using Melrotro.Core.Motion;
using Melrotro.Core.Settings;
using Melrotro.Core.Usage;

namespace Melrotro.App.Notch;

/// <summary>The island itself: one Control that paints the notch and every piece of content.</summary>
internal sealed partial class NotchCanvas : Control
{
    private void DrawInboxCard(DrawingContext context, InboxCenter inbox, InboxItem item, Rect card, string key, double progress, double s, AppLanguage language)
    {
        // Progress is clamped to 0..1 before Bloom, so spring overshoot never reaches Bloom. The
        // card's fade and its scale both come from the one result.
        var bloom = Bloom(Math.Clamp(progress, 0, 1), 0.92);
        var shown = bloom.opacity;

        // Registering the card under key lets hovered match it. The check below also accepts key +
        // ":x", so moving onto the close button keeps the card hot instead of dropping its hover.
        Zone(card, key);
        var hot = Motion.Value(key + "\u0001c", hovered == key || hovered == key + ":x" ? 1 : 0, HoverSpring);
        using var fade = context.PushOpacity(shown);
        // Scaling about the top-centre point keeps the card's top edge fixed while it blooms, so
        // growth happens downward and sideways.
        using var _ = context.PushTransform(About(new Point(card.Center.X, card.Y), bloom.scale));
        context.DrawRectangle(new SolidColorBrush(Colors.White, 0.05 + 0.04 * hot), null, card, 16 * s, 16 * s);

        var icon = new Rect(card.X + 10 * s, card.Y + 10 * s, 30 * s, 30 * s);
        // A provider mark is used when an asset exists for the app name. Otherwise a generic
        // filled badge glyph fills the 30-unit icon slot.
        if (Controls.ProviderMarks.AssetFor(item.App, item.App) is not null)
            Controls.ProviderMarks.Draw(context, item.App, icon.Deflate(4 * s), NotchPalette.InkBrush, item.App);
        else
            IslandIcons.Draw(context, IslandIcons.Named("app.badge.fill"), 16 * s / IslandIcons.IconScale, NotchPalette.Dim, icon, filled: true);

        var left = icon.Right + 10 * s;
        // Clamped to at least 1 so very narrow cards never hand a zero or negative width to text
        // clipping.
        var width = Math.Max(1, card.Right - 10 * s - left);
        var age = Text(ActivityCopy.Ago(item.Date, DateTimeOffset.Now, language), 10 * s, NotchPalette.Faint, weight: FontWeight.Medium);
        // The age label is measured first so the source name is clipped to the width left after it
        // plus a 4-unit gap.
        var source = Clipped(item.App, 10 * s, NotchPalette.Dim, FontWeight.SemiBold, width - age.Width - 4 * s);
        var y = card.Y + 10 * s;
        context.DrawText(source, new Point(left, y));
        // The age fades out as hot rises because the close button fades into the same top-right
        // corner.
        using (context.PushOpacity(1 - hot))
            context.DrawText(age, new Point(card.Right - 10 * s - age.Width, y));

        y += source.Height + 2 * s;
        var title = Clipped(item.Title, 12 * s, NotchPalette.InkBrush, FontWeight.SemiBold, width);
        context.DrawText(title, new Point(left, y));
        y += title.Height + 2 * s;
        // The body is optional. When present it wraps to at most two lines and ends in an
        // ellipsis, using the same column width as the title.
        if (item.Body.Length > 0)
        {
            var body = Text(item.Body, 11 * s, NotchPalette.Dim);
            body.MaxTextWidth = width;
            body.MaxLineCount = 2;
            body.Trimming = TextTrimming.CharacterEllipsis;
            context.DrawText(body, new Point(left, y));
        }

        // Below 0.01 the close button is neither drawn nor registered, so an invisible button
        // can't be clicked.
        if (hot < 0.01) return;
        var button = 18 * s;
        var close = new Rect(card.Right - button - 6 * s, card.Y + 6 * s, button, button);
        // The button's key is key + ":x", which the hover check above also treats as hovering the
        // card. Its action removes the item by Id and requests a repaint so the list redraws
        // without it.
        var closeKey = Button(close, key + ":x", () => { inbox.Remove(item.Id); InvalidateVisual(); });
        using var __ = context.PushOpacity(hot);
        using var ___ = PushPress(context, close, closeKey, 0.8);
        context.DrawEllipse(new SolidColorBrush(Color.FromRgb(64, 64, 64)), null, close.Center, button / 2, button / 2);
        IslandIcons.Draw(context, IslandIcons.Close, 8 * s / IslandIcons.IconScale, NotchPalette.InkBrush, close);
    }

    private bool WheelInbox(PointerWheelEventArgs e)
    {
        // This returns false, leaving the wheel event unhandled, when there is no list area,
        // nothing to scroll, or the pointer is outside the list.
        if (inboxList is not { } list || inboxMaxScroll <= 0 || !list.Contains(e.GetPosition(this))) return false;
        var scale = Host?.Settings.Appearance.Scale ?? 1;
        // A positive Delta.Y (wheel up) lowers the offset. For example, Delta.Y = -1 at scale 1
        // moves 60 units further down, and the result is clamped to 0..inboxMaxScroll.
        inboxOffset = Math.Clamp(inboxOffset - e.Delta.Y * 60 * scale, 0, inboxMaxScroll);
        e.Handled = true;
        InvalidateVisual();
        return true;
    }

    /// <summary>The closed island's live content: a notice card, the vertical variant's art over its text,
    /// or the leading mark and trailing reading in the wings beside the notch.</summary>
    private static void DrawClosedLive(DrawingContext context, NotchHost host, RectD stage)
    {
        // With no active live activity the closed island shows nothing here.
        if (host.ActiveLive is not { } live) return;

        var appearance = host.Settings.Appearance;
        var baseW = host.NotchSize.Width;
        var vertical = appearance.Edge.IsVertical();
        var flush = appearance.NotchStyle == NotchStyle.Classic;
        // The vertical wings bloom by crossfade -- the same fade the non-mac layouts use, so the switch doesn't snap.
        var bloom = Math.Clamp((vertical ? 1.0 : Math.Clamp((stage.Width - baseW) / Math.Max(live.CapsuleExtra, 1), 0, 1)) - 0.35, 0, 1) / (1 - 0.35);
        if (bloom <= 0.01) return;

        using var _ = context.PushOpacity(bloom);
        using var clip = context.PushClip(new Rect(stage.X, stage.Y, stage.Width, stage.Height));

        // macOS: the live info lives in the wings, on either side of the notch.
        var drop = appearance.Edge == NotchEdge.Top && !flush ? 2 : 0;
        var centerY = stage.Y + drop + (stage.Height - drop) / 2;
        // Each wing's text gets half the extra capsule width less 14, but never under 44.
        // CapsuleExtra 200 gives 86.
        var textLimit = Math.Max(44, live.CapsuleExtra / 2 - 14);

        // Notices get the full card only on horizontal edges. On vertical edges they fall through
        // to the stacked layout with the default sparkles mark and a sender line.
        if (!vertical && live is LiveKind.Notice(var notifierApp, var notificationSender, var notificationBody))
        {
            // tail is the stage height beyond the capsule depth. It is cut from the bottom on a
            // Bottom edge and from the top otherwise, so the card's content sits in the
            // capsule-deep band. The glow still covers the whole stage.
            var tail = Math.Max(0, stage.Height - live.CapsuleDepth);
            var area = appearance.Edge == NotchEdge.Bottom
                ? new Rect(stage.X, stage.Y, stage.Width, stage.Height - tail)
                : new Rect(stage.X, stage.Y + tail, stage.Width, stage.Height - tail);
            DrawNoticeCard(context, new Rect(stage.X, stage.Y, stage.Width, stage.Height), area,
                notifierApp, notificationSender, notificationBody, appearance.Edge == NotchEdge.Bottom);
            return;
        }

        if (vertical)
        {
            // The vertical variant: the art catches the eye, the title below it.
            var box = LeadingSize(live);
            // The leading art is centred across the stage and ends 4 above centerY. The trailing
            // reading is centred 12 below it, with a width of the stage minus 8 but at least 20.
            var leading = new Rect(stage.X + (stage.Width - box.Width) / 2, centerY - box.Height - 4, box.Width, box.Height);
            DrawLeading(context, host, live, leading);
            DrawTrailing(context, host, live, new Point(stage.X + stage.Width / 2, centerY + 12), Math.Max(20, stage.Width - 8), centred: true);
            return;
        }

        var size = LeadingSize(live);
        double leadingX;
        double trailingX;
        if (flush)
        {
            // The classic style spreads the content to the island's own dimensions with a generous margin --
            // not locked against the sensor housing, which sits in the middle.
            leadingX = stage.X + 14;
            // Classic places both ends 14 in from the stage edges.
            trailingX = stage.MaxX - 14;
        }
        else
        {
            leadingX = stage.X + WingPadding;
            trailingX = stage.MaxX - WingPadding;
            // The text stays clear of the physical notch: it reads along the edge and wraps into several lines.
            textLimit = Math.Min(textLimit, Math.Max(20, (stage.Width - baseW) / 2 - WingPadding));
        }

        DrawLeading(context, host, live, new Rect(leadingX, centerY - size.Height / 2, size.Width, size.Height));
        // Not centred, so trailingX is the right edge the reading is aligned to.
        DrawTrailing(context, host, live, new Point(trailingX, centerY), textLimit, centred: false);
    }

    /// <summary>
    /// The inlined notification: a soft gradient tinted for the sending app, its icon,
    /// and the sender and message column.
    /// </summary>
    private static void DrawNoticeCard(DrawingContext context, Rect pill, Rect area, string app, string sender, string message, bool flipped)
    {
        // The tint is a fixed green when NotchNotices.IsWhatsApp matches the app. Otherwise it is
        // the accent colour when the accent is a solid brush, else a fixed blue.
        var tint = NotchNotices.IsWhatsApp(app)
            ? Color.FromRgb(38, 184, 92)
            : NotchPalette.Accent is ISolidColorBrush accent ? accent.Color : Color.FromRgb(59, 130, 246);

        // The gradient runs from transparent at the middle to the tint at alpha 82 on the bottom
        // edge, or the top edge when flipped.
        var glow = new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0.5, 0.5, RelativeUnit.Relative),
            EndPoint = new RelativePoint(0.5, flipped ? 0 : 1, RelativeUnit.Relative)
        };
        glow.GradientStops.Add(new GradientStop(Colors.Transparent, 0));
        glow.GradientStops.Add(new GradientStop(Color.FromArgb(82, tint.R, tint.G, tint.B), 1));
        context.DrawRectangle(glow, null, pill);

        // A 38-unit icon is vertically centred in the area, 18 in from its left edge.
        var icon = new Rect(area.X + 18, area.Center.Y - 19, 38, 38);
        if (Controls.ProviderMarks.AssetFor(app, app) is not null)
            Controls.ProviderMarks.Draw(context, app, icon.Deflate(4), NotchPalette.InkBrush, app);
        else
        {
            // With no provider asset, a rounded tile in the tint colour carries a white bell
            // instead.
            context.DrawRectangle(new SolidColorBrush(tint), null, icon, 10, 10);
            IslandIcons.Draw(context, IslandIcons.Bell, 12.8, Brushes.White, icon);
        }

        var left = icon.Right + 12;
        var textWidth = Math.Max(1, area.Right - 18 - left);
        // The app tag appears only when the sender differs from the app name ignoring case, so app
        // "Mail" with sender "mail" shows no tag.
        var tag = sender.Equals(app, StringComparison.OrdinalIgnoreCase) ? null : Text(app, 11, NotchPalette.Dim, weight: FontWeight.Medium);
        // The tag takes at most 45% of the text width, and the title gets the rest minus an 8-unit
        // gap. Example: textWidth 200 with a tag 120 wide gives tagWidth 90 and a title limit of
        // 102.
        var tagWidth = tag == null ? 0 : Math.Min(tag.Width, textWidth * 0.45);
        var title = Fit(sender, textWidth - tagWidth - (tag == null ? 0 : 8), candidate => Text(candidate, 14, NotchPalette.InkBrush, weight: FontWeight.SemiBold));
        var body = message.Length == 0 ? null : Fit(message, textWidth, candidate => Text(candidate, 12, new SolidColorBrush(Colors.White, 0.78)));
        // The title plus the optional body and its 2-unit gap form one block, which is centred on
        // the area's middle.
        var height = title.Height + (body == null ? 0 : 2 + body.Height);
        var y = area.Center.Y - height / 2;
        context.DrawText(title, new Point(left, y));
        if (tag != null)
        {
            // The source names the app in a quieter face, pinned to the same baseline as the sender.
            tag.MaxTextWidth = Math.Max(1, tagWidth);
            tag.MaxLineCount = 1;
            tag.Trimming = TextTrimming.CharacterEllipsis;
            // Offsetting by the difference of baselines lines up the 11-size tag with the 14-size
            // title. The tag is right-aligned 18 in from the area's edge.
            context.DrawText(tag, new Point(area.Right - 18 - tagWidth, y + title.Baseline - tag.Baseline));
        }
        if (body != null) context.DrawText(body, new Point(left, y + title.Height + 2));
    }

    /// <summary>
    /// Sets the leading box size that both layouts use for positioning. Battery shapes are wide and
    /// short, and every unlisted kind gets 18 by 18.
    /// </summary>
    private static Size LeadingSize(LiveKind live) => live switch
    {
        LiveKind.Music => new Size(20, 20),
        LiveKind.Charging or LiveKind.BatteryLow => new Size(25.5, 11.5),
        LiveKind.Working or LiveKind.Pinned or LiveKind.Limit => new Size(16, 16),
        _ => new Size(18, 18)
    };

    private static void DrawLeading(DrawingContext context, NotchHost host, LiveKind live, Rect box)
    {
        switch (live)
        {
            case LiveKind.Music: DrawLiveCover(context, box, host.NowPlaying); break;
            case LiveKind.Timer: Glyph(context, IslandIcons.Timer, NotchPalette.Focus, box); break;
            case LiveKind.Working(var provider):
                // When no reading is found for the provider, the leading box stays empty.
                if (Reading(host, provider) is { } reading) Controls.ProviderMarks.Draw(context, reading.Symbol.ToString(), box, NotchPalette.InkBrush, reading.Name);
                break;
            case LiveKind.Pinned:
                if (PinnedReading(host) is { } pinned) Controls.ProviderMarks.Draw(context, pinned.Symbol.ToString(), box, NotchPalette.InkBrush, pinned.Name);
                break;
            case LiveKind.Microphone: Glyph(context, IslandIcons.Microphone, SystemOrange, box); break;
            case LiveKind.Volume: Glyph(context, VolumeMark(host.Volume), NotchPalette.InkBrush, box); break;
            case LiveKind.Brightness: Glyph(context, IslandIcons.Sun, NotchPalette.InkBrush, box, filled: true); break;
            // A missing battery percent draws as 0.
            case LiveKind.BatteryLow: DrawBattery(context, box, host.BatteryPercent.GetValueOrDefault(), charging: false); break;
            case LiveKind.Charging: DrawBattery(context, box, host.BatteryPercent.GetValueOrDefault(), charging: true); break;
            case LiveKind.Download: Glyph(context, IslandIcons.Download, NotchPalette.Accent, box); break;
            case LiveKind.Screenshot: Glyph(context, IslandIcons.Viewfinder, NotchPalette.Accent, box); break;
            case LiveKind.Bluetooth(_, _, var device):
                Glyph(context, IslandIcons.Named(device.Symbol()), NotchPalette.InkBrush, box);
                break;
            case LiveKind.Focus: Glyph(context, IslandIcons.Moon, FocusMode, box); break;
            case LiveKind.Limit(var name, _, _):
                // A limit uses the named provider's mark when an asset exists, else sparkles.
                if (Controls.ProviderMarks.AssetFor(name, name) is not null) Controls.ProviderMarks.Draw(context, name, box, NotchPalette.InkBrush, name);
                else Glyph(context, IslandIcons.Sparkles, NotchPalette.Accent, box);
                break;
            default: Glyph(context, IslandIcons.Sparkles, NotchPalette.Accent, box); break;
        }
    }

    private static void DrawTrailing(DrawingContext context, NotchHost host, LiveKind live, Point anchor, double limit, bool centred)
    {
        var language = host.Settings.Appearance.Language;
        switch (live)
        {
            // Music, Volume and Brightness draw a graphic and return early, before any text is
            // picked. Brightness always shows a fixed half-full meter.
            case LiveKind.Music: DrawVisualizer(context, anchor, host.NowPlaying?.Playing == true, centred); return;
            case LiveKind.Volume: DrawMeter(context, anchor, host.Volume, centred); return;
            case LiveKind.Brightness: DrawMeter(context, anchor, 0.5, centred); return;
        }

        string text;
        IBrush brush;
        bool isSymbol;
        switch (live)
        {
            // The timer shows the shortest remaining time among running sessions, formatted as
            // minutes and seconds.
            case LiveKind.Timer: (text, brush, isSymbol) = (IslandClock.Mmss(SoonestLeft(host), true), NotchPalette.Focus, false); break;
            case LiveKind.Working(var provider): (text, brush, isSymbol) = (Percent(host, provider), Ample, false); break;
            case LiveKind.Pinned: (text, brush, isSymbol) = (PinnedReading(host) is { } pinned ? Percent(host, pinned.Id) : "", Ample, false); break;
            case LiveKind.Microphone: (text, brush, isSymbol) = ("", NotchPalette.InkBrush, false); break;
            case LiveKind.BatteryLow: (text, brush, isSymbol) = ($"{host.BatteryPercent.GetValueOrDefault()}%", Severe, false); break;
            case LiveKind.Charging: (text, brush, isSymbol) = ($"{host.BatteryPercent.GetValueOrDefault()}%", ChargingGreen, false); break;
            case LiveKind.Download(var name): (text, brush, isSymbol) = (name, NotchPalette.InkBrush, true); break;
            case LiveKind.Screenshot(var name): (text, brush, isSymbol) = (name, NotchPalette.InkBrush, true); break;
            // A known battery level is shown in place of the device name.
            case LiveKind.Bluetooth(var deviceName, var battery, _): (text, brush, isSymbol) = (battery is { } value ? $"{value}%" : deviceName, NotchPalette.InkBrush, true); break;
            case LiveKind.Focus(var on): (text, brush, isSymbol) = (on ? Copy.Text("Ligado", "On", language) : Copy.Text("Desligado", "Off", language), on ? FocusMode : NotchPalette.Dim, false); break;
            // A notice shows the sender alone when the body is empty, otherwise "sender: body".
            case LiveKind.Notice(var app, var sender, var body): (text, brush, isSymbol) = (body.Length == 0 ? sender : $"{sender}: {body}", NotchPalette.InkBrush, true); break;
            case LiveKind.Limit(var _, var percent, var tone):
                (text, brush, isSymbol) = (percent, tone switch
                {
                    LimitTone.Critical => Severe,
                    LimitTone.Renewed => Ample,
                    _ => Attention
                }, false);
                break;
            default: (text, brush, isSymbol) = ("", NotchPalette.InkBrush, false); break;
        }
        // An empty text draws nothing. That always happens for Microphone and for Pinned without a
        // reading.
        if (text.Length == 0) return;

        // isSymbol picks the 11-size medium Text face. Other text uses the 12-size rounded Face.
        var formatted = isSymbol
            ? Fit(text, limit, candidate => Text(candidate, 11, brush, weight: FontWeight.Medium))
            : Fit(text, limit, candidate => Face(candidate, 12, brush, RoundedSemi));
        // Centred text is centred on the anchor, otherwise its right edge sits at the anchor. It
        // is vertically centred on anchor.Y in both cases.
        var x = centred ? anchor.X - formatted.Width / 2 : anchor.X - formatted.Width;
        context.DrawText(formatted, new Point(x, anchor.Y - formatted.Height / 2));
    }

    private static void Glyph(DrawingContext context, SymbolMark mark, IBrush brush, Rect box, bool filled = false) =>
        IslandIcons.Draw(context, mark, 10.4, brush, box, filled);

    /// <summary>
    /// Maps a level to an icon by thresholds: 0 gives muted, 0.2 low, 0.5 normal, and 0.67 and
    /// above high.
    /// </summary>
    private static SymbolMark VolumeMark(double volume)
    {
        if (volume <= 0.001) return IslandIcons.SpeakerMuted;
        if (volume < 0.34) return IslandIcons.SpeakerLow;
        if (volume < 0.67) return IslandIcons.Speaker;
        return IslandIcons.SpeakerHigh;
    }

    private static void DrawMeter(DrawingContext context, Point anchor, double level, bool centred)
    {
        const double width = 46, height = 5;
        var left = centred ? anchor.X - width / 2 : anchor.X - width;
        var track = new Rect(left, anchor.Y - height / 2, width, height);
        context.DrawRectangle(NotchPalette.Chip, null, track, height / 2, height / 2);
        // The fill is at least as wide as the track is tall, so level 0 still shows a round 5-unit
        // dot. Level 0.5 gives 23.
        var fill = Math.Max(height, width * Math.Clamp(level, 0, 1));
        context.DrawRectangle(NotchPalette.InkBrush, null, track.WithWidth(fill), height / 2, height / 2);
    }

    private static void DrawVisualizer(DrawingContext context, Point anchor, bool playing, bool centred)
    {
        // Four 3-wide bars spaced 5.5 apart span 3 × 5.5 + 3 = 19.5.
        const double width = 19.5;
        var left = centred ? anchor.X - width / 2 : anchor.X - width;
        var phase = Environment.TickCount64 / 1000.0;
        for (var i = 0; i < 4; i++)
        {
            // With nothing playing the visualizer shows calm square pips, not organic bars.
            var height = playing ? 4 + 10 * Math.Abs(Math.Sin(phase * BarSpeeds[i] + i * 1.3)) : 3;
            var bar = new Rect(left + i * 5.5, anchor.Y - height / 2, 3, height);
            context.DrawRectangle(MusicBars, null, bar, 1.5, 1.5);
        }
    }

    /// <summary>Draws the current album art cropped to a centre square, falling back to a quiet tile.</summary>
    private static void DrawLiveCover(DrawingContext context, Rect box, Melrotro.Core.Island.NowPlaying? now)
    {
        // Cover art is used only when the artwork bytes are non-empty and CoverArt.For yields a
        // bitmap. Otherwise a plain tile with a music note is drawn.
        if (now?.Artwork is { Length: > 0 } data && CoverArt.For(data) is { } bitmap)
        {
            using (context.PushClip(new RoundedRect(box, 5)))
                context.DrawImage(bitmap, CoverCrop(bitmap.Size), box);
            return;
        }
        context.DrawRectangle(NotchPalette.Chip, null, box, 5, 5);
        IslandIcons.Draw(context, IslandIcons.MusicNote, 7.2, NotchPalette.Dim, box, filled: true);
    }

    /// <summary>The centre-square source rectangle of an album image.</summary>
    private static Rect CoverCrop(Size size)
    {
        var edge = Math.Min(size.Width, size.Height);
        // The square edge is the shorter side, centred. A 400×300 image gives (50, 0, 300, 300).
        return new Rect((size.Width - edge) / 2, (size.Height - edge) / 2, edge, edge);
    }

    private static double SoonestLeft(NotchHost host)
    {
        var running = host.Clock.Sessions.Where(session => session.Running).ToList();
        // Returns 0 when no session is running, otherwise the smallest value host.Clock.Left gives
        // over the running sessions.
        return running.Count == 0 ? 0 : running.Min(host.Clock.Left);
    }

    private static Melrotro.Core.Usage.UsageReading? PinnedReading(NotchHost host)
    {
        // Returns null when no provider is pinned, which leaves the pinned leading mark and text
        // empty.
        return host.Settings.Island.PinnedProviderId is { } id ? Reading(host, id) : null;
    }
}
