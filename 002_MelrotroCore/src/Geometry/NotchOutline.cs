using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Melrotro.Core.Settings;

namespace Melrotro.Core.Geometry;

/// <summary>
/// The platform-independent outline of the Notch Panel, expressed as path commands in the
/// panel's drawing coordinates. Pure math, testable without a window.
/// </summary>
public static class NotchOutline
{
    /// <summary>
    /// The panel contour inside <paramref name="rect"/> (the panel width × depth frame).
    ///
    /// An edge-attached panel is drawn as a strip along the attach edge, rounded bottom corners of
    /// <paramref name="bottomRadius"/>, and — only when <paramref name="shoulder"/> is above zero —
    /// curved shoulders that flare out along the attach edge. The contour is drawn for the top edge
    /// and then mapped onto the chosen edge.
    ///
    /// A <paramref name="floating"/> panel is a free-standing rounded rectangle instead.
    /// </summary>
    public static IReadOnlyList<PathCommand> Path(RectD rect, NotchEdge edge, double bottomRadius, double shoulder, bool floating)
    {
        // Checked before any edge mapping: a floating panel ignores the edge and the shoulder and
        // uses the rect as it stands.
        if (floating)
        {
            // Floating notch: a free-standing rounded rectangle. The radius is clamped to half
            // the smaller side.
            double floatRadius = Math.Max(0, Math.Min(bottomRadius, Math.Min(rect.Width, rect.Height) / 2));
            // Example: a 200 × 30 rect with radius 20 clamps to 15, so the short sides become two
            // half-circles.
            return RoundedRect(rect, floatRadius);
        }

        // For Left and Right the panel's width runs down the screen, so width and depth swap
        // before the contour is built.
        bool vertical = edge.IsVertical();
        double width = vertical ? rect.Height : rect.Width;
        double depth = vertical ? rect.Width : rect.Height;

        // Left and Bottom mirror the plane, which reverses the direction of the arcs.
        bool flips = edge == NotchEdge.Left || edge == NotchEdge.Bottom;

        // The contour is built in a local frame whose origin is the attach edge's start, then each
        // vertex is moved into the rect.
        return Hanging(width, depth, bottomRadius, shoulder)
            .Select(command => Transform(command, p => Reorient(p, edge, depth, rect), flips))
            .ToList();
    }

    /// <summary>
    /// The contour for a panel hanging from the top edge. The top strip runs along the attach edge,
    /// widened by the shoulder on each side. With a nonzero shoulder each side curves in from the
    /// strip to the side edge; the bottom corners are rounded with the clamped radius. With
    /// <paramref name="shoulder"/> ≈ 0 the sides meet the attach edge at a right angle.
    /// </summary>
    private static List<PathCommand> Hanging(double width, double height, double radius, double shoulder)
    {
        // An empty or inverted frame yields no commands at all, not even a MoveTo or a Close.
        if (width <= 0 || height <= 0)
        {
            return [];
        }
        // The radius may not exceed half the width, so the two corners never overlap, nor the
        // depth. Example: width 100, depth 30, radius 60 gives r = 30.
        double r = Math.Max(0, Math.Min(Math.Min(radius, width / 2), height));
        // The shoulder flare, capped at 40 and never reaching into the bottom corners.
        double s = Math.Max(0, Math.Min(Math.Min(shoulder, height - r), 40));

        // The top strip starts and ends at -s and width + s, outside the frame, so the shoulders
        // reach past the panel's width.
        var path = new List<PathCommand>
        {
            new PathCommand.MoveTo(new PointD(-s, 0)),
            new PathCommand.LineTo(new PointD(width + s, 0)),
        };
        if (s > 0)
        {
            // The control point sits on the frame's corner, so the curve leaves the strip flat and
            // meets the side vertically.
            path.Add(new PathCommand.QuadTo(new PointD(width, 0), new PointD(width, s)));
        }
        path.Add(new PathCommand.LineTo(new PointD(width, height - r)));
        if (r > 0)   // bottom-right
        {
            // Arcs state only the endpoint and radius; the start is the previous command's point,
            // so the preceding LineTo must end where the arc begins.
            path.Add(new PathCommand.ArcTo(new PointD(width - r, height), r, Clockwise: true));
        }
        path.Add(new PathCommand.LineTo(new PointD(r, height)));
        if (r > 0)   // bottom-left
        {
            path.Add(new PathCommand.ArcTo(new PointD(0, height - r), r, Clockwise: true));
        }
        // With s = 0 this returns to the start point, and Close adds no visible segment.
        path.Add(new PathCommand.LineTo(new PointD(0, s)));
        if (s > 0)
        {
            // Ends exactly at the MoveTo point (-s, 0), so the outline closes without a gap.
            path.Add(new PathCommand.QuadTo(new PointD(0, 0), new PointD(-s, 0)));
        }
        path.Add(new PathCommand.Close());
        return path;
    }

