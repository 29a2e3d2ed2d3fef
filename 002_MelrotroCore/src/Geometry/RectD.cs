namespace Melrotro.Core.Geometry;

/// <summary>
/// An axis-aligned rectangle in double-precision space, expressed as origin, width and
/// height. Pure math — no UI dependencies.
/// </summary>
public record struct RectD(double X, double Y, double Width, double Height)
{
    /// <summary>Convenience initializer from an origin and size.</summary>
    public RectD(PointD origin, SizeD size) : this(origin.X, origin.Y, size.Width, size.Height)
    {
    }

    /// <summary>
    /// Width and Height are not checked, so a negative size makes Max smaller than Min.
    /// </summary>
    public double MinX => X;
    public double MaxX => X + Width;
    public double MidX => X + Width / 2;

    public double MinY => Y;
    public double MaxY => Y + Height;
    public double MidY => Y + Height / 2;

    /// <summary>
    /// Size and Origin are built fresh on each read from the four stored fields.
    /// </summary>
    public SizeD Size => new(Width, Height);
    public PointD Origin => new(X, Y);

    /// <summary>Whether a point lies within the rect bounds.</summary>
    public bool Contains(PointD point) =>
        point.X >= MinX && point.X < MaxX && point.Y >= MinY && point.Y < MaxY;
}
