/*
 * Code-behind for a user control whose content comes from its paired XAML markup.
 */
using Avalonia.Markup.Xaml;

namespace Melrotro.App.Settings.PageViews;

public sealed partial class LicensePageView : Avalonia.Controls.UserControl
{
    public LicensePageView()
    {
        // Builds the XAML-defined content; without this call the control stays empty.
        InitializeComponent();
    }
}
