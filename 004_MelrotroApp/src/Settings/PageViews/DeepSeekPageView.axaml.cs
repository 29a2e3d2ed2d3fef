using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Metadata;
using Melrotro.App.Settings.Pages;
using Melrotro.App.Controls;
using System.Runtime.CompilerServices;

namespace Melrotro.App.Settings.PageViews;

public sealed partial class DeepSeekPageView : UserControl
{
    /// <summary>
    /// Loads the compiled XAML, whose bindings assume a DeepSeekPageViewModel DataContext set by
    /// the caller.
    /// </summary>
    public DeepSeekPageView()
        => InitializeComponent(true);
}
