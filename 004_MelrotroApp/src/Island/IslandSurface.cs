/*
 * Hosts the island's content area: one view per tab is created up front, bound to a shared
 * presentation by Attach, and shown in BodyHost according to the presentation's current tab. Until
 * Attach has stored a presentation, Refresh returns without doing anything. Refresh updates the
 * presentation before the chrome and tab views, so they read its new state.
 */
namespace Melrotro.App.Island;
using Avalonia.Controls;
using Melrotro.App.Island.Tabs;
using Melrotro.Core.Island;

internal sealed partial class IslandSurface : UserControl
{
    readonly HomeTabView home = new();
    readonly ShelfTabView shelf = new();
    readonly TimerTabView timer = new();
    readonly AgentsTabView agents = new();
    readonly NotesTabView notes = new();
    readonly TodosTabView todos = new();
    readonly PlaceholderTabView inbox = new();
    readonly PlaceholderTabView mirror = new();
    /// <summary>
    /// Null until Attach runs.
    /// </summary>
    IslandPresentation? model;

    public IslandSurface() => InitializeComponent();

    public void Attach(IslandPresentation presentation, Action openSettings)
    {
        model = presentation;
        Chrome.Bind(presentation, openSettings);
        home.Bind(presentation);
        shelf.Bind(presentation);
        timer.Bind(presentation);
        agents.Bind(presentation);
        notes.Bind(presentation);
        todos.Bind(presentation);
        inbox.Bind(IslandTab.Inbox, presentation.Settings.Appearance.Language);
        mirror.Bind(IslandTab.Mirror, presentation.Settings.Appearance.Language);
        // Shows the presentation's starting tab as soon as the views are bound.
        ShowTab(presentation.Tab);
    }

    public void Refresh()
    {
        if (model is null) return;
        model.Refresh();
        Chrome.Refresh();
        home.Refresh();
        shelf.Refresh();
        timer.Refresh();
        agents.Refresh(model);
        todos.Refresh();
        // Runs last so that a tab change picked up by the refresh is shown.
        ShowTab(model.Tab);
    }

    /// <summary>
    /// False while hidden, or before layout has given the control a positive width.
    /// </summary>
    public bool HitsInteractive => IsVisible && Bounds.Width > 0;

    /// <summary>
    /// Any tab value not listed falls back to the home view. The same view instances are swapped in
    /// each time, so switching tabs keeps their controls.
    /// </summary>
    void ShowTab(IslandTab tab) =>
        BodyHost.Content = tab switch
        {
            IslandTab.Home => home,
            IslandTab.Shelf => shelf,
            IslandTab.Timer => timer,
            IslandTab.Agents => agents,
            IslandTab.Notes => notes,
            IslandTab.Todos => todos,
            IslandTab.Inbox => inbox,
            IslandTab.Mirror => mirror,
            _ => home,
        };
}
