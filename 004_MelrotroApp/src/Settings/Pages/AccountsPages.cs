using System.Collections.ObjectModel;
using Melrotro.Core;
using Melrotro.Core.Settings;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Melrotro.Platform;

namespace Melrotro.App.Settings.Pages;

/// <summary>LM Studio's settings sub-page — the open-app button, the connection
/// fields, a connection check and the token field.</summary>
public sealed partial class LmStudioPageViewModel : SettingsPageViewModel
{
    [ObservableProperty] private bool enabled;

    public LmStudioPageViewModel(NotchServices services) : base(services)
    {
        Reload();
    }

    public override string HeaderTitle => "LM Studio";

    public override string HeaderSubtitle
        => Text(
            "Modelos carregados no LM Studio neste PC.",
            "Models loaded in LM Studio on this PC.");

    public string ConnectionSection => Text("Conexão", "Connection");

    public string OpenTitle => Text("Abrir o LM Studio", "Open LM Studio");

    public string AddressTitle => Text("Endereço do servidor", "Server address");

    public string CheckTitle => Text("Testar conexão", "Check connection");

    public string MonitoringLine
        => Enabled
            ? Text("Monitoramento ligado.", "Monitoring on.")
            : Text("Monitoramento desligado.", "Monitoring off.");

    public string Note
        => Text(
            "Modelos carregados aparecem em Contas → Conectado. Modelos de embedding não aparecem.",
            "Loaded models appear in Accounts → Connected. Embedding models are not shown.");

    // The LM Studio API token — sent with requests when the local server
    // requires one.
    public string TokenTitle => Text("Token da API", "API token");

    public string TokenNote
        => Text(
            "Só é preciso quando o servidor do LM Studio exige um token (Developer → Server Settings). Sem ele, os pedidos vão sem o header Authorization.",
            "Only needed when LM Studio's server requires a token (Developer → Server Settings). Without one, requests are sent with no Authorization header.");

    [ObservableProperty]
    private string address = "";

    [ObservableProperty] private string token = "";
    [ObservableProperty] private string status = "";

    /// <summary>
    /// Takes the LM Studio slice of the current snapshot and copies it into the bound fields. Each
    /// assignment that changes a value runs its change hook below, which calls Update with that
    /// same value.
    /// </summary>
    protected override void Load()
    {
        var lmStudio = Snapshot.LmStudio;
        Enabled = lmStudio.Enabled;
        Address = lmStudio.Address;
        Token = lmStudio.Token;
        // Raised by hand because MonitoringLine is computed from Enabled. When the snapshot's
        // Enabled equals the current value, the toolkit setter skips OnEnabledChanged, so the line
        // would otherwise not refresh.
        OnPropertyChanged(nameof(MonitoringLine));
    }

    // Saves as it's edited — there is no Save button.
    partial void OnEnabledChanged(bool value)
    {
        // MonitoringLine has no backing field, so bindings only see the new text through this
        // explicit notification.
        OnPropertyChanged(nameof(MonitoringLine));
        // Builds a new settings value with nested with-expressions. Only LmStudio.Enabled is
        // replaced, and every other setting is carried over unchanged.
        Update(settings => settings with
        {
            LmStudio = settings.LmStudio with { Enabled = value },
        });
    }

    /// <summary>
    /// Every change to the text is passed to Update as it happens, including partial or empty
    /// input. No trimming or validation is done here.
    /// </summary>
    partial void OnAddressChanged(string value) => Update(settings => settings with
    {
        LmStudio = settings.LmStudio with { Address = value },
    });

    partial void OnTokenChanged(string value) => Update(settings => settings with
    {
        LmStudio = settings.LmStudio with { Token = value },
    });

    /// <summary>Check the connection now.</summary>
    [RelayCommand]
    private void Check()
    {
        // Only sets a fixed status message. No request is made and no setting is read.
        Status = Text(
            "A sondagem do LM Studio ainda não existe nesta versão do Windows.",
            "Probing LM Studio is not available in this Windows build yet.");
    }

    /// <summary>Open LM Studio — its start button.</summary>
    [RelayCommand]
    private void Open()
    {
        // LM Studio's own bundle identifier.
        Services.Platform.Apps.Open(new SignInRoute.OpenApp(
            "ai.elementlabs.lmstudio", "LM Studio", null));
    }
}

/// <summary>Custom Endpoints — the configured endpoints, plus a quick add.</summary>
public sealed partial class EndpointsPageViewModel : SettingsPageViewModel
{
    public EndpointsPageViewModel(NotchServices services) : base(services)
    {
        // Starts empty so Load can fill it in place. Bindings keep the same collection instance
        // across reloads.
        Endpoints = [];
        Reload();
    }

    // Quick Templates — the four known local runtimes. Each template is a
    // Name + Address pair only.
    public IReadOnlyList<Template> Templates { get; } =
    [
        new("Ollama", "http://127.0.0.1:11434/v1"),
        new("LM Studio", "http://127.0.0.1:1234/v1"),
        new("vLLM", "http://127.0.0.1:8000/v1"),
        new("llama.cpp", "http://127.0.0.1:8080/v1"),
    ];

    /// <summary>
    /// Used as the UseTemplate command parameter. A template only prefills the draft and is never
    /// saved as its own entry.
    /// </summary>
    public sealed record Template(string Name, string Address);

    [ObservableProperty] private bool adding;
    [ObservableProperty] private string draftName = "";
    /// <summary>
    /// Same default as the vLLM template. Add restores this value after each successful add.
    /// </summary>
    [ObservableProperty] private string draftAddress = "http://127.0.0.1:8000/v1";
    [ObservableProperty] private string draftToken = "";

