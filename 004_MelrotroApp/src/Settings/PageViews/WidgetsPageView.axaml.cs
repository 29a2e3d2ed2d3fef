/*
 * Avalonia user control whose layout comes entirely from its paired XAML markup.
 */
using Avalonia.Controls;

namespace Melrotro.App.Settings.PageViews;

public sealed partial class WidgetsPageView : UserControl
{
    public WidgetsPageView()
    {
        // Builds the control tree from the XAML; without it the control stays empty.
        InitializeComponent();
    }
}
