using Avalonia.Controls;

namespace Melrotro.App.Settings.PageViews;

/// <summary>
/// Island tabs settings page.
/// </summary>
public sealed partial class IslandTabsPageView : UserControl
{
    public IslandTabsPageView()
    {
        // Loads the XAML, whose compiled bindings expect an IslandTabsPageViewModel DataContext.
        InitializeComponent();
    }
}
