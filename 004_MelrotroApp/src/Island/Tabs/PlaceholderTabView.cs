/*
 * Shows a dimmed, centered label as the tab's entire content; Bind fills it with the tab's title
 * in the given language plus a fixed suffix.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Melrotro.Core.Island;
using Melrotro.Core.Settings;

namespace Melrotro.App.Island.Tabs;

/// <summary>Mantém a casca funcional enquanto Avisos / Espelho ainda não têm UI dedicada.</summary>
internal sealed partial class PlaceholderTabView : UserControl
{
    private readonly TextBlock label;

    public PlaceholderTabView()
    {
        // The label is created once here, so each Bind call only overwrites its text.
        Content = label = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Opacity = 0.5,
        };
    }

    public void Bind(IslandTab tab, AppLanguage language)
    {
        label.Text = tab.Title(language) + " — em implementação";
    }
}
