/*
 * Avalonia user control whose constructor loads its layout from the paired XAML markup.
 */
using Avalonia.Controls;

namespace Melrotro.App.Settings.PageViews;

public sealed partial class KeysDisplaysPageView : UserControl
{
    public KeysDisplaysPageView()
    {
        InitializeComponent();
    }
}
