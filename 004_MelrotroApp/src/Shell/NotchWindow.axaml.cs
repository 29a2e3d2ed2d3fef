using Avalonia.Controls;

namespace Melrotro.App.Shell;

/// <summary>The notch's own window: borderless, transparent, topmost and out of the taskbar.</summary>
internal sealed partial class NotchWindow : Window
{
    public NotchWindow() => InitializeComponent();
}
