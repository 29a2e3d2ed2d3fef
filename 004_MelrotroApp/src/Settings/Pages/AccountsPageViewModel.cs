/*
 * Splits the account preferences in the settings snapshot into a connected list and a disconnected
 * list for the accounts settings page. Each row gets localized text, its credential status and its
 * actions. Load rebuilds both lists from Snapshot and the usage readings, and sets the flags for
 * empty sections and the first-time setup prompt. Each AccountRow carries callbacks that write
 * through Services.Settings or open a sign-in route. The page never edits rows in place, so a
 * change appears only when Load builds new rows. Nickname editing runs through Editing and
 * NicknameDraft, and the save and close commands both end it by clearing Editing.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Layout;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Melrotro.App.Controls;
using Melrotro.Core.Settings;
using Melrotro.Core.Usage;
using Melrotro.Platform;

namespace Melrotro.App.Settings.Pages;

public sealed partial class AccountsPageViewModel : SettingsPageViewModel
{
    /// <summary>
    /// True only when no account has a credential on this PC and no usage reading exists at all.
    /// </summary>
    [ObservableProperty] private bool needsSetup;
    [ObservableProperty] private bool hasConnected;
    [ObservableProperty] private bool hasDisconnected;
    /// <summary>
    /// The row whose nickname editor is open. Null means the editor is closed.
    /// </summary>
    [ObservableProperty] private AccountRow? editing;
    [ObservableProperty] private string nicknameDraft = "";

    public AccountsPageViewModel(NotchServices services) : base(services)
    {
        Connected = new ObservableCollection<AccountRow>();
        Disconnected = new ObservableCollection<AccountRow>();
        // Both collections must exist before this call, because Load clears and refills them.
        Reload();
    }

    public override string HeaderTitle => Text("Contas", "Accounts");
    public override string HeaderSubtitle =>
        Text("Ligar passa a ler. Não encerra a sessão na ferramenta.", "Turning one on starts reading it. It does not sign out of the tool.");

    public ObservableCollection<AccountRow> Connected { get; }
    public ObservableCollection<AccountRow> Disconnected { get; }

    public string ConnectedSection => Text("Conectado", "Connected");
    public string DisconnectedSection => Text("Não conectado", "Not connected");
    public string EmptyConnected =>
        Text("Nada está conectado, então o notch não tem anéis para desenhar.",
            "Nothing is connected, so the notch has no rings to draw.");
    public string OrderNote => Text(
        "O notch desenha estes nesta ordem. Arraste um pela alça para movê-lo. Ao ligar, a conta entra no fim desta lista.",
        "The notch draws these in this order. Drag one by the handle to move it. Turning one on places it at the end of this list.");
    public string DisconnectedNote => Text(
        "Desligar não desloga a ferramenta. A leitura some do notch e do arquivo.",
        "Turning one off does not sign out of the tool. The reading leaves the notch and the archive.");
    public string SetupTitle => Text("Conecte um assistente para começar", "Connect an assistant to get started");
    public string SetupBody => Text(
        "O app lê ferramentas que já estão logadas neste PC. Ele não pede a senha.",
        "The app reads tools that are already signed in on this PC. It does not ask for a password.");
    public string NicknameTitle => Text("Apelido", "Nickname");
    public string NicknamePrompt => Text("Nome no notch", "Name on the notch");
    public string SaveTitle => Text("Salvar", "Save");
    public string CancelTitle => Text("Cancelar", "Cancel");
    public bool IsEditing => Editing is not null;

    /// <summary>
    /// Seeds the draft from the stored nickname, not from the display title, so an account without
    /// a nickname opens with an empty field. IsEditing is computed from Editing, so its change has
    /// to be raised here by hand.
    /// </summary>
    partial void OnEditingChanged(AccountRow? value)
    {
        NicknameDraft = value?.Nickname ?? "";
        OnPropertyChanged(nameof(IsEditing));
    }

    protected override void Load()
    {
        var snapshot = Snapshot;
        var language = Language;
        // Rows are replaced on every load rather than updated, so any row reference held from an
        // earlier load becomes stale.
        Connected.Clear();
        Disconnected.Clear();
        // Enabled accounts keep their snapshot order, which is the order Move rearranges.
        var connected = snapshot.Accounts.Where(a => a.Enabled).ToList();
        for (var i = 0; i < connected.Count; i++)
            Connected.Add(Build(connected[i], language, connected: true, i < connected.Count - 1));
        var disconnected = snapshot.Accounts.Where(a => !a.Enabled).ToList();
        for (var i = 0; i < disconnected.Count; i++)
            Disconnected.Add(Build(disconnected[i], language, connected: false, i < disconnected.Count - 1));
        HasConnected = Connected.Count > 0;
        HasDisconnected = Disconnected.Count > 0;
        var folders = Services.Platform.Folders;
        // The check covers all accounts, enabled or not, so one disabled account with a credential
        // is enough to hide the setup prompt.
        NeedsSetup = !snapshot.Accounts.Any(account =>
            ConnectionCatalog.HasCredential(account.Id, folders.Home, folders.CursorState)) &&
            !Services.Usage.Readings.Any();
    }

    private AccountRow Build(AccountPreference account, AppLanguage language, bool connected, bool hasDivider)
    {
        var id = account.Id;
        var route = ConnectionCatalog.Route(id);
        var reading = Services.Usage.Readings.FirstOrDefault(item => item.Id == id);
        var folders = Services.Platform.Folders;
        // A live reading counts as a credential even when the catalog finds none on disk.
        var credentialPresent = ConnectionCatalog.HasCredential(id, folders.Home, folders.CursorState) ||
                                reading is { Status: ReadingStatus.Live };
        // A connected row with a credential can still have an empty summary when CredentialSummary
        // finds neither an email nor a plan.
        var summary = connected
            ? (credentialPresent ? CredentialSummary(id, reading, folders.CursorState) ?? "" : "")
            : Copy("Desconectado — nada é lido, e nenhuma leitura é guardada.",
                "Signed out — nothing is read, and no readings are kept.");
        // The %@ in the text is filled with the owner name through the three-argument Text
        // overload.
        var switchNote = connected && credentialPresent
            ? Copy("Troque de conta em %@; o notch acompanha.", "Switch accounts in %@; the notch follows.",
                  ConnectionCatalog.OwnerName(id))
            : "";
        // The explanation appears only in the opposite case: the account is turned on but has no
        // credential.
        var explanation = connected && !credentialPresent
            ? ConnectionCatalog.Explanation(id, language)
            : "";
        var openTitle = route switch
        {
            SignInRoute.OpenApp app => Copy("Abrir %@", "Open %@", app.Name),
            SignInRoute.Modal => Copy("Entrar", "Sign in"),
            _ => "",
        };
        // Disconnected rows can never open their route, even when the app is installed.
        var canOpen = connected && route switch
        {
            SignInRoute.OpenApp app => Services.Platform.Apps.IsInstalled(app),
            SignInRoute.Modal => true,
            _ => false,
        };
        // The display title falls back to the catalog title when the nickname is null or empty.
        // The raw nickname is passed separately so the editor can show it.
        return new AccountRow(
            id,
            string.IsNullOrEmpty(account.Nickname) ? ConnectionCatalog.Title(id) : account.Nickname,
            account.Nickname,
            ConnectionCatalog.Symbol(id),
            connected,
            account.Muted,
            hasDivider,
            summary,
            switchNote,
            explanation,
            ConnectionCatalog.AccessNotice(id, language) ?? "",
            canOpen,
            openTitle,
            apply: on => Services.Settings.SetEnabled(id, on),
            mute: () => Services.Settings.SetMuted(id, !account.Muted),
            rename: () => Editing = Connected.FirstOrDefault(row => row.Id == id),
            openApp: () => OpenRoute(route));
    }

    private void OpenRoute(SignInRoute route)
    {
        // Routes that are neither kind do nothing.
        switch (route)
        {
            case SignInRoute.OpenApp app:
                Services.Platform.Apps.Open(app);
                break;
            case SignInRoute.Modal modal:
                Services.Platform.Apps.OpenUrl(modal.Url);
                break;
        }
    }

    private static string? CredentialSummary(string id, UsageReading? reading, string cursorState)
    {
        // If there is no reading, or the reading has no account, only the id "cursor" falls back
        // to the cached email in the cursor state.
        var email = reading?.Account ?? (id == "cursor" ? Melrotro.Core.Providers.CursorProvider.CachedEmail(cursorState) : null);
        // Capitalizes the first letter, for example "pro" becomes "Pro". The length guard keeps
        // value[0] from failing on an empty plan.
        var plan = reading?.Plan is { Length: > 0 } value ? char.ToUpperInvariant(value[0]) + value[1..] : null;
        if (email is null && plan is null) return null;
        // Null parts are dropped before joining, so an email with no plan gives the email and the
        // Via text, if any, joined by " · ".
        return string.Join(" · ", new[] { email, plan, ConnectionCatalog.Via(id) }.Where(part => part is not null));
    }

    private string Copy(string portuguese, string english) => Text(portuguese, english);
    private string Copy(string portuguese, string english, string filling) => Text(portuguese, english, filling);

    [RelayCommand]
    private void CloseNickname() => Editing = null;

    [RelayCommand]
    private void SaveNickname()
    {
        // The pattern both checks for an open editor and captures the row before Editing is
        // cleared.
        if (Editing is not { } row) return;
        // The draft is saved exactly as typed, including an empty string.
        Services.Settings.SetNickname(row.Id, NicknameDraft);
        Editing = null;
    }

    /// <summary>
    /// Both id and target refer to positions among enabled accounts only.
    /// </summary>
    public void Move(string id, int target)
    {
        var enabled = Snapshot.Accounts.Where(account => account.Enabled).Select(account => account.Id).ToList();
        var source = enabled.IndexOf(id);
        // Unknown ids, moves to the same place and targets outside the enabled list are ignored.
        if (source < 0 || target == source || target < 0 || target >= enabled.Count) return;
        // A downward move passes target + 1 and an upward move passes target unchanged. For
        // enabled [a, b, c], moving a to 2 sends (0, 3), and moving c to 0 sends (2, 0).
        Services.Settings.MoveEnabledAccount(source, target > source ? target + 1 : target);
    }

    public sealed partial class AccountRow : ObservableObject
    {
        /// <summary>
        /// Callbacks supplied by the page. The row only calls them and never touches settings
        /// itself.
        /// </summary>
        private readonly Action<bool> apply;
        private readonly Action mute;
        private readonly Action rename;
        private readonly Action openApp;
        /// <summary>
        /// While set, changes to IsOn skip the apply callback.
        /// </summary>
        private bool quiet;

        public AccountRow(string id, string title, string nickname, ProviderSymbol symbol, bool isConnected,
            bool isMuted, bool hasDivider, string summary, string switchNote, string explanation,
            string notice, bool canOpen, string openTitle, Action<bool> apply, Action mute, Action rename, Action openApp)
        {
            Id = id;
            Title = title;
            Nickname = nickname;
            Symbol = symbol;
            IsConnected = isConnected;
            // Writing the backing field directly sets the initial switch state without raising
            // OnIsOnChanged, so building a row never saves.
            this.isOn = isConnected;
            IsMuted = isMuted;
            HasDivider = hasDivider;
            Summary = summary;
            SwitchNote = switchNote;
            Explanation = explanation;
            Notice = notice;
            CanOpen = canOpen;
            OpenTitle = openTitle;
            this.apply = apply;
            this.mute = mute;
            this.rename = rename;
            this.openApp = openApp;
        }

        public string Id { get; }
        public string Title { get; }
        public string Nickname { get; }
        public ProviderSymbol Symbol { get; }
        public string SymbolName => Symbol.ToString();
        public bool IsConnected { get; }
        /// <summary>
        /// Disconnected rows are drawn at 0.38 opacity.
        /// </summary>
        public double ContentOpacity => IsConnected ? 1 : 0.38;
        public bool HasDivider { get; }
        public string Summary { get; }
        public bool HasSummary => Summary.Length > 0;
        public string SwitchNote { get; }
        public bool HasSwitchNote => SwitchNote.Length > 0;
        public string Explanation { get; }
        public bool HasExplanation => Explanation.Length > 0;
        public string Notice { get; }
        public bool HasNotice => Notice.Length > 0;
        public bool IsMuted { get; }
        public bool CanOpen { get; }
        public string OpenTitle { get; }
        public VectorMark BellMark => IsMuted ? VectorMark.BellSlash : VectorMark.Bell;

        /// <summary>
        /// Moves the switch without saving. The flag is cleared again right after, so later user
        /// toggles save as normal.
        /// </summary>
        public void SetWithoutSaving(bool value)
        {
            quiet = true;
            IsOn = value;
            quiet = false;
        }

        [ObservableProperty]
        private bool isOn;

        partial void OnIsOnChanged(bool value)
        {
            // Every user toggle writes the enabled state at once through the page's apply
            // callback.
            if (!quiet) apply(value);
        }

        [RelayCommand] private void Mute() => mute();
        [RelayCommand] private void Rename() => rename();
        [RelayCommand] private void Open() => openApp();
    }
}
