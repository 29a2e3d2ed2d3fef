using Avalonia.Controls;

namespace Melrotro.App.Setup.StepViews;

public sealed partial class StyleStepView : UserControl
{
    /// <summary>
    /// Compiled bindings expect a StyleStepViewModel DataContext, set by the hosting wizard.
    /// </summary>
    public StyleStepView()
    {
        InitializeComponent();
    }
}
