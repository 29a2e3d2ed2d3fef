using Avalonia.Markup.Xaml;
using Avalonia.Controls;

namespace Melrotro.App.Setup.StepViews;

/// <summary>
/// Code-behind for the welcome step; its AXAML turns off compiled bindings, so every binding there
/// resolves by name on the runtime DataContext.
/// </summary>
public sealed class WelcomeStepView : UserControl
{
    public WelcomeStepView() => InitializeComponent();
    /// <summary>
    /// loadXaml false skips AvaloniaXamlLoader.Load and leaves the view empty.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }
    }
}
