using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Melrotro.App.ViewModels;
using Melrotro.Core.Settings;
using Melrotro.Platform;

namespace Melrotro.App.Setup.Steps;

/// <summary>
/// Where the toggle button lives once the island is hidden. The pick is written
/// straight into the appearance settings, so there is one source of truth.
/// </summary>
public sealed partial class TrayStepViewModel : ObservableBase
{
    /// <summary>
    /// Index positions match PolicyNames, so both arrays must change together.
    /// </summary>
    private static readonly AppIconPolicy[] Order = [AppIconPolicy.MenuBar, AppIconPolicy.Dock, AppIconPolicy.None];

    private readonly NotchServices services;

    [ObservableProperty]
    private int policyIndex;

    /// <summary>Friendly labels, matching the order shown on screen.</summary>
    public IReadOnlyList<string> PolicyNames { get; } = ["Bandeja do sistema", "Barra de tarefas", "Nenhum"];

    public TrayStepViewModel(NotchServices services)
    {
        this.services = services;
        // An unknown saved policy gives -1 from IndexOf, which is clamped to the tray option.
        policyIndex = Math.Max(0, Array.IndexOf(Order, services.Settings.Snapshot.Appearance.IconPolicy));
    }

    public AppIconPolicy Policy => Order[Math.Clamp(PolicyIndex, 0, Order.Length - 1)];

    partial void OnPolicyIndexChanged(int value)
    {
        // The setting is saved before Policy is raised, so anything reacting to the property sees
        // the stored value.
        services.Settings.Update(settings => settings with
        {
            Appearance = settings.Appearance with { IconPolicy = Policy },
        });
        OnPropertyChanged(nameof(Policy));
    }
}
