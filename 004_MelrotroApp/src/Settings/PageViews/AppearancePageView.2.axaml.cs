using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Melrotro.App.Settings;

namespace Melrotro.App.Settings.PageViews;

public sealed class AppearancePageView : UserControl
{
    public AppearancePageView()
    {
        // Loads the companion markup; without this call the view stays empty.
        AvaloniaXamlLoader.Load(this);
    }
}
