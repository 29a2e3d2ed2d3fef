using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Melrotro.App.Notch;

namespace Melrotro.App.Controls;

/// <summary>
/// The round seal a setup step opens with: a disc in <see cref="SealBrush"/> under a soft glow,
/// a glyph (a <see cref="VectorMark"/> or a geometry) in its middle, and an optional small
/// overlay disc with its own mark at the lower right.
/// </summary>
public sealed class SealBadge : Control
{
    public static readonly StyledProperty<IBrush?> SealBrushProperty = AvaloniaProperty.Register<SealBadge, IBrush?>(nameof(SealBrush));
    public static readonly StyledProperty<VectorMark?> SymbolProperty = AvaloniaProperty.Register<SealBadge, VectorMark?>(nameof(Symbol));
    public static readonly StyledProperty<Geometry?> GlyphGeometryProperty = AvaloniaProperty.Register<SealBadge, Geometry?>(nameof(GlyphGeometry));
    /// <summary>The glyph's share of the seal's diameter.</summary>
    public static readonly StyledProperty<double> GlyphScaleProperty = AvaloniaProperty.Register<SealBadge, double>(nameof(GlyphScale), 0.5);
    public static readonly StyledProperty<IBrush?> GlyphBrushProperty = AvaloniaProperty.Register<SealBadge, IBrush?>(nameof(GlyphBrush), Brushes.White);
    /// <summary>The glow's opacity around the seal; 0 draws none.</summary>
    public static readonly StyledProperty<double> GlowProperty = AvaloniaProperty.Register<SealBadge, double>(nameof(Glow), 0.2);
    public static readonly StyledProperty<VectorMark?> OverlaySymbolProperty = AvaloniaProperty.Register<SealBadge, VectorMark?>(nameof(OverlaySymbol));
    public static readonly StyledProperty<IBrush?> OverlayBrushProperty = AvaloniaProperty.Register<SealBadge, IBrush?>(nameof(OverlayBrush));

    static SealBadge() => AffectsRender<SealBadge>(SealBrushProperty, SymbolProperty, GlyphGeometryProperty, GlyphScaleProperty,
        GlyphBrushProperty, GlowProperty, OverlaySymbolProperty, OverlayBrushProperty);

    public IBrush? SealBrush { get => GetValue(SealBrushProperty); set => SetValue(SealBrushProperty, value); }
    public VectorMark? Symbol { get => GetValue(SymbolProperty); set => SetValue(SymbolProperty, value); }
    public Geometry? GlyphGeometry { get => GetValue(GlyphGeometryProperty); set => SetValue(GlyphGeometryProperty, value); }
    public double GlyphScale { get => GetValue(GlyphScaleProperty); set => SetValue(GlyphScaleProperty, value); }
    public IBrush? GlyphBrush { get => GetValue(GlyphBrushProperty); set => SetValue(GlyphBrushProperty, value); }
    public double Glow { get => GetValue(GlowProperty); set => SetValue(GlowProperty, value); }
    public VectorMark? OverlaySymbol { get => GetValue(OverlaySymbolProperty); set => SetValue(OverlaySymbolProperty, value); }
    public IBrush? OverlayBrush { get => GetValue(OverlayBrushProperty); set => SetValue(OverlayBrushProperty, value); }

    public override void Render(DrawingContext context)
    {
        // The seal sits inside a margin the glow spreads into.
        var side = Math.Min(Bounds.Width, Bounds.Height);
        var center = new Point(Bounds.Width / 2, Bounds.Height / 2);
        var radius = side * 0.42;
        if (Glow > 0 && SealBrush is not null)
        {
            using (context.PushOpacity(Glow)) context.DrawEllipse(SealBrush, null, center, side / 2, side / 2);
        }
        context.DrawEllipse(SealBrush, null, center, radius, radius);

        var glyph = radius * 2 * GlyphScale;
        // An empty geometry (a placeholder mark) has no size to scale, so it draws nothing.
        if (GlyphGeometry is { Bounds.Size: { Width: > 0 } or { Height: > 0 } } geometry && GlyphBrush is { } ink)
        {
            // The geometry is scaled to fit the glyph square and centred on the seal.
            var bounds = geometry.Bounds;
            var scale = glyph / Math.Max(bounds.Width, bounds.Height);
            var fit = Matrix.CreateTranslation(-bounds.Center.X, -bounds.Center.Y) * Matrix.CreateScale(scale, scale) * Matrix.CreateTranslation(center.X, center.Y);
            using (context.PushTransform(fit)) context.DrawGeometry(ink, null, geometry);
        }
        else if (VectorIcon.SymbolFor(Symbol) is { } mark && GlyphBrush is { } brush)
        {
            // IslandIcons draws a mark over 1.5× the size handed in.
            IslandIcons.Draw(context, mark, glyph / 1.5, brush, new Rect(center.X - radius, center.Y - radius, radius * 2, radius * 2), filled: true);
        }

        if (VectorIcon.SymbolFor(OverlaySymbol) is not { } overlay) return;
        var small = radius * 0.36;
        var at = new Point(center.X + radius * 0.68, center.Y + radius * 0.68);
        context.DrawEllipse(OverlayBrush, new Pen(Brushes.Black, small * 0.18), at, small, small);
        IslandIcons.Draw(context, overlay, small / 1.5, Brushes.White, new Rect(at.X - small, at.Y - small, small * 2, small * 2), filled: true);
    }
}
