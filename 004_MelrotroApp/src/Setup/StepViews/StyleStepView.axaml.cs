using Avalonia.Controls;
using Melrotro.App.Controls;

namespace Melrotro.App.Setup.StepViews;

public sealed partial class StyleStepView : UserControl
{
    /// <summary>
    /// Compiled bindings expect a SetupViewModel DataContext, set by the hosting wizard.
    /// </summary>
    public StyleStepView()
    {
        InitializeComponent();
    }
}