    public ObservableCollection<EndpointRow> Endpoints { get; }
    public bool HasEndpoints => Endpoints.Count > 0;

    public override string HeaderTitle => Text("Custom Endpoints", "Custom Endpoints");

    public override string HeaderSubtitle
        => Text(
            "APIs compatíveis com OpenAI, runtimes locais e proxies.",
            "OpenAI-compatible APIs, local runtimes and custom proxies.");

    public string CardTitle => Text("Custom Endpoints", "Custom Endpoints");

    public string CardBody
        => Text(
            "Conecte qualquer API compatível com OpenAI, runtime local ou proxy.",
            "Connect any OpenAI-compatible API, local inference runtime, or custom proxy.");

    public string AddTitle => Text("Adicionar", "Add Endpoint");

    public string ConfiguredSection => Text("Endpoints configurados", "Configured Endpoints");

    public string EmptyNote
        => Text(
            "Nenhum endpoint ainda. Clique em Adicionar ou escolha um modelo rápido.",
            "No custom endpoints yet. Click Add Endpoint or pick a Quick Template to get started.");

    public string NewTitle => Text("Novo endpoint", "New endpoint");
    public string NamePrompt => Text("Nome", "Name");
    public string CancelTitle => Text("Cancelar", "Cancel");

    [RelayCommand]
    private void StartAdding() => Adding = true;

    [RelayCommand]
    private void CancelAdding() => Adding = false;

    [RelayCommand]
    private void UseTemplate(Template? template)
    {
        // The command parameter comes from binding and may be null. In that case the draft and the
        // form stay as they are.
        if (template is null)
        {
            return;
        }

        // Overwrites the draft's name and address but keeps any token already typed, then opens
        // the form.
        DraftName = template.Name;
        DraftAddress = template.Address;
        Adding = true;
    }

    [RelayCommand]
    private void Add()
    {
        var address = DraftAddress.Trim();
        // When the trimmed address is empty, nothing is saved and the form stays open with its
        // current drafts.
        if (address.Length == 0)
        {
            return;
        }

        var name = DraftName.Trim();
        // Appends a new entry with a fresh Guid, enabled by default, after all existing endpoints.
        // Addresses are not checked for duplicates, so the same address can be added twice.
        Update(settings => settings with
        {
            Endpoints =
            [
                .. settings.Endpoints,
                new CustomEndpoint(
                    Guid.NewGuid(),
                    name.Length == 0 ? address : name,
                    address,
                    DraftToken.Trim(),
                    true),
            ],
        });
        // Resets the form to its initial state, ready for the next add.
        DraftName = "";
        DraftAddress = "http://127.0.0.1:8000/v1";
        DraftToken = "";
        Adding = false;
    }

    protected override void Load()
    {
        // Rebuilds every row from the snapshot. Each row's callbacks capture that endpoint's Id,
        // so toggle and remove act by Id rather than by list position.
        Endpoints.Clear();
        foreach (var endpoint in Snapshot.Endpoints)
        {
            Endpoints.Add(new EndpointRow(
                endpoint.Id,
                endpoint.Name,
                endpoint.Address,
                endpoint.Enabled,
                on => Toggle(endpoint.Id, on),
                () => Remove(endpoint.Id)));
        }
        // HasEndpoints is computed from the collection count and needs this explicit notification
        // after the rebuild.
        OnPropertyChanged(nameof(HasEndpoints));
    }

    private void Toggle(Guid id, bool on)
    {
        // Replaces only the entry whose Id matches and keeps the list order. An unknown Id leaves
        // every entry unchanged.
        Update(settings => settings with
        {
            Endpoints =
            [
                .. settings.Endpoints.Select(endpoint =>
                    endpoint.Id == id ? endpoint with { Enabled = on } : endpoint),
            ],
        });
    }

    private void Remove(Guid id)
    {
        // Drops every entry with this Id. An unknown Id saves the same list back unchanged.
        Update(settings => settings with
        {
            Endpoints = [.. settings.Endpoints.Where(endpoint => endpoint.Id != id)],
        });
    }

    public sealed partial class EndpointRow : ObservableObject
    {
        /// <summary>
        /// Supplied by the page. It writes the switch state into settings through Toggle for this
        /// row's Id.
        /// </summary>
        private readonly Action<bool> apply;
        private readonly Action remove;
        /// <summary>
        /// While true, switch changes are applied to the row only and are not written back to
        /// settings.
        /// </summary>
        private bool quiet;

        public Guid Id { get; }
        public string Name { get; }
        public string Address { get; }

        public EndpointRow(Guid id, string name, string address, bool isOn, Action<bool> apply, Action remove)
        {
            this.apply = apply;
            this.remove = remove;
            // Assigns the field directly instead of going through IsOn. The toolkit setter would
            // run OnIsOnChanged here and save a value that was just read from settings.
            this.isOn = isOn;
            Id = id;
            Name = name;
            Address = address;
        }

        [ObservableProperty] private bool isOn;

        /// <summary>
        /// Sets the switch without writing back — a read path, or a failed
        /// save reverting, must never save itself.
        /// </summary>
        public void SetWithoutSaving(bool value)
        {
            // The flag is cleared right after the assignment. If the value is unchanged, the
            // setter raises nothing anyway.
            quiet = true;
            IsOn = value;
            quiet = false;
        }

        partial void OnIsOnChanged(bool value)
        {
            if (!quiet)
            {
                // Only user-driven changes reach here with quiet off. Each of them triggers one
                // settings update through Toggle.
                apply(value);
            }
        }

        [RelayCommand]
        private void Remove()
        {
            // Calls the page's Remove for this row's Id.
            remove();
        }
    }
}
