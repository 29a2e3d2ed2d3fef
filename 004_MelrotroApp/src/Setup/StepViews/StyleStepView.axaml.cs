using Avalonia.Controls;
using Melrotro.App.Assets;
using Melrotro.App.Controls;
using Melrotro.App.Setup.ViewModels;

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
