/*
 * Avalonia user control whose constructor only loads its markup-defined layout through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace Melrotro.App.Setup.StepViews;

public sealed partial class MusicStepView : UserControl
{
    public MusicStepView()
    {
        InitializeComponent();
    }
}
