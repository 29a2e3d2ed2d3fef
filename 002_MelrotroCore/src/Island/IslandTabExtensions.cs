/*
 * Provides the island's tab order, default lineup and localized titles. AllCases follows the
 * enum's declaration order, and DefaultEnabled returns that same list, so every known tab is
 * enabled by default. LegacyDefault is the shorter lineup that saved settings are compared
 * against. Title picks a Portuguese or English label for each tab through Copy.Text.
 */
using Melrotro.Core.Localization;
using Melrotro.Core.Settings;

namespace Melrotro.Core.Island;

public static class IslandTabExtensions
{
    public static IReadOnlyList<IslandTab> AllCases { get; } =
        Enum.GetValues<IslandTab>();

    /// The lineup older builds saved as their default. Settings files that still hold it
    /// upgrade once to the full lineup.
    public static IReadOnlyList<IslandTab> LegacyDefault { get; } = [
        IslandTab.Home, IslandTab.Inbox, IslandTab.Shelf, IslandTab.Timer, IslandTab.Agents];

    public static IReadOnlyList<IslandTab> DefaultEnabled => AllCases;

    /// <summary>
    /// Any value not matched above, including Agents or an undefined value, falls through to the
    /// Agents label.
    /// </summary>
    public static string Title(this IslandTab tab, AppLanguage language) => tab switch
    {
        IslandTab.Home => Copy.Text("Início", "Home", language),
        IslandTab.Mirror => Copy.Text("Espelho", "Mirror", language),
        IslandTab.Inbox => Copy.Text("Avisos", "Inbox", language),
        IslandTab.Shelf => Copy.Text("Bandeja", "Tray", language),
        IslandTab.Timer => Copy.Text("Timer", "Timer", language),
        IslandTab.Notes => Copy.Text("Notas", "Notes", language),
        IslandTab.Todos => Copy.Text("Tarefas", "Todos", language),
        IslandTab.Calendar => Copy.Text("Calendário", "Calendar", language),
        IslandTab.Shortcuts => Copy.Text("Atalhos", "Shortcuts", language),
        _ => Copy.Text("Agentes", "Agents", language),
    };
}
