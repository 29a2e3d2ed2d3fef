/*
 * Backs a settings page with two parts: switches for which tabs the island shows, and a searchable
 * list of launch shortcuts that can be turned on, added or removed. Tab rows are built once, but
 * shortcut rows are rebuilt from the current snapshot whenever the island settings reload or the
 * search text changes. Each row holds callbacks into this view model, and each callback passes a
 * transform of the island settings to Island. Names are always matched ordinal and
 * case-insensitive, so "Code" and "code" count as one shortcut.
 */
using Melrotro.Core.Island;
using Melrotro.Core.Settings;
using Melrotro.App.Controls;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Melrotro.App.Settings.Pages;

/// <summary>Which tabs the island has, and its launch shortcuts.</summary>
public sealed partial class IslandTabsPageViewModel : SettingsPageViewModel
{
    public IslandTabsPageViewModel(Melrotro.Platform.NotchServices services)
        : base(services)
    {
        var language = Language;
        // Tab rows are created once, in IslandTabExtensions.AllCases order, with titles in the
        // language read at construction; later reloads only update their on state.
        Tabs = [.. IslandTabExtensions.AllCases
            .Select(tab => new TabRow(
                tab,
                tab.Title(language),
                Snapshot.Island.Tabs.Contains(tab),
                on => Toggle(tab, on)))];

        // The collection and the discovered list must both exist before Reload, because rebuilding
        // the shortcut rows reads both.
        Shortcuts = new ObservableCollection<ShortcutRow>();
        // The discovered shortcuts are fetched only here, so shortcuts added to the machine later
        // appear only when the page is created again.
        discovered = services.Platform.Apps.Shortcuts();
        Reload();
    }

    public override VectorMark? HeaderMark => VectorMark.Grid2x2Fill;
    public override string HeaderTint => "#F28033";
    public override string HeaderTitle => Text("Abas da ilha", "Island Tabs");
    public override string HeaderSubtitle =>
        Text("As abas dentro da ilha aberta.", "The tabs inside the open island.");

    public IReadOnlyList<TabRow> Tabs { get; }

    public ObservableCollection<ShortcutRow> Shortcuts { get; }

    public string ShortcutsSection => Text("Atalhos", "Shortcuts");
    public string ShortcutsNote => Text(
        "Os atalhos ligados aparecem no widget Atalhos da aba Início (até 4). " +
        "Eles vêm do Menu Iniciar e da Área de Trabalho, ou você adiciona os seus " +
        "abaixo.",
        "Shortcuts you turn on show up in the Home tab's Shortcuts widget (up to " +
        "4). They come from the Start Menu and Desktop, or you add your own below.");
    public string NoShortcutsNote =>
        Text("Nenhum atalho encontrado neste PC.", "No shortcuts found on this PC.");
    public string SearchPrompt => Text("Buscar atalhos", "Search shortcuts");

    public string CustomSection => Text("Adicionar atalho", "Add a shortcut");
    public string CustomNote => Text(
        "Um programa, pasta, arquivo, site ou comando. Ex.: C:\\Projetos, " +
        "https://github.com ou code C:\\Projetos\\app",
        "A program, folder, file, website or command. E.g. C:\\Projects, " +
        "https://github.com or code C:\\Projects\\app");
    public string NamePrompt => Text("Nome", "Name");
    public string TargetPrompt => Text("Caminho, URL ou comando", "Path, URL or command");
    public string AddTitle => Text("Adicionar", "Add");
    public string RemoveTitle => Text("Remover", "Remove");
    public bool HasShortcuts => Shortcuts.Count > 0;

    public string IntroTitle => Text(
        "Boas-vindas e tutorial de gestos", "Welcome and gesture tutorial");
    public string IntroButton => Text("Mostrar de novo", "Show again");

