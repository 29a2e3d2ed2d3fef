using Melrotro.Core.Island;
using Melrotro.Core.Settings;

namespace Melrotro.Core.Geometry;

/// <summary>
/// The live state NotchLayout derives the geometry from. State owns all of these
/// inputs; NotchLayout only decides the answers.
/// </summary>
public sealed record LayoutInput(
    RectD Screen,
    RectD Notch,
    AppearanceSettings Appearance,
    IReadOnlyList<HomeWidget> OpenWidgets,
    bool IsOpen,
    bool Peeking,
    IslandTab Tab,
    IntroStep? Intro,
    double CapsuleExtra = 0,
    double CapsuleDepth = 0);

/// <summary>
/// The single source of truth for the notch's physical frame, plus the pure
/// pointer math built on it.
/// </summary>
public static class NotchLayout
{
    /// <summary>
    /// The fixed rect the content lays out into, sized from the notch and the
    /// user's scale on the chosen edge.
    /// </summary>
    public static RectD Canvas(LayoutInput input)
        => NotchGeometry.CanvasFrame(input.Screen, input.Notch.Size,
            input.Appearance.Scale, input.Appearance.Edge);

    /// <summary>The rect to settle the window around.</summary>
    public static RectD DesiredFrame(LayoutInput input)
    {
        // The unadjusted frame is computed first so a floating style can move it off the edge as
        // the last step; every earlier branch stays edge-attached.
        var frame = DesiredFrameRaw(input);
        // A floating island is detached from the edge.
        if (input.Appearance.NotchStyle == NotchStyle.Floating)
            return NotchGeometry.Detached(frame, input.Appearance.Edge, NotchGeometry.FloatingGap);
        return frame;
    }

    /// <summary>The physical notch widened by the song-dependent growth, at
    /// least 32 high once widened.</summary>
    public static RectD WidenedNotch(LayoutInput input)
    {
        var notch = input.Notch;
        // A growth of 1 or less leaves the notch untouched, so tiny song-driven jitter never
        // changes the frame or the 32 minimum height.
        if (input.CapsuleExtra <= 1)
            return notch;
        // Half the growth goes to each side, keeping the centre fixed: X 100, Width 200 and
        // CapsuleExtra 40 give X 80, Width 240.
        notch.X -= input.CapsuleExtra / 2;
        notch.Width += input.CapsuleExtra;
        if (notch.Height < 32)
        {
            // The extra height is taken from Y so the bottom edge stays put: Height 24 becomes 32
            // with Y moved up by 8.
            var grow = 32 - notch.Height;
            notch.Y -= grow;
            notch.Height = 32;
        }
        // Only on a horizontal edge does the body also extend past the edge by
        // CapsuleDepth.
        if (!input.Appearance.Edge.IsVertical())
        {
            notch.Y -= input.CapsuleDepth;
            notch.Height += input.CapsuleDepth;
        }
        return notch;
    }

