namespace Melrotro.Core.Geometry;

using System;
using System.Collections.Generic;
using Melrotro.Core.Island;
using Melrotro.Core.Settings;

/// <summary>
/// The single place panel sizes are computed, so it can be tested without a window. Pure value math.
/// </summary>
public static class NotchGeometry
{
    public const double DefaultNotchHeight = 24.0;
    public const double NotchHeightMin = 8.0;
    public const double NotchHeightMax = 40.0;
    public const double NotchWidthMin = 120.0;
    public const double NotchWidthMax = 400.0;

    public const double ActiveRowHeight = 32;

    public const double BezelBleed = 2;

    public const double ContentBelowNotch = 90;
    public const double RingDiameter = 42;
    public const double RingSpacing = 18;

    /// <summary>Room for the caption beneath each ring in the vertical shape.</summary>
    public const double RingCaption = 28;

    /// <summary>Width of the detail card.</summary>
    public const double CardWidth = 292;
    public const double CardGap = 6;

    public const double CardPointerHeight = 8;

    public const double SignInCardWidth = 320;

    public const double SignInCardBodyHeight = 84;

    public const double SettingsGutter = 56;

    public const double TabBarHeight = 36;

    public const double TabbedWidth = 680;
    public const double TabbedContent = 236;
    public const double AgentsExtra = 92;

    public const double SideBezel = 10;

    public const double SideRail = 46;

    public const double SideBody = 304;

    public const double SideLength = 488;

    /// <summary>The most session rows a detail card lists.</summary>
    public const int SessionTooltipLimit = 4;

    public const double HomeHorizontalPadding = 24;

    public const double HomeVerticalPadding = 20;

    public const double OpenCornerRadius = 30;

    public const double CanvasMargin = 56;

    public const double FloatingGap = 7;

    public static readonly SizeD FallbackNotch = new(186, 24);
    public static readonly SizeD PeekGrowth = new(18, 6);

    public static double ClampedNotchHeight(double height) => Math.Min(Math.Max(height, NotchHeightMin), NotchHeightMax);

    /// <summary>
    /// With no custom width the automatic value is used as is; a custom one is clamped to 120–400
    /// and never made narrower than the hardware notch.
    /// </summary>
    public static double ResolvedNotchWidth(double? custom, double automatic, double? hardware)
    {
        if (custom is not { } value)
        {
            return automatic;
        }

        // Example: custom 100 with hardware 186 gives max(min(max(100,120),400),186) = 186.
        return Math.Max(Math.Min(Math.Max(value, NotchWidthMin), NotchWidthMax), hardware ?? 0);
    }

    /// <summary>
    /// The notch hardware rect centered on the screen, flush with the top edge.
    /// </summary>
    public static RectD NotchRect(RectD screen, double width, double height) => new(
        screen.MidX - width / 2,
        screen.MaxY - height,
        width,
        height);

    public static SizeD ClosedSize(SizeD? notch) => notch ?? FallbackNotch;

    /// <summary>
    /// One ring's cell under the size preference; the vertical shape adds the caption beneath the ring.
    /// </summary>
    public static double RingCell(double scale, bool vertical) =>
        RingDiameter * scale + (vertical ? RingCaption * scale : 0);

    /// <summary>How deep the content band reaches past the notch.</summary>
    public static double ContentDepth(double scale, bool vertical) => vertical ? 60 * scale : ContentBelowNotch * scale;

