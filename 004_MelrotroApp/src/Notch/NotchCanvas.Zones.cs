using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Melrotro.Core.Motion;
using Melrotro.Core.Settings;
using Melrotro.Core.Usage;

namespace Melrotro.App.Notch;

/// <summary>
/// The canvas's immediate-mode controls: each frame registers its zones (hover and press) and
/// buttons (an action on press) while drawing, and keyed parts animate in and out through the
/// host's motion registry.
/// </summary>
internal sealed partial class NotchCanvas : Control
{
    /// The host's springs; a canvas not attached to a host keeps its own.
    public MotionRegistry Motion => Host?.Motion ?? detached;

    /// A hover and press area for this frame; the last one drawn wins where areas overlap.
    private string Zone(Rect bounds, string key)
    {
        zones.Add((bounds, key));
        liveKeys.Add(key);
        return key;
    }

    /// A zone that also runs an action when pressed.
    private string Button(Rect bounds, string key, Action run)
    {
        actions.Add((bounds, run));
        return Zone(bounds, key);
    }

    /// 0 to 1: how hovered the zone is.
    private double Hover(string key) => Motion.Value(key + "\u0001h", hovered == key ? 1 : 0, HoverSpring);

    /// The zone's scale: <paramref name="depth"/> while pressed, 1 at rest.
    private double Pressed(string key, double depth) =>
        Motion.Value(key + "\u0001p", pressedKey == key ? depth : 1, NotchMotion.Press);

    private DrawingContext.PushedState PushPress(DrawingContext context, Rect bounds, string key, double depth = 0.94) =>
        context.PushTransform(About(bounds.Center, Pressed(key, depth)));

    /// 0 rising to 1 from the first frame the key is drawn; stored under "{key}.enter".
    private double Enter(string key, Spring? spring = null)
    {
        liveKeys.Add(key);
        return Motion.Value(key + ".enter", 1, spring ?? NotchMotion.Content, 0);
    }

    /// Draws a keyed part with its entrance progress, and keeps the drawing to play it out once
    /// the key is no longer drawn.
    private void Present(DrawingContext context, string key, Action<DrawingContext, double> draw)
    {
        leaving.Remove(key);
        exits[key] = draw;
        draw(context, Enter(key));
    }

    /// Parts whose keys went away this page, fading out.
    private void DrawLeaving(DrawingContext context)
    {
        foreach (var (key, draw) in leaving.ToList())
        {
            var progress = Motion.Value(key + ".exit", 0, NotchMotion.ContentOut, 1);
            if (progress <= 0.01)
            {
                leaving.Remove(key);
                Motion.Forget(key + ".exit");
                continue;
            }
            draw(context, progress);
        }
    }

    /// A new page starts with nothing leaving.
    private void ForgetExits()
    {
        foreach (var key in leaving.Keys) Motion.Forget(key + ".exit");
        exits.Clear();
        leaving.Clear();
    }

    private void ResetZones()
    {
        zones.Clear();
        actions.Clear();
        liveKeys.Clear();
    }

    /// Keys drawn last frame but not this one lose their entrance, and their parts start leaving.
    private void SweepZones()
    {
        foreach (var key in seenKeys.Where(key => !liveKeys.Contains(key)).ToList())
        {
            Motion.Forget(key + ".enter");
            if (exits.Remove(key, out var draw))
            {
                leaving[key] = draw;
                Host?.Nudge();
            }
        }
        seenKeys.Clear();
        seenKeys.UnionWith(liveKeys);
        if (!string.IsNullOrEmpty(hovered) && !liveKeys.Contains(hovered)) hovered = null;
        // Springs aimed this frame keep the host's frames coming until they settle.
        if (Motion.Advance(0)) Host?.Nudge();
    }

    /// A rise from <paramref name="from"/> to full size, and its opacity, for 0-1 progress.
    private static (double scale, double opacity) Bloom(double progress, double from) =>
        (from + (1 - from) * progress, progress);

    /// Scales about a point.
    private static Matrix About(Point pivot, double scale) =>
        Matrix.CreateTranslation(-pivot.X, -pivot.Y) * Matrix.CreateScale(scale, scale) * Matrix.CreateTranslation(pivot.X, pivot.Y);

    private string? ZoneAt(Point point)
    {
        for (var i = zones.Count - 1; i >= 0; i--)
            if (zones[i].Bounds.Contains(point)) return zones[i].Zone;
        return null;
    }

    private bool SetHover(string? key)
    {
        if (hovered == key) return false;
        hovered = key;
        return true;
    }

