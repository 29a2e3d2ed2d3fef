/*
 * Code-behind for a user control whose layout is defined in its paired markup.
 */
using Avalonia.Controls;

namespace Melrotro.App.Setup.StepViews;

public sealed partial class LicenseStepView : UserControl
{
    /// <summary>
    /// Loads the paired markup; without this call the control shows nothing.
    /// </summary>
    public LicenseStepView() => InitializeComponent();
}
