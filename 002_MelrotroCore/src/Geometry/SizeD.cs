namespace Melrotro.Core.Geometry;

/// <summary>A 2D size. Pure math — no UI dependencies.</summary>
public readonly record struct SizeD(double Width, double Height);
