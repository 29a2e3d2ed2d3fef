using Avalonia.Controls;

namespace Melrotro.App.Settings.PageViews;

/// <summary>
/// LM Studio provider page.
/// </summary>
public sealed partial class LmStudioPageView : UserControl
{
    /// <summary>
    /// Bindings in the paired markup resolve against the DataContext supplied by the parent.
    /// </summary>
    public LmStudioPageView()
    {
        // Must run first; it loads the markup that declares every bound control.
        InitializeComponent();
    }
}
