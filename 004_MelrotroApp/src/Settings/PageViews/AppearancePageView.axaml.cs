using Avalonia.Controls;

namespace Melrotro.App.Settings.PageViews;

public sealed partial class AppearancePageView : UserControl
{
    public AppearancePageView()
    {
        InitializeComponent();
    }
}
