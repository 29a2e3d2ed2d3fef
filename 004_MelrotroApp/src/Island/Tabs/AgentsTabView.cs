/*
 * Shows one card per usage reading: a ring with the first window's percent and the reading's name
 * below it. Each Refresh rebuilds the whole row, and Bind just runs the first refresh.
 */
namespace Melrotro.App.Island.Tabs;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using Melrotro.Core.Usage;

internal sealed partial class AgentsTabView : UserControl
{
    public AgentsTabView() => InitializeComponent();

    public void Bind(IslandPresentation presentation) => Refresh(presentation);

    public void Refresh(IslandPresentation presentation)
    {
        if (presentation is null) return;
        // A null reading list is handled like an empty one, which ends in the message below.
        var readings = presentation.Readings ?? Array.Empty<UsageReading>();
        RingRow.Items.Clear();
        foreach (var reading in readings)
        {
            // A reading with no windows shows 0. Only the first window counts toward the ring.
            var percent = reading.Windows is { Count: > 0 } windows ? windows[0].PercentUsed : 0;
            var card = new StackPanel { Width = 100, HorizontalAlignment = HorizontalAlignment.Center, Spacing = 6 };
            var ring = new Grid { Width = 72, Height = 72 };
            ring.Children.Add(new Ellipse { Width = 72, Height = 72, Stroke = new SolidColorBrush(Color.FromArgb(51, 255, 255, 255)), StrokeThickness = 6 });
            // Format 0.# keeps at most one decimal, so 12.34 shows as 12.3% and 50 as 50%.
            ring.Children.Add(new TextBlock { Text = $"{percent:0.#}%", FontSize = 16, FontWeight = FontWeight.Bold, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center });
            card.Children.Add(ring);
            card.Children.Add(new TextBlock { Text = reading.Name, FontSize = 11, Foreground = new SolidColorBrush(Color.FromArgb(170, 255, 255, 255)), TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap });
            RingRow.Items.Add(card);
        }
        // Added after the loop, so the message appears only when there were no readings.
        if (readings.Count == 0) RingRow.Items.Add(new TextBlock { Text = "Nenhuma conta conectada.", Foreground = new SolidColorBrush(Color.FromArgb(136, 255, 255, 255)), Margin = new Thickness(20) });
    }
}
