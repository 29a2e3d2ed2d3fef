using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Melrotro.App.Settings.Pages;

/// <summary>
/// "LM Studio" body — the local endpoint (Address + Check), the monitoring line,
/// the check status and the optional auth token. Probing delegates to <see cref="LmStudioProbe"/>.
/// </summary>
public sealed class LmStudioPageViewModel : ObservableObject
{
    private readonly SettingsStore _store;
    public LmStudioPageViewModel(SettingsStore store)
    {
        _store = store;
        // Trims before launching, so stray spaces pasted into the address field do not reach the
        // browser.
        OpenCommand = new RelayCommand(() => BrowserLauncher.Open(Address.Trim()));
        // Probes the untrimmed Address, while Open trims it first, so leading or trailing spaces
        // reach the probe. The awaited result replaces Status, and a repeated click can finish out
        // of order.
        CheckCommand = new RelayCommand(async () => Status = await LmStudioProbe.ProbeAsync(Address));
    }

    public string HeaderTitle => SettingsLoc.Get("LmStudioHeaderTitle");
    public string HeaderSubtitle => SettingsLoc.Get("LmStudioHeaderSubtitle");

    public string ConnectionSection => SettingsLoc.Get("LmStudioConnectionSection");
    /// <summary>
    /// Enabled, Address and Token read and write the store directly and raise no change
    /// notification of their own.
    /// </summary>
    public bool Enabled { get => _store.LmStudioEnabled; set => _store.LmStudioEnabled = value; }
    public string OpenTitle => SettingsLoc.Get("LmStudioOpenTitle");
    public IRelayCommand OpenCommand { get; }

    public string AddressTitle => SettingsLoc.Get("LmStudioAddressTitle");
    public string Address { get => _store.LmStudioAddress; set => _store.LmStudioAddress = value; }
    public string CheckTitle => SettingsLoc.Get("LmStudioCheckTitle");
    public IRelayCommand CheckCommand { get; }

    public string MonitoringLine => SettingsLoc.Get("LmStudioMonitoringLine");
    /// <summary>
    /// Status is the only property here that raises change notification, so the view refreshes when
    /// a check completes. It starts empty until the first check.
    /// </summary>
    public string Status { get; set => SetProperty(ref field, value); } = "";
    public string Note => SettingsLoc.Get("LmStudioNote");

    public string TokenTitle => SettingsLoc.Get("LmStudioTokenTitle");
    public string Token { get => _store.LmStudioToken; set => _store.LmStudioToken = value; }
    public string TokenNote => SettingsLoc.Get("LmStudioTokenNote");
}
