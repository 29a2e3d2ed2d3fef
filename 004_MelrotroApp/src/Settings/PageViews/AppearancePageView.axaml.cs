/*
 * Builds the appearance settings view, then marks slider ticks at each whole-unit step across the
 * notch height range.
 */
using Avalonia.Controls;
using Melrotro.Core.Geometry;

namespace Melrotro.App.Settings.PageViews;

public sealed partial class AppearancePageView : UserControl
{
    public AppearancePageView()
    {
        InitializeComponent();
        if (HeightSlider is { } slider)
        {
            // Steps by 1 and includes the maximum, so equal limits still give one tick.
            for (double value = NotchGeometry.NotchHeightMin; value <= NotchGeometry.NotchHeightMax; value += 1)
            {
                slider.Ticks?.Add(value);
            }
        }
    }
}
