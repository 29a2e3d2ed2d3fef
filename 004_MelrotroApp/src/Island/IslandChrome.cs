using Avalonia.Controls;
using Avalonia.Layout;
using Melrotro.Core.Island;

namespace Melrotro.App.Island;

/// <summary>The island's top bar: a button per enabled tab, and the gear that opens Settings.</summary>
internal sealed class IslandChrome : UserControl
{
    readonly StackPanel tabs = new() { Orientation = Orientation.Horizontal, Spacing = 4 };
    IslandPresentation? model;

    public IslandChrome()
    {
        var gear = new Button { Content = "⚙", Classes = { "islandChrome" }, HorizontalAlignment = HorizontalAlignment.Right };
        gear.Click += (_, _) => openSettings?.Invoke();
        Content = new DockPanel { Children = { gear, tabs } };
        DockPanel.SetDock(gear, Dock.Right);
    }

    Action? openSettings;

    public void Bind(IslandPresentation presentation, Action openSettings)
    {
        model = presentation;
        this.openSettings = openSettings;
        Refresh();
    }

    public void Refresh()
    {
        if (model is null) return;
        var language = model.Settings.Appearance.Language;
        tabs.Children.Clear();
        foreach (var tab in model.Settings.Island.Tabs)
        {
            var button = new Button { Content = tab.Title(language), Classes = { "islandChrome" } };
            if (tab == model.Tab) button.Classes.Add("selected");
            button.Click += (_, _) => model.Host.State.SelectTab(tab, model.Settings.Island.Tabs);
            tabs.Children.Add(button);
        }
    }
}
