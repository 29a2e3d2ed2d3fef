/*
 * Each vector path step is a nested sealed record deriving from one abstract record, so a consumer
 * can pattern-match on the step kind.
 */
namespace Melrotro.Core.Geometry;

/// <summary>
/// One step of a vector path.
/// </summary>
public abstract record PathCommand
{
    public sealed record MoveTo(PointD Point) : PathCommand;
    public sealed record LineTo(PointD Point) : PathCommand;
    /// <summary>
    /// Control bends the quadratic curve; Point is where it ends.
    /// </summary>
    public sealed record QuadTo(PointD Control, PointD Point) : PathCommand;
    public sealed record ArcTo(PointD Point, double Radius, bool Clockwise) : PathCommand;
    public sealed record Close : PathCommand;
}