    /// <summary>
    /// The open island's own surface: the ring stack along the edge, never shorter than the notch plus its tab bar.
    /// </summary>
    public static SizeD IslandSize(SizeD? notch, int ringCount, double scale = 1, NotchEdge edge = NotchEdge.Top)
    {
        SizeD baseSize = ClosedSize(notch);
        bool vertical = edge.IsVertical();
        double cell = RingCell(scale, vertical);
        // Zero rings still reserve one cell, and spacing is counted only between rings.
        double stack = (Math.Max(ringCount, 1) * cell) + (Math.Max(ringCount - 1, 0) * RingSpacing);
        // Example: three horizontal rings at scale 1 give 3*42 + 2*18 = 162, plus 36 + 56 = 254.
        double sessions = ringCount == 0 ? 280 : stack + TabBarHeight + 56;
        // The horizontal shape is also held to at least 316 wide.
        double cutIn = vertical ? Math.Max(baseSize.Width + TabBarHeight + 56, sessions) : Math.Max(Math.Max(baseSize.Width + TabBarHeight + 56, sessions), 316);
        double thickness = baseSize.Height + ContentDepth(scale, vertical);
        return vertical
            ? new SizeD(thickness, cutIn)
            : new SizeD(cutIn, thickness);
    }

    /// <summary>Height of the detail card's body: its window rows, optional pace lines and the sessions block.</summary>
    public static double CardBodyHeight(int windowCount, bool pace = false, int sessionCount = 0) =>
        (windowCount >= 2 ? 192.0 : 124) + (Math.Max(0, windowCount - 2) * 68) + (pace ? Math.Max(windowCount, 1) * 14.0 : 0)
        + SessionBlockHeight(sessionCount);

    /// <summary>
    /// The detail card's sessions block, 0 when there are none — the row title over 40-pt session rows, capped at four
    /// rows with a 20-pt "more" line when more are live.
    /// </summary>
    public static double SessionBlockHeight(int count)
    {
        if (count <= 0)
        {
            return 0;
        }

        // Example: 6 sessions give 28 + 4*40 + 20 = 208.
        int rows = Math.Min(count, SessionTooltipLimit);
        int more = count > SessionTooltipLimit ? 20 : 0;
        return 28 + (rows * 40) + more;
    }

    /// <summary>
    /// A single home widget of the first kind caps the open scale at the small preset's scale.
    /// </summary>
    public static double OpenScale(double scale, IReadOnlyList<HomeWidget>? home)
    {
        // Matches only a list holding exactly one Media widget; null, empty and longer lists keep
        // the given scale.
        if (home is not [HomeWidget.Media])
        {
            return scale;
        }

        return Math.Min(scale, NotchPreset.Small.Scale());
    }

    /// <summary>Shrinks type below full size, never under 0.86.</summary>
    public static double TextScale(double scale) => scale >= 1 ? 1 : Math.Max(0.86, Math.Min(1, scale + 0.04));

    /// <summary>
    /// The strip the tab bar and the notch share — one definition, so the window and the layout cannot drift apart.
    /// </summary>
    public static double TopRowHeight(SizeD? notch) => Math.Max(ClosedSize(notch).Height, TabBarHeight);

    /// <summary>
    /// Shoulder radius: full when open, a small one for an active closed notch, none otherwise.
    /// </summary>
    public static double Shoulder(bool open, bool active) => open ? 14 : active ? 7 : 0;

    /// <summary>
    /// Window size for the intro: the shared top row above a text card; the tutorial faces are wider and taller,
    /// the welcome face slightly taller than the plain one.
    /// </summary>
    public static SizeD IntroSize(SizeD? notch, bool tutorial, bool welcome = false, double scale = 1)
    {
        SizeD baseSize = ClosedSize(notch);
        double width = Math.Max((tutorial ? 640 : 420) * scale, baseSize.Width + NotchWidthMin);
        double height = TopRowHeight(notch) + ((tutorial ? 136 : welcome ? 132 : 118) * scale);
        return new SizeD(width, height);
    }

