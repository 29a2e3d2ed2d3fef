using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Melrotro.App.Settings;

namespace Melrotro.App.Controls;

/// <summary>
/// A row of <see cref="SegmentChoice"/> buttons side by side; the picked one carries the
/// <c>selected</c> class next to <c>segment</c>.
/// </summary>
public sealed class SettingsSegment : ItemsControl
{
    public SettingsSegment()
    {
        ItemsPanel = new FuncTemplate<Panel?>(() => new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2 });
        ItemTemplate = new FuncDataTemplate<SegmentChoice>((_, _) =>
        {
            var button = new Button
            {
                Classes = { "segment" },
                [!ContentControl.ContentProperty] = new Binding(nameof(SegmentChoice.Title)),
                [!Button.CommandProperty] = new Binding(nameof(SegmentChoice.PickCommand)),
            };
            button.BindClass("selected", new Binding(nameof(SegmentChoice.IsSelected)), null!);
            return button;
        });
    }

    protected override Type StyleKeyOverride => typeof(ItemsControl);
}
