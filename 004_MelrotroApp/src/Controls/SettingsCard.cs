using Avalonia;
using Avalonia.Media;

namespace Melrotro.App.Controls;

/// <summary>The rounded plate a settings page groups its rows on.</summary>
public sealed class SettingsCard : Avalonia.Controls.Border
{
    public SettingsCard()
    {
        Background = new SolidColorBrush(Colors.White, 0.05);
        BorderBrush = new SolidColorBrush(Colors.White, 0.08);
        BorderThickness = new Thickness(1);
        CornerRadius = new CornerRadius(12);
        Padding = new Thickness(16, 14);
    }
}