    /// <summary>
    /// The fixed canvas the panel morphs inside: sized once to the largest tabbed window with a full detail card,
    /// padded by CanvasMargin and clamped to the screen.
    /// </summary>
    public static RectD CanvasFrame(RectD screen, SizeD? notch, double scale, NotchEdge edge)
    {
        // Sized for the worst case of four card windows, five sessions and pace, so the canvas
        // never has to resize while the panel morphs.
        SizeD max = TabbedWindowSize(notch, scale, edge, cardWindows: 4, sessionCount: 5, pace: true);
        if (edge is NotchEdge.Top or NotchEdge.Bottom)
        {
            double height = Math.Min(screen.Height, max.Height + CanvasMargin);
            // Both edges overshoot the screen by 2 pt, matching the 2 pt bleed used by the placed
            // frames.
            double y = edge == NotchEdge.Top ? screen.MaxY + BezelBleed - height : screen.MinY - BezelBleed;
            return new RectD(screen.MinX, y, screen.Width, height);
        }

        double width = Math.Min(screen.Width, max.Width + CanvasMargin);
        double x = edge == NotchEdge.Left ? screen.MinX - BezelBleed : screen.MaxX + BezelBleed - width;
        return new RectD(x, screen.MinY, width, screen.Height);
    }

    /// <summary>A screen-space rect expressed against the canvas's own bottom-left origin — the view is the canvas.</summary>
    public static RectD Local(RectD rect, RectD canvas) =>
        new(rect.MinX - canvas.MinX, canvas.MaxY - rect.MaxY, rect.Width, rect.Height);

    /// <summary>The panel size: the notch silhouette when closed, the island plus any card when open.</summary>
    public static SizeD WindowSize(
        SizeD? notch,
        int ringCount,
        bool isOpen,
        int cardWindows,
        int sessionCount = 0,
        double scale = 1,
        bool pace = false,
        NotchEdge edge = NotchEdge.Top,
        bool signInCard = false)
    {
        SizeD baseSize = ClosedSize(notch);
        if (!isOpen)
        {
            // A side edge turns the notch sideways, swapping width and height.
            return edge.IsVertical() ? new SizeD(baseSize.Height, baseSize.Width) : baseSize;
        }

        return WithCard(IslandSize(notch, ringCount, scale, edge), edge, signInCard, cardWindows, sessionCount, pace);
    }

    /// <summary>
    /// The tabbed island: a fixed width and length for a side edge, otherwise the tabbed width below the top row,
    /// widened for a multi-widget home and lengthened for the agents panel.
    /// </summary>
    public static SizeD TabbedIslandSize(
        SizeD? notch,
        double scale = 1,
        NotchEdge edge = NotchEdge.Top,
        IReadOnlyList<HomeWidget>? home = null,
        bool agents = false)
    {
        double homeScale = OpenScale(scale, home);
        IReadOnlyList<HomeWidget> widgets = home ?? [];
        if (edge.IsVertical())
        {
            double width = 360 * homeScale;
            // A single widget adds no length; only two or more widgets sum their minimum lengths.
            double length = widgets.Count > 1 ? (widgets.Sum(w => w.MinLength()) + HomeVerticalPadding) * homeScale : 0;
            return new SizeD(width, Math.Max(SideLength * homeScale, length));
        }

        SizeD baseSize = ClosedSize(notch);
        double appWidth = widgets.Count > 1 ? (widgets.Sum(w => w.MinWidth()) + HomeHorizontalPadding) * homeScale : 0;
        // The agents panel lengthens the content by 92 at scale.
        double height = TopRowHeight(notch) + ((200 + (agents ? AgentsExtra : 0)) * homeScale);
        return new SizeD(
            Math.Max(Math.Max(TabbedWidth * homeScale, baseSize.Width + 48), appWidth),
            height);
    }

    /// <summary>
    /// The tabbed window: the tabbed island plus the detail or sign-in card.
    /// </summary>
    public static SizeD TabbedWindowSize(SizeD? notch, double scale = 1, NotchEdge edge = NotchEdge.Top, IReadOnlyList<HomeWidget>? home = null, bool agents = false, int cardWindows = 0, int sessionCount = 0, bool pace = false, bool signInCard = false) => WithCard(TabbedIslandSize(notch, scale, edge, home, agents), edge, signInCard, cardWindows, sessionCount, pace);

