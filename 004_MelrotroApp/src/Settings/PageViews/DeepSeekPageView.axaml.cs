/*
 * Avalonia user control whose constructor just loads its paired AXAML layout.
 */
using Avalonia.Controls;

namespace Melrotro.App.Settings.PageViews;

public sealed partial class DeepSeekPageView : UserControl
{
    /// <summary>
    /// Controls declared in the markup exist only after InitializeComponent runs.
    /// </summary>
    public DeepSeekPageView()
        => InitializeComponent();
}
