/*
 * Builds the settings window's sidebar model: the constructor registers each settings page once as
 * a PageEntry, keeping both a lookup by page and the insertion order. Rebuild turns that order
 * into the visible Rows, placing the indented provider pages right after the Accounts row only
 * while it is expanded or a search is running. Select marks exactly one entry as selected and
 * exposes it through Selected. Changes to Query and AccountsExpanded both re-run Rebuild, and
 * ConnectedCount is recomputed whenever the settings service reports a change.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Melrotro.App.Controls;
using Melrotro.App.Settings.Pages;
using Melrotro.App.Shell;
using Melrotro.App.ViewModels;
using Melrotro.Core.Localization;
using Melrotro.Core.Settings;
using Melrotro.Platform;

namespace Melrotro.App.Settings;

/// <summary>
/// Settings window shell: a sidebar list of native pages (each page is the sidebar row itself,
/// like System Settings — no separate tab bar) and the selected page.
/// </summary>
public sealed partial class SettingsShellViewModel : ObservableBase
{
    /// <summary>
    /// Lookup used by NavigateTo, Rebuild's provider insertion and the Accounts expansion state;
    /// order keeps registration order, which Rebuild and Select walk.
    /// </summary>
    private readonly Dictionary<SettingsPage, PageEntry> entries = [];
    private readonly List<PageEntry> order = [];

    public SettingsShellViewModel(NotchServices services, WindowRegistry? registry = null)
    {
        Services = services;
        // The language is read once, so titles built here do not follow later language changes
        // while this view model lives.
        var language = services.Settings.Snapshot.Appearance.Language;
        Add(SettingsPage.General, Copy.Text("Geral", "General", language), VectorMark.Gear, filled: true, "#A6A6AB", "#727277", new GeneralPageViewModel(services, registry));
        Add(SettingsPage.Appearance, Copy.Text("Aparência", "Appearance", language), VectorMark.MacWindow, filled: false, "#4085FF", "#1A61F2", new AppearancePageViewModel(services));
        Add(SettingsPage.LiveActivities, Copy.Text("Atividades", "Live Activities", language), VectorMark.Sparkles, filled: true, "#B873FF", "#7338E6", new LiveActivitiesPageViewModel(services));
        Add(SettingsPage.IslandTabs, Copy.Text("Abas", "Island Tabs", language), VectorMark.Grid2x2Fill, filled: true, "#FF9E47", "#E6611F", new IslandTabsPageViewModel(services));
        Add(SettingsPage.HomeWidgets, Copy.Text("Widgets", "Widgets", language), VectorMark.Rectangle3Group, filled: true, "#F273B3", "#BF408C", new WidgetsPageViewModel(services));
        Add(SettingsPage.KeysDisplays, Copy.Text("Teclas e telas", "Keys & Displays", language), VectorMark.Display, filled: false, "#59D173", "#1F9447", new KeysDisplaysPageViewModel(services));
        Add(SettingsPage.Accounts, Copy.Text("Contas", "Accounts", language), VectorMark.PersonCircle, filled: false, "#4FA6FF", "#0A6BFF", new AccountsPageViewModel(services));
        // Provider entries pass no mark, so PageEntry falls back to VectorMark.Circle, and their
        // providerSymbol makes HasTile false.
        Add(SettingsPage.Deepseek, "DeepSeek", null, filled: false, "#4FA6FF", "#2563EB", new DeepSeekPageViewModel(services), indent: true, providerSymbol: "Deepseek");
        Add(SettingsPage.Ollama, "Ollama", null, filled: false, "#8E8E93", "#5A5A5F", new OllamaPageViewModel(services), indent: true, providerSymbol: "Ollama");
        Add(SettingsPage.LmStudio, "LM Studio", null, filled: false, "#8785FF", "#5856D6", new LmStudioPageViewModel(services), indent: true, providerSymbol: "LmStudio");
        // Indented like the providers but without a providerSymbol, so this row still shows its
        // gradient tile.
        Add(SettingsPage.Endpoints, Copy.Text("Custom Endpoints", "Custom Endpoints", language), VectorMark.Network, filled: false, "#8785FF", "#5856D6", new EndpointsPageViewModel(services), indent: true);
        Add(SettingsPage.Notifications, Copy.Text("Notificações", "Notifications", language), VectorMark.BellBadge, filled: true, "#FF6D62", "#DD3328", new NotificationsPageViewModel(services));
        Add(SettingsPage.License, Copy.Text("Licença", "License", language), VectorMark.CheckSeal, filled: false, "#73DBC7", "#1F8C80", new LicensePageViewModel(services));

        SearchPlaceholder = Copy.Text("Buscar", "Search", language);
        QuitTitle = Copy.Text("Encerrar o Melrotro", "Quit Melrotro", language);
        VersionLine = Copy.Text("Versão " + Version, "Version " + Version, language);
        // Rows must exist before Rebuild, which clears and fills it.
        Rows = [];
        // The field starts at true through its initializer, which does not run
        // OnAccountsExpandedChanged, so the Accounts row's IsExpanded is synced by hand here.
        entries[SettingsPage.Accounts].IsExpanded = AccountsExpanded;
        Rebuild();
        Select(entries[SettingsPage.General]);
        CountConnected();
        // Posting to the UI dispatcher runs the count update on the UI thread, whatever thread
        // raises Changed.
        services.Settings.Changed += (_, _) => Dispatcher.UIThread.Post(CountConnected);
    }

    public NotchServices Services { get; }
    public ObservableCollection<PageEntry> Rows { get; }
    public static string Version => typeof(SettingsShellViewModel).Assembly.GetName().Version?.ToString(3) ?? "1.2.2";
    public string VersionLine { get; }
    public string SearchPlaceholder { get; }
    public string QuitTitle { get; }

    public void NavigateTo(SettingsPage page)
    {
        // Pages without a registered entry are ignored.
        if (!entries.TryGetValue(page, out var entry)) return;
        // Expanding first makes Rebuild add the provider rows, so the selected provider is visible
        // in the sidebar.
        if (ProviderPages.Contains(page)) AccountsExpanded = true;
        Select(entry);
    }

    [RelayCommand]
    private void Choose(PageEntry? entry)
    {
        if (entry != null) Select(entry);
    }

    [RelayCommand]
    private void ToggleAccounts() => AccountsExpanded = !AccountsExpanded;

    [RelayCommand]
    private static void Quit()
    {
        // Outside a classic desktop lifetime nothing happens.
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime) lifetime.Shutdown();
    }

    /// <summary>Provider pages listed under Contas.</summary>
    private static readonly SettingsPage[] ProviderPages = [SettingsPage.Deepseek, SettingsPage.Ollama, SettingsPage.LmStudio, SettingsPage.Endpoints];

    /// <summary>
    /// Vertical gradient from the top colour at the tile's top edge to the bottom colour at its
    /// bottom edge; Color.Parse throws if either string is not a valid colour.
    /// </summary>
    private static LinearGradientBrush Tile(string top, string bottom) => new()
    {
        StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
        EndPoint = new RelativePoint(0, 1, RelativeUnit.Relative),
        GradientStops = [new GradientStop(Color.Parse(top), 0), new GradientStop(Color.Parse(bottom), 1)]
    };

    private void Add(SettingsPage page, string title, VectorMark? mark, bool filled, string top, string bottom, ObservableObject content, bool indent = false, string? providerSymbol = null)
    {
        var entry = new PageEntry(page, title, mark, filled, Tile(top, bottom), content, indent, providerSymbol);
        // The dictionary keeps one entry per page, while order keeps every call in sequence.
        entries[page] = entry;
        order.Add(entry);
    }

    private void Select(PageEntry entry)
    {
        // Compared by reference so exactly one entry, the chosen one, ends with IsSelected true.
        foreach (var current in order) current.IsSelected = ReferenceEquals(current, entry);
        Selected = entry;
    }

    private void CountConnected()
    {
        // Counts accounts that are enabled and whose Id has no colon, for example ids "a"
        // (enabled), "b:x" (enabled) and "c" (disabled) give 1.
        ConnectedCount = Services.Settings.Snapshot.Accounts.Count(a => a.Enabled && !a.Id.Contains(':'));
    }

    /// <summary>Builds the sidebar rows, filtering by the search text and grouping providers under Accounts.</summary>
    private void Rebuild()
    {
        // Surrounding whitespace is ignored, so a query of only spaces shows every row as if no
        // search were running.
        var needle = Query.Trim();
        var searching = needle.Length > 0;
        Rows.Clear();
        // Indented entries are skipped here because providers are inserted under Accounts below.
        foreach (var entry in order.Where(e => !e.Indent))
        {
            if (Matches(entry)) Rows.Add(entry);
            if (entry.Page != SettingsPage.Accounts) continue;
            // Collapsed Accounts hides its providers unless searching, so a match inside a
            // collapsed group is still shown.
            if (!AccountsExpanded && !searching) continue;
            // Providers are tested on their own titles: query "oll" skips the Accounts row, since
            // its title does not match, yet still adds Ollama beneath where Accounts would be.
            foreach (var provider in ProviderPages.Select(p => entries[p]).Where(Matches)) Rows.Add(provider);
        }

        // With no search every entry matches; otherwise the title must contain the trimmed text,
        // ignoring case under the current culture.
        bool Matches(PageEntry entry) => !searching || entry.Title.Contains(needle, System.StringComparison.CurrentCultureIgnoreCase);
    }

    [ObservableProperty] private PageEntry? selected;
    [ObservableProperty] private string query = "";
    [ObservableProperty] private bool accountsExpanded = true;
    [ObservableProperty] private int connectedCount;
    partial void OnQueryChanged(string value) => Rebuild();
    partial void OnAccountsExpandedChanged(bool value)
    {
        // Keeps the Accounts row's IsExpanded in step with the shell flag before the rows are
        // rebuilt.
        if (entries.TryGetValue(SettingsPage.Accounts, out var accounts))
        {
            accounts.IsExpanded = value;
        }

        Rebuild();
    }

    /// <summary>One sidebar row: either a top-level page or an indented provider.</summary>
    public sealed partial class PageEntry : ObservableObject
    {
        public PageEntry(SettingsPage page, string title, VectorMark? mark, bool filled, IBrush tile, ObservableObject content, bool indent, string? providerSymbol)
        {
            Page = page;
            Title = title;
            Mark = mark ?? VectorMark.Circle;
            Filled = filled;
            ProviderSymbol = providerSymbol;
            Tile = tile;
            Content = content;
            Indent = indent;
        }

        public SettingsPage Page { get; }
        public string Title { get; }
        public VectorMark Mark { get; }
        public bool Filled { get; }
        /// <summary>e.g. "Ollama" — a provider symbol shown instead of a tile.</summary>
        public string? ProviderSymbol { get; }
        /// <summary>
        /// Rows with a provider symbol show that symbol instead of the gradient tile.
        /// </summary>
        public bool HasTile => ProviderSymbol == null;
        public IBrush Tile { get; }
        public ObservableObject Content { get; }
        public bool Indent { get; }
        public bool IsAccounts => Page == SettingsPage.Accounts;
        /// <summary>
        /// Indented rows get a 28 left inset instead of 8, with the other sides the same.
        /// </summary>
        public Thickness Pad => Indent ? new Thickness(28, 5, 8, 5) : new Thickness(8, 5, 8, 5);

        [ObservableProperty] private bool isSelected;
        /// <summary>
        /// Set only for the Accounts entry, by the shell, to mirror AccountsExpanded.
        /// </summary>
        [ObservableProperty] private bool isExpanded;
    }
}