    private static RectD DesiredFrameRaw(LayoutInput input)
    {
        var appearance = input.Appearance;

        // The open onboarding steps each use their own fixed size.
        if (input.Intro is { } step && input.IsOpen)
        {
            // Tutorial and Welcome each get a dedicated size flag; any other intro step passes
            // both as false.
            var introSize = NotchGeometry.IntroSize(input.Notch.Size,
                step == IntroStep.Tutorial, step == IntroStep.Welcome, appearance.Scale);
            return NotchGeometry.PlacedFrame(input.Screen, input.Notch, introSize,
                appearance.Edge, appearance.Offset);
        }

        if (!input.IsOpen)
        {
            // The resting island hugs the widened notch, grown further while
            // peeking.
            var notch = WidenedNotch(input);
            // Peek growth is also split across both sides horizontally and added above, so the
            // bottom edge stays anchored.
            if (input.Peeking)
            {
                var peek = NotchGeometry.PeekGrowth;
                notch = new RectD(notch.X - peek.Width / 2, notch.Y - peek.Height,
                    notch.Width + peek.Width, notch.Height + peek.Height);
            }
            // Only the plain top edge with zero offset uses ClosedFrame; every other edge or
            // offset is placed against the screen by RestingFrame.
            return appearance.Edge != NotchEdge.Top || appearance.Offset != 0
                ? NotchGeometry.RestingFrame(notch, input.Screen,
                    appearance.Edge, appearance.Offset)
                : NotchGeometry.ClosedFrame(notch);
        }

        // The open panel size depends on the home widgets only on the Home tab.
        var inside = input.Tab == IslandTab.Home
            ? input.OpenWidgets : (IReadOnlyList<HomeWidget>?)null;
        // Passing null widgets outside Home keeps the panel size independent of widget content on
        // the other tabs.
        var size = NotchGeometry.TabbedWindowSize(input.Notch.Size, appearance.Scale,
            appearance.Edge, inside, input.Tab == IslandTab.Agents, pace: appearance.ShowPace);
        return NotchGeometry.PlacedFrame(input.Screen, input.Notch, size,
            appearance.Edge, appearance.Offset);
    }

    /// <summary>The closed island's hover test zone. Away from the plain top
    /// placement it is the <see cref="NotchGeometry.RestingFrame"/> grown by
    /// 8 and 12 on each side.</summary>
    public static RectD ClosedHoverRect(LayoutInput input)
    {
        var appearance = input.Appearance;
        var notch = WidenedNotch(input);
        // Negative insets grow the rect: 8 on each side horizontally and 12 on each side
        // vertically, so a 200 by 32 frame becomes 216 by 56.
        var rect = appearance.Edge == NotchEdge.Top && appearance.Offset == 0
            ? NotchGeometry.ClosedHoverRect(notch)
            : Inset(NotchGeometry.RestingFrame(notch, input.Screen,
                appearance.Edge, appearance.Offset), -8, -12);
        // The floating pill sits off the edge, so the hoverable zone reaches
        // back over the gap.
        if (appearance.NotchStyle == NotchStyle.Floating)
            rect = Union(NotchGeometry.Detached(rect, appearance.Edge, NotchGeometry.FloatingGap), rect);
        return rect;
    }

    /// <summary>Whether the window takes the pointer: inside the target (and
    /// previous) rect, or over the closed hover zone while closed.</summary>
    public static bool TakesPointer(LayoutInput input, RectD target,
        RectD? previous, PointD mouse)
    {
        // Including the previous rect keeps the pointer captured while the window animates between
        // frames; 4 more on every side adds tolerance at the border.
        var liveRect = previous is { } prev ? Union(target, prev) : target;
        if (Inset(liveRect, -4, -4).Contains(mouse))
            return true;
        return !input.IsOpen && ClosedHoverRect(input).Contains(mouse);
    }

    /// <summary>The window's presentation rect while motion settles: desired
    /// plus any target and previous rect, padded.</summary>
    public static RectD LiveRect(RectD desired, RectD? target, RectD? previous)
    {
        var rect = desired;
        if (target is { } t) rect = Union(rect, t);
        if (previous is { } p) rect = Union(rect, p);
        // Padding by 14 and 18 per side leaves room so content drawn during motion is not clipped
        // by the window.
        return Inset(rect, -14, -18);
    }

    /// <summary>Pad a rect by per-axis insets (negative grows it).</summary>
    public static RectD Inset(RectD rect, double dx, double dy)
        => new(rect.X + dx, rect.Y + dy, rect.Width - 2 * dx, rect.Height - 2 * dy);

    /// <summary>
    /// The smallest rect covering both inputs; the order of the arguments does not matter.
    /// </summary>
    public static RectD Union(RectD a, RectD b)
    {
        var x0 = Math.Min(a.MinX, b.MinX);
        var y0 = Math.Min(a.MinY, b.MinY);
        return new RectD(x0, y0, Math.Max(a.MaxX, b.MaxX) - x0, Math.Max(a.MaxY, b.MaxY) - y0);
    }
}