    /// <summary>
    /// The sign-in card takes precedence over the detail card; sessions alone still produce a
    /// detail card sized for one window.
    /// </summary>
    private static SizeD WithCard(SizeD size, NotchEdge edge, bool signInCard, int cardWindows, int sessionCount, bool pace) => signInCard ? AppendCard(SignInCardBodyHeight, SignInCardWidth, size, edge) : cardWindows > 0 || sessionCount > 0 ? AppendCard(CardBodyHeight(Math.Max(cardWindows, 1), pace, sessionCount), CardWidth, size, edge) : size;

    /// <summary>
    /// On a side edge the card sits beside the island and widens it; elsewhere it sits below and
    /// deepens it. The 16 is the card's padding.
    /// </summary>
    private static SizeD AppendCard(double body, double width, SizeD size, NotchEdge edge) => edge.IsVertical()
        ? new SizeD(size.Width + CardGap + CardPointerHeight + width, Math.Max(size.Height, body + 16))
        : new SizeD(Math.Max(size.Width, width + 16), size.Height + CardGap + CardPointerHeight + body);

    /// <summary>
    /// How far the sign-in card shifts toward the ring it belongs to, kept inside the space along the edge.
    /// </summary>
    public static double SignInCardShift(int index, int count, double scale, NotchEdge edge, double along)
    {
        // A lone ring or an index out of range leaves the card centered.
        if (count <= 1 || index < 0 || index >= count)
        {
            return 0;
        }

        bool vertical = edge.IsVertical();
        double cell = RingCell(scale, vertical);
        double pitch = cell + RingSpacing;
        double stack = (count * cell) + ((count - 1) * RingSpacing);
        // Offset of the ring's center from the stack's center; example with 3 horizontal rings: 21
        // + 2*60 − 81 = 60 for the last ring.
        double desired = (cell / 2) + (index * pitch) - (stack / 2);
        double width = vertical ? SignInCardBodyHeight : SignInCardWidth;
        // The card may move at most half the spare length less 8 pt either way, and never less
        // than zero.
        double shift = Math.Max(0, ((along - width) / 2) - 8);
        return Math.Min(Math.Max(desired, -shift), shift);
    }

    /// <summary>
    /// Top-edge open frame: horizontally centered on the closed notch, its top 2 pt above the notch's top edge.
    /// </summary>
    public static RectD WindowFrame(RectD screen, RectD notchFrame, SizeD size)
    {
        // The width is clamped to the screen and the left edge kept inside it, so a narrow display never overflows.
        double width = Math.Min(size.Width, screen.Width - 16);
        // ClampAlong leaves the origin unchanged when the screen is too narrow for the bounds to
        // be ordered.
        double left = ClampAlong(notchFrame.MidX - (width / 2), screen.MinX + 8, screen.MaxX - width - 8);
        double top = notchFrame.MaxY + 2 - size.Height;
        return new RectD(left, top, width, size.Height);
    }

    /// <summary>
    /// The open panel at any edge: centered on its anchor (the notch on the top edge, the screen elsewhere), flush with
    /// the screen edge, then moved along the edge by the configured offset.
    /// </summary>
    public static RectD PlacedFrame(RectD screen, RectD anchor, SizeD size, NotchEdge edge, double offset)
    {
        // The plain top placement with no offset follows the notch exactly and skips the offset
        // math.
        if (edge == NotchEdge.Top && offset == 0)
        {
            return WindowFrame(screen, anchor, size);
        }

        if (edge is NotchEdge.Top or NotchEdge.Bottom)
        {
            double width = Math.Min(size.Width, screen.Width - 16);
            // The offset runs from −1 to 1, scaling half the free room; when the panel
            // fills the screen it has no effect.
            double grown = Math.Max(0, screen.Width - width - 16);
            double left = ClampAlong(
                (edge == NotchEdge.Top ? anchor.MidX : screen.MidX) - (width / 2) + (offset * (grown / 2)),
                screen.MinX + 8,
                screen.MaxX - width - 8);
            // The bottom edge bleeds 2 pt below the screen, mirroring the 2 pt above the notch on
            // the top edge.
            double y = edge == NotchEdge.Top ? anchor.MaxY + BezelBleed - size.Height : screen.MinY - BezelBleed;
            return new RectD(left, y, width, size.Height);
        }

        double height = Math.Min(size.Height, screen.Height - 16);
        double overflow = Math.Max(0, screen.Height - height - 16);
        double bottom = ClampAlong(
            screen.MidY - (height / 2) + (offset * (overflow / 2)),
            screen.MinY + 8,
            screen.MaxY - height - 8);
        // The side edges clamp only the length; the depth keeps the requested width.
        double x = edge == NotchEdge.Left ? screen.MinX - BezelBleed : screen.MaxX + BezelBleed - size.Width;
        return new RectD(x, bottom, size.Width, height);
    }