    private static List<PathCommand> RoundedRect(RectD rect, double r)
    {
        // No clamping happens here; callers pass a radius already limited to half the smaller
        // side.
        double x0 = rect.MinX, y0 = rect.MinY, x1 = rect.MaxX, y1 = rect.MaxY;
        // Written into a pre-sized span: a rounded rect always has 4 corners + 4 edges + the
        // start and the close; a square one has 4 edges and the close.
        if (r <= 0)
        {
            var closed = new List<PathCommand>(5);
            // SetCount exposes five default slots that the span writes in place; every index must
            // be filled before the list is returned.
            CollectionsMarshal.SetCount(closed, 5);
            Span<PathCommand> squares = CollectionsMarshal.AsSpan(closed);
            squares[0] = new PathCommand.MoveTo(new PointD(x0, y0));
            squares[1] = new PathCommand.LineTo(new PointD(x1, y0));
            squares[2] = new PathCommand.LineTo(new PointD(x1, y1));
            squares[3] = new PathCommand.LineTo(new PointD(x0, y1));
            squares[4] = new PathCommand.Close();
            return closed;
        }
        var rounded = new List<PathCommand>(10);
        // Ten slots: MoveTo, four edges, four corner arcs and Close. Changing the count without
        // the writes leaves default entries behind.
        CollectionsMarshal.SetCount(rounded, 10);
        Span<PathCommand> commands = CollectionsMarshal.AsSpan(rounded);
        // Starts after the top-left corner so the last arc can end back on the start point.
        commands[0] = new PathCommand.MoveTo(new PointD(x0 + r, y0));
        commands[1] = new PathCommand.LineTo(new PointD(x1 - r, y0));
        commands[2] = new PathCommand.ArcTo(new PointD(x1, y0 + r), r, Clockwise: true);
        commands[3] = new PathCommand.LineTo(new PointD(x1, y1 - r));
        commands[4] = new PathCommand.ArcTo(new PointD(x1 - r, y1), r, Clockwise: true);
        commands[5] = new PathCommand.LineTo(new PointD(x0 + r, y1));
        commands[6] = new PathCommand.ArcTo(new PointD(x0, y1 - r), r, Clockwise: true);
        commands[7] = new PathCommand.LineTo(new PointD(x0, y0 + r));
        commands[8] = new PathCommand.ArcTo(new PointD(x0 + r, y0), r, Clockwise: true);
        commands[9] = new PathCommand.Close();
        return rounded;
    }

    /// <summary>
    /// Maps the horizontal hanging contour into the rect for the given edge. Top is a translation,
    /// Bottom mirrors vertically, Left swaps the axes and Right swaps them and mirrors the depth.
    /// </summary>
    private static PointD Reorient(PointD p, NotchEdge edge, double depth, RectD rect) =>
        edge switch
        {
            NotchEdge.Bottom => new PointD(p.X + rect.X, depth - p.Y + rect.Y),
            NotchEdge.Left => new PointD(p.Y + rect.X, p.X + rect.Y),
            NotchEdge.Right => new PointD(depth - p.Y + rect.X, p.X + rect.Y),
            _ => new PointD(p.X + rect.X, p.Y + rect.Y),
        };

    /// <summary>
    /// Maps every vertex of a path, rewriting a clockwise arc as a counter-clockwise one (and
    /// vice versa) when the transform mirrors the plane.
    /// </summary>
    private static PathCommand Transform(
        PathCommand command,
        Func<PointD, PointD> transform,
        bool flips = false) =>
        command switch
        {
            PathCommand.MoveTo m => new PathCommand.MoveTo(transform(m.Point)),
            PathCommand.LineTo l => new PathCommand.LineTo(transform(l.Point)),
            PathCommand.QuadTo q => new PathCommand.QuadTo(transform(q.Control), transform(q.Point)),
            PathCommand.ArcTo a => new PathCommand.ArcTo(transform(a.Point), a.Radius, flips != a.Clockwise),
            PathCommand.Close c => c,
            _ => command,
        };

    /// <summary>All vertices of a path, for bounds tests: curves and arcs contribute their endpoint only.</summary>
    public static IEnumerable<PointD> Points(IEnumerable<PathCommand> path) =>
        path.SelectMany<PathCommand, PointD>(
            c => c switch
            {
                PathCommand.MoveTo m => [m.Point],
                PathCommand.LineTo l => [l.Point],
                PathCommand.QuadTo q => [q.Point],
                PathCommand.ArcTo a => [a.Point],
                _ => [],
            });
}
