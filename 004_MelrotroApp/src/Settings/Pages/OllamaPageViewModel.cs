/*
 * Backs the Ollama settings page, whose three properties mirror the Ollama settings record, plus a
 * status line and commands to open the app and check the connection. Each mirrored property's
 * change handler writes its value back through Update with a with-expression, and Load copies the
 * Snapshot into the properties. MonitoringLine is derived from Enabled and is re-raised whenever
 * Enabled changes or the page loads.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Melrotro.Core.Settings;
using Melrotro.Platform;

namespace Melrotro.App.Settings.Pages;

public sealed partial class OllamaPageViewModel : SettingsPageViewModel
{
    public OllamaPageViewModel(NotchServices services)
        : base(services)
    {
        Reload();
    }

    public override string HeaderTitle => "Ollama";
    public override string HeaderSubtitle => Text("Modelos rodando no Ollama neste PC.", "Models running in Ollama on this PC.");
    public string ConnectionSection => Text("Conexão", "Connection");
    public string OpenTitle => Text("Abrir o Ollama", "Open Ollama");
    public string AddressTitle => Text("Endereço do servidor", "Server address");
    public string CheckTitle => Text("Testar conexão", "Check connection");
    public string MonitoringOn => Text("Monitoramento ligado.", "Monitoring on.");
    public string MonitoringOff => Text("Monitoramento desligado.", "Monitoring off.");
    /// <summary>
    /// Derived rather than stored, so OnEnabledChanged and Load must raise its change for bindings
    /// to refresh.
    /// </summary>
    public string MonitoringLine => Enabled ? MonitoringOn : MonitoringOff;
    public string Note => Text(
        "Modelos detectados aparecem em Contas → Conectado.",
        "Detected models appear in Accounts → Connected.");
    public string MeasureTitle => Text("Medir velocidade e thinking", "Measure speed and thinking");
    /// <summary>
    /// The %@ placeholder is filled with the proxy port in invariant culture, so digit grouping never
    /// splits the number.
    /// </summary>
    public string MeasureNote => Text(
        "Para medir respostas, aponte o cliente de chat para http://127.0.0.1:%@ e deixe o Melrotro aberto.",
        "To measure responses, point your chat client to http://127.0.0.1:%@ and keep Melrotro open.",
        OllamaSettings.ProxyPort.ToString(System.Globalization.CultureInfo.InvariantCulture));

    [ObservableProperty]
    private bool enabled;

    partial void OnEnabledChanged(bool value)
    {
        OnPropertyChanged(nameof(MonitoringLine));
        Update(settings => settings with { Ollama = settings.Ollama with { Enabled = value } });
    }

    [ObservableProperty]
    private string address = "";

    [ObservableProperty]
    private bool measure;

    /// <summary>
    /// Status is only displayed and never written to settings, and only Check sets it.
    /// </summary>
    [ObservableProperty]
    private string status = "";

    partial void OnAddressChanged(string value)
    {
        Update(settings => settings with { Ollama = settings.Ollama with { Address = value } });
    }

    partial void OnMeasureChanged(bool value)
    {
        Update(settings => settings with { Ollama = settings.Ollama with { Measure = value } });
    }

    [RelayCommand]
    private void Check()
    {
        // Check does not contact the server. It only reports that probing is unavailable.
        Status = Text("A sondagem do Ollama ainda não existe nesta versão do Windows.", "Probing Ollama is not available in this Windows build yet.");
    }

    [RelayCommand]
    private void Open() => Services.Platform.Apps.Open(new SignInRoute.OpenApp("com.electron.ollama", "Ollama", null));

    protected override void Load()
    {
        var ollama = Snapshot.Ollama;
        // Assigning these properties raises their change handlers; Load runs suppressed, so
        // nothing is written back to settings.
        Enabled = ollama.Enabled;
        Address = ollama.Address;
        Measure = ollama.Measure;
        // Raised even when Enabled keeps its value, because the generated setter then skips
        // OnEnabledChanged and MonitoringLine would not be announced on load.
        OnPropertyChanged(nameof(MonitoringLine));
    }
}