    /// <summary>The closed shape's resting place at the edge: the plain notch silhouette on a straight top edge, else the silhouette placed like the open panel, turned sideways on a side edge.</summary>
    public static RectD RestingFrame(RectD notchFrame, RectD screen, NotchEdge edge, double offset) =>
        edge == NotchEdge.Top && offset == 0 ? ClosedFrame(notchFrame) : PlacedFrame(screen, notchFrame, edge.IsVertical() ? new SizeD(notchFrame.Height, notchFrame.Width) : notchFrame.Size, edge, offset);

    /// <summary>The notch shape grown by 2 pt in height.</summary>
    public static RectD ClosedFrame(RectD notchFrame)
    {
        RectD rect = notchFrame;
        // The closed shape keeps the notch's origin and width and gains 2 pt.
        rect.Height = notchFrame.Height + 2;
        return rect;
    }

    /// <summary>
    /// The floating surface moved one gap off its edge: down from the top edge, up from the bottom, right from the left
    /// edge, left from the right edge.
    /// </summary>
    public static RectD Detached(RectD frame, NotchEdge edge, double gap = FloatingGap)
    {
        return edge switch
        {
            NotchEdge.Top => frame with { Y = frame.Y - gap },
            NotchEdge.Bottom => frame with { Y = frame.Y + gap },
            NotchEdge.Left => frame with { X = frame.X + gap },
            _ => frame with { X = frame.X - gap },
        };
    }

    /// <summary>
    /// Hover zone for the closed notch: its own rect plus 4 pt either side and 16 pt more height.
    /// </summary>
    public static RectD ClosedHoverRect(RectD notch)
    {
        return new RectD(notch.MinX - 4, notch.MinY - 16, notch.Width + 8, notch.Height + 16);
    }

    /// <summary>
    /// Maps the screen mouse into window-local space: x is offset, y is inverted around the window's own top edge.
    /// </summary>
    public static PointD PointerLocation(PointD mouse, RectD frame)
    {
        // The y flip yields a top-left origin; the mouse and frame are in bottom-left screen
        // coordinates.
        return new PointD(mouse.X - frame.MinX, frame.MaxY - mouse.Y);
    }

