using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

namespace Melrotro.App.Setup.StepViews;

public sealed partial class QuickSettingsStepView : UserControl
{
    public QuickSettingsStepView() => InitializeComponent();

}
