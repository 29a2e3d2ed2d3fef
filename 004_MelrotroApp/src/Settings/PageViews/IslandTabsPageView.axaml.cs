using Avalonia.Controls;

namespace Melrotro.App.Settings.PageViews;

/// <summary>
/// アイランドのタブ設定ページ。
/// </summary>
public sealed partial class IslandTabsPageView : UserControl
{
    public IslandTabsPageView()
    {
        // Loads the XAML, whose compiled bindings expect an IslandTabsPageViewModel DataContext.
        InitializeComponent();
    }
}
