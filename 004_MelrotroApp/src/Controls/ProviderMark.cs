using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace Melrotro.App.Controls;

/// <summary>A provider's mark (e.g. "Ollama") at <see cref="Size"/>, drawn by <see cref="ProviderMarks"/>.</summary>
public sealed class ProviderMark : Control
{
    public static readonly StyledProperty<string?> SymbolProperty = AvaloniaProperty.Register<ProviderMark, string?>(nameof(Symbol));
    public static readonly StyledProperty<double> SizeProperty = AvaloniaProperty.Register<ProviderMark, double>(nameof(Size), 16d);
    public static readonly StyledProperty<IBrush?> ForegroundProperty = AvaloniaProperty.Register<ProviderMark, IBrush?>(nameof(Foreground), Brushes.White);

    static ProviderMark()
    {
        AffectsRender<ProviderMark>(SymbolProperty, ForegroundProperty);
        AffectsMeasure<ProviderMark>(SizeProperty);
    }

    public string? Symbol { get => GetValue(SymbolProperty); set => SetValue(SymbolProperty, value); }
    public double Size { get => GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
    public IBrush? Foreground { get => GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }

    protected override Size MeasureOverride(Size availableSize) => new(Size, Size);

    public override void Render(DrawingContext context)
    {
        if (Symbol is not { Length: > 0 } symbol || Foreground is not { } brush) return;
        var box = new Rect((Bounds.Width - Size) / 2, (Bounds.Height - Size) / 2, Size, Size);
        ProviderMarks.Draw(context, symbol, box, brush, symbol);
    }
}
