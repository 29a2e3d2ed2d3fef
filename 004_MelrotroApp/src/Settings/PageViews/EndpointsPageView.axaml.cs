using System.Diagnostics.CodeAnalysis;

using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Melrotro.App.Settings.PageViews;

/// <summary>
/// Code-behind for the endpoints settings page; all state and commands come from
/// EndpointsPageViewModel.
/// </summary>
public sealed class EndpointsPageView : UserControl
{
    public EndpointsPageView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Passing false skips loading the XAML, leaving the control without content.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
