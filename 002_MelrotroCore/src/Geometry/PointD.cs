namespace Melrotro.Core.Geometry;

/// <summary>
/// A 2D point in double-precision screen or view space. Pure math — no UI dependencies —
/// so geometry stays testable.
/// </summary>
public readonly record struct PointD(double X, double Y);