    /// <summary>Brings the first-run welcome back.</summary>
    [RelayCommand]
    private void ShowIntroAgain() => Island(island => island with { IntroSeen = false });

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(AddCustomCommand))]
    private string draftName = string.Empty;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(AddCustomCommand))]
    private string draftTarget = string.Empty;

    [ObservableProperty]
    private string shortcutFilter = string.Empty;

    /// <summary>
    /// Every filter edit recreates all shortcut rows from the snapshot, not just hides some of
    /// them.
    /// </summary>
    partial void OnShortcutFilterChanged(string value) => RebuildShortcuts();

    /// <summary>
    /// Both fields must be non-blank after trimming; NotifyCanExecuteChangedFor on the two drafts
    /// re-evaluates this each time either one is edited.
    /// </summary>
    private bool CanAddCustom => DraftName.Trim().Length > 0 && DraftTarget.Trim().Length > 0;

    [RelayCommand(CanExecute = nameof(CanAddCustom))]
    private void AddCustom()
    {
        var shortcut = new LaunchShortcut(DraftName.Trim(), DraftTarget.Trim());
        // Any custom shortcut or enabled name equal to the new name, ignoring case, is dropped
        // first, so adding "code" replaces an existing "Code" and turns it on at the end of the
        // list.
        Island(island => island with
        {
            CustomShortcuts =
            [
                .. island.CustomShortcuts.Where(c => !SameName(c.Name, shortcut.Name)),
                shortcut,
            ],
            ShortcutNames =
            [
                .. island.ShortcutNames.Where(n => !SameName(n, shortcut.Name)),
                shortcut.Name,
            ],
        });
        // The drafts are cleared only after the settings change, which also disables the command
        // again.
        DraftName = string.Empty;
        DraftTarget = string.Empty;
    }

    protected override void Load()
    {
        var island = Snapshot.Island;
        foreach (var row in Tabs)
        {
            // SetWithoutSaving keeps this sync from the snapshot from calling Toggle and writing
            // the same state back.
            row.SetWithoutSaving(island.Tabs.Contains(row.Tab));
        }

        RebuildShortcuts();
    }

    private readonly IReadOnlyList<LaunchShortcut> discovered;

    private void RebuildShortcuts()
    {
        var island = Snapshot.Island;
        var chosen = island.CustomShortcuts;
        // Custom shortcuts are passed as the first argument and discovered ones as the second.
        var all = LaunchShortcuts.Merge(chosen, discovered).ToList();
        // An enabled name that matches no known shortcut still gets a row with an empty target, so
        // it can be seen and turned off.
        foreach (var name in island.ShortcutNames)
        {
            if (!all.Any(s => SameName(s.Name, name)))
            {
                all.Add(new LaunchShortcut(name, string.Empty));
            }
        }

        var filter = ShortcutFilter.Trim();
        Shortcuts.Clear();
        foreach (var shortcut in all)
        {
            // An empty filter keeps every row; otherwise a row stays if the filter occurs in its
            // name or target, using current-culture case-insensitive matching, so "code" keeps a
            // custom shortcut targeting "code C:\Projects\app".
            if (filter.Length > 0 &&
                !shortcut.Name.Contains(filter, StringComparison.CurrentCultureIgnoreCase) &&
                !shortcut.Target.Contains(filter, StringComparison.CurrentCultureIgnoreCase))
            {
                continue;
            }

            var name = shortcut.Name;
            // Only custom shortcuts show their target as detail and offer removal.
            var isCustom = chosen.Any(c => SameName(c.Name, name));
            Shortcuts.Add(new ShortcutRow(
                name,
                isCustom ? shortcut.Target : string.Empty,
                island.ShortcutNames.Any(n => SameName(n, name)),
                isCustom,
                RemoveTitle,
                on => ToggleShortcut(name, on),
                () => RemoveCustom(name)));
        }

        // HasShortcuts is computed from Shortcuts.Count, so it needs an explicit notification
        // after the collection is refilled.
        OnPropertyChanged(nameof(HasShortcuts));
    }

    private void Toggle(IslandTab tab, bool on) =>
        Island(island =>
        {
            var tabs = island.Tabs.ToList();
            if (on)
            {
                // The Contains check keeps a tab from being listed twice.
                if (!tabs.Contains(tab)) tabs.Add(tab);
            }
            else
            {
                tabs.Remove(tab);
            }

            return island with
            {
                EnabledTabs = tabs.Count > 0 ? tabs : [IslandTab.Home],
            };
        });

    private void ToggleShortcut(string name, bool on) =>
        Island(island =>
        {
            // Every case-variant of the name is removed first; turning on then appends one copy at
            // the end, and turning off leaves none.
            var names = island.ShortcutNames.Where(n => !SameName(n, name)).ToList();
            if (on)
            {
                names.Add(name);
            }

            return island with { ShortcutNames = names };
        });

    /// <summary>
    /// The name is also removed from the enabled names, so a removed custom shortcut is not kept on
    /// as a placeholder row.
    /// </summary>
    private void RemoveCustom(string name) =>
        Island(island => island with
        {
            CustomShortcuts = [.. island.CustomShortcuts.Where(c => !SameName(c.Name, name))],
            ShortcutNames = [.. island.ShortcutNames.Where(n => !SameName(n, name))],
        });

    private static bool SameName(string a, string b) =>
        string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    public sealed partial class TabRow : ObservableObject
    {
        public TabRow(IslandTab tab, string title, bool isOn, Action<bool> apply)
        {
            this.apply = apply;
            // The backing field is set directly so that building a row does not fire OnIsOnChanged
            // and call apply.
            this.isOn = isOn;
            Tab = tab;
            Title = title;
        }

        public IslandTab Tab { get; }
        public string Title { get; }

        private readonly Action<bool> apply;
        private bool quiet;

        public void SetWithoutSaving(bool value)
        {
            // The flag must be set before IsOn and cleared after it; the generated setter calls
            // OnIsOnChanged only when the value actually changes.
            quiet = true;
            IsOn = value;
            quiet = false;
        }

        [ObservableProperty]
        private bool isOn;

        partial void OnIsOnChanged(bool value)
        {
            // Only changes made by the user, not by SetWithoutSaving, reach the settings through
            // apply.
            if (!quiet)
            {
                apply(value);
            }
        }
    }

    public sealed partial class ShortcutRow : ObservableObject
    {
        public ShortcutRow(
            string name,
            string detail,
            bool isOn,
            bool isCustom,
            string removeTitle,
            Action<bool> apply,
            Action remove)
        {
            this.apply = apply;
            this.remove = remove;
            // Assigning the field rather than IsOn keeps construction from calling ToggleShortcut.
            this.isOn = isOn;
            Name = name;
            Detail = detail;
            IsCustom = isCustom;
            RemoveTitle = removeTitle;
        }

        public string Name { get; }
        public string Detail { get; }
        public bool IsCustom { get; }
        public string RemoveTitle { get; }

        private readonly Action<bool> apply;
        private readonly Action remove;
        private bool quiet;

        [ObservableProperty]
        private bool isOn;

        public void SetWithoutSaving(bool value)
        {
            quiet = true;
            IsOn = value;
            quiet = false;
        }

        partial void OnIsOnChanged(bool value)
        {
            // Outside SetWithoutSaving, every switch change calls ToggleShortcut for this row's
            // name.
            if (!quiet)
            {
                apply(value);
            }
        }

        /// <summary>
        /// The command runs RemoveCustom for this row's name.
        /// </summary>
        [RelayCommand]
        private void Remove() => remove();
    }
}