    /// <summary>
    /// Where each usage ring sits — a row centered on the window's midline, or a column down a vertical side.
    /// </summary>
    public static IReadOnlyList<RectD> RingFrames(double windowWidth, double notchHeight, int count, double? originY = null, double scale = 1, NotchEdge edge = NotchEdge.Top, double windowHeight = 0)
    {
        if (count <= 0)
        {
            return [];
        }

        if (edge.IsVertical())
        {
            // Vertical layouts need a real window height; the default 0 yields no rings.
            if (windowWidth <= 1 || windowHeight <= 1)
            {
                return [];
            }

            double cell = RingCell(scale, true);
            double pitch = cell + RingSpacing;
            double stack = count * cell + (count - 1) * RingSpacing;
            // Each cell is one pitch long, so pulling back half a spacing centers the spaced stack
            // inside the cells.
            double origin = (windowHeight - stack) / 2 - (RingSpacing / 2);
            double depth = ContentDepth(scale, true);
            // The rings sit just past the notch strip: after it on the left, before it on the
            // right.
            double x = edge == NotchEdge.Left ? notchHeight : windowWidth - notchHeight - depth;
            return [.. Enumerable.Range(0, count).Select(i => new RectD(x, origin + (i * pitch), depth, pitch))];
        }

        if (windowWidth <= 1)
        {
            return [];
        }

        double diameter = RingDiameter * scale;
        double rowPitch = diameter + RingSpacing;
        double rowStack = count * diameter + (count - 1) * RingSpacing;
        // Example: two rings at scale 1 in 300 pt give (300 − 102)/2 − 9 = 90.
        double originX = (windowWidth - rowStack) / 2 - (RingSpacing / 2);
        double y = originY ?? notchHeight;
        return [.. Enumerable.Range(0, count).Select(i => new RectD(originX + (i * rowPitch), y, rowPitch, ContentBelowNotch * scale))];
    }

    /// <summary>
    /// The settings gear's hit area: the trailing gutter of the content row, or the bottom of the strip on a vertical side.
    /// </summary>
    public static RectD SettingsHitRect(double windowWidth, double notchHeight, double? originY = null, double scale = 1, NotchEdge edge = NotchEdge.Top, double windowHeight = 0)
    {
        if (edge.IsVertical())
        {
            double depth = ContentDepth(scale, true);
            double strip = notchHeight + depth;
            // The gear takes the bottom 56 pt of the ring strip; a negative start on the right
            // edge is clamped to 0.
            return new RectD(edge == NotchEdge.Left ? 0 : Math.Max(0, windowWidth - strip), windowHeight - SettingsGutter, strip, SettingsGutter);
        }

        return new RectD(windowWidth - SettingsGutter, originY ?? notchHeight, SettingsGutter, ContentBelowNotch * scale);
    }

    /// <summary>
    /// The detail or sign-in card's hit area in window-local space, padded around the card.
    /// </summary>
    public static RectD CardHitRect(double windowWidth, double notchHeight, int windowCount, int sessionCount = 0, NotchEdge edge = NotchEdge.Top, double scale = 1, bool pace = false, double windowHeight = 0, bool signIn = false, double shift = 0)
    {
        double cardWidth = signIn ? SignInCardWidth : CardWidth;
        double body = signIn ? SignInCardBodyHeight : CardBodyHeight(windowCount, pace, sessionCount);
        double cardHeight = 14 + body;
        if (edge.IsVertical())
        {
            double depth = notchHeight + ContentDepth(scale, true);
            double width = 14 + cardWidth;
            // Centers the card body along the height, with the body as a floor so a short window
            // gives a fixed offset.
            double centered = (Math.Max(windowHeight, body) - body) / 2 - 16;
            if (edge == NotchEdge.Left)
            {
                return new RectD(depth - 12, centered + shift, width + RingCaption, body + ActiveRowHeight);
            }

            return new RectD(windowWidth - depth - width - 16, centered + shift, width + RingCaption, body + ActiveRowHeight);
        }

        // The shift from SignInCardShift moves the hit area with the card.
        double cardLeft = (windowWidth - cardWidth) / 2 - 16 + shift;
        if (edge == NotchEdge.Bottom)
        {
            // On the bottom edge the card sits at the window's local origin, so the hit area
            // starts just below it.
            return new RectD(cardLeft, -12, cardWidth + ActiveRowHeight, cardHeight + RingCaption);
        }

        double bodyTop = notchHeight + ContentBelowNotch * scale;

        return new RectD(cardLeft, bodyTop - 12, cardWidth + ActiveRowHeight, cardHeight + RingCaption);
    }

    private static double ClampAlong(double origin, double min, double max) => max < min ? origin : Math.Min(Math.Max(origin, min), max);
}
