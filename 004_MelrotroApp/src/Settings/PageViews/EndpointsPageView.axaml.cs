/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace Melrotro.App.Settings.PageViews;

public sealed partial class EndpointsPageView : UserControl
{
    public EndpointsPageView()
    {
        // Without this call, the control shows none of its markup content.
        InitializeComponent();
    }

}