    private bool SetPressed(string? key)
    {
        if (pressedKey == key) return false;
        pressedKey = key;
        return true;
    }

    /// Runs the topmost button under the point.
    private bool RunAction(Point point)
    {
        for (var i = actions.Count - 1; i >= 0; i--)
        {
            if (!actions[i].Bounds.Contains(point)) continue;
            actions[i].Run();
            return true;
        }
        return false;
    }

    /// Text that rolls to its new value: the old one slides out as the new one slides in, down
    /// when <paramref name="down"/> and up otherwise.
    private void DrawRolling(DrawingContext context, string key, string text, double size, IBrush brush, Typeface face, Point at, bool down)
    {
        if (!rolling.TryGetValue(key, out var roll)) rolling[key] = roll = new RollingText(text);
        if (roll.To != text)
        {
            roll.From = roll.To;
            roll.To = text;
            roll.Down = down;
            Motion.Forget(key + ".roll");
        }
        var progress = Math.Clamp(Motion.Value(key + ".roll", 1, NotchMotion.Tab, roll.From == roll.To ? 1 : 0), 0, 1);
        var incoming = Face(roll.To, size, brush, face);
        if (progress >= 1)
        {
            context.DrawText(incoming, at);
            return;
        }
        var outgoing = Face(roll.From, size, brush, face);
        var travel = Math.Max(incoming.Height, outgoing.Height) * (roll.Down ? 1 : -1);
        using var clip = context.PushClip(new Rect(at.X, at.Y, Math.Max(incoming.Width, outgoing.Width), Math.Max(incoming.Height, outgoing.Height)));
        using (context.PushOpacity(1 - progress)) context.DrawText(outgoing, new Point(at.X, at.Y + travel * progress));
        using (context.PushOpacity(progress)) context.DrawText(incoming, new Point(at.X, at.Y - travel * (1 - progress)));
    }

    /// The text laid out by <paramref name="layout"/>, shortened with an ellipsis until it fits the width.
    private static FormattedText Fit(string text, double width, Func<string, FormattedText> layout)
    {
        var formatted = layout(text);
        for (var length = text.Length - 1; formatted.Width > width && length > 0; length--)
            formatted = layout(text[..length].TrimEnd() + "…");
        return formatted;
    }

    private static UsageReading? Reading(NotchHost host, string providerId) =>
        host.Readings.FirstOrDefault(reading => reading.Id == providerId);

    /// The provider's headline use as the rings write it, or nothing without a reading.
    private static string Percent(NotchHost host, string providerId) =>
        Reading(host, providerId) is { ShowsRing: true } reading
            ? PercentCopy.Percent(RingMath.HeadlineFraction(reading, host.Settings.RingOptions(), DateTimeOffset.Now), host.Settings.Appearance.Language)
            : "";

    /// A calm icon and line centred in an empty list.
    private void DrawEmptyState(DrawingContext context, Rect area, SymbolMark icon, string message, double s, string key)
    {
        var appear = Math.Clamp(Enter(key), 0, 1);
        var text = Text(message, 12 * s, NotchPalette.Faint, weight: FontWeight.Medium);
        var iconSize = 22 * s;
        var top = area.Y + (area.Height - iconSize - 6 * s - text.Height) / 2;
        using var fade = context.PushOpacity(appear);
        using var rise = context.PushTransform(About(area.Center, Bloom(appear, 0.92).scale));
        IslandIcons.Draw(context, icon, iconSize / IslandIcons.IconScale, NotchPalette.Faint, new Rect(area.Center.X - iconSize / 2, top, iconSize, iconSize), false);
        context.DrawText(text, new Point(area.Center.X - text.Width / 2, top + iconSize + 6 * s));
    }

    private static Color AccentColor(AppearanceSettings appearance)
    {
        var (red, green, blue) = Controls.AccentPalette.At(appearance.AccentIndex).Bytes;
        return Color.FromRgb(red, green, blue);
    }

    /// The picture scaled to fit inside the box, centred.
    private static void DrawFitted(DrawingContext context, Bitmap picture, Rect box)
    {
        var size = picture.Size;
        if (size.Width <= 0 || size.Height <= 0) return;
        var scale = Math.Min(box.Width / size.Width, box.Height / size.Height);
        var fitted = new Size(size.Width * scale, size.Height * scale);
        context.DrawImage(picture, new Rect(new Point(box.Center.X - fitted.Width / 2, box.Center.Y - fitted.Height / 2), fitted));
    }
}
