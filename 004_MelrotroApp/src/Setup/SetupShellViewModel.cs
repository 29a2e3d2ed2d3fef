/*
 * Runs a linear setup wizard. It holds an ordered list of step entries, each pairing a stage with
 * its next-button label and a content view-model, and exposes the entry at CurrentIndex along with
 * flags derived from it. Back and Next move the index. Every index change re-announces the derived
 * properties so bindings refresh. Finishing at the last step, or skipping from any step, marks the
 * welcome complete through the license service and raises CompletionRequested. Secondary forwards
 * to the license step's trial command.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Melrotro.App.Setup.Steps;
using Melrotro.App.Shell;
using Melrotro.Platform;

namespace Melrotro.App.Setup;

/// <summary>
/// Wizard navigation — step content lives in each step view-model.
/// </summary>
public sealed partial class SetupShellViewModel : ViewModels.ObservableBase
{
    private readonly NotchServices services;
    /// <summary>
    /// List order is the wizard order: index 0 is Welcome and index 8 is Social, so CurrentIndex
    /// stays within 0..8.
    /// </summary>
    private readonly List<StepEntry> steps;

    [ObservableProperty]
    private int currentIndex;

    public SetupShellViewModel(NotchServices services)
    {
        this.services = services;
        // Every step view-model is built here, up front, and kept in the list, so a step keeps its
        // state when the user goes back to it. Only License sets SecondaryLabel and only Welcome
        // sets FooterNote.
        steps =
        [
            new StepEntry(SetupStage.Welcome, "Começar", new WelcomeStepViewModel(services))
            {
                FooterNote = "Versão " + WelcomeStepViewModel.Version,
            },
            new StepEntry(SetupStage.QuickSettings, "Continuar", new QuickSettingsStepViewModel(services)),
            new StepEntry(SetupStage.License, "Continuar", new LicenseStepViewModel(services))
            {
                SecondaryLabel = "Iniciar teste",
            },
            new StepEntry(SetupStage.Permissions, "Continuar", new PermissionsStepViewModel(services)),
            new StepEntry(SetupStage.Music, "Continuar", new MusicStepViewModel(services)),
            new StepEntry(SetupStage.Location, "Continuar", new LocationStepViewModel(services)),
            new StepEntry(SetupStage.Style, "Continuar", new StyleStepViewModel(services)),
            new StepEntry(SetupStage.Tray, "Continuar", new TrayStepViewModel(services)),
            new StepEntry(SetupStage.Social, "Concluir", new SocialStepViewModel(services)),
        ];
    }

    /// <summary>
    /// Indexes the list directly and throws if CurrentIndex leaves 0..8. The guards in Back and
    /// Next keep it in range.
    /// </summary>
    public StepEntry Current => steps[CurrentIndex];

    public bool CanGoBack => CurrentIndex > 0;

    public bool IsLast => CurrentIndex == steps.Count - 1;

    public bool IsWelcome => Current.Stage == SetupStage.Welcome;

    public bool HasSecondary => Current.SecondaryLabel is not null;

    public string? FooterNote => Current.FooterNote;

    /// <summary>First letter of the account, shown while no picture resolves.</summary>
    public static string Initials => UserProfile.Initials;

    /// <summary>The account's own picture, resolved once.</summary>
    public static Avalonia.Media.Imaging.Bitmap? Avatar => UserProfile.Picture;

    public static bool HasAvatar => UserProfile.HasPicture;

    public event EventHandler? CompletionRequested;

    /// <summary>
    /// These properties are computed, not stored, so nothing else would notify bindings. For
    /// example, moving from 0 to 1 flips CanGoBack to true and IsWelcome to false, and the footer
    /// note disappears.
    /// </summary>
    partial void OnCurrentIndexChanged(int value)
    {
        OnPropertyChanged(nameof(Current));
        OnPropertyChanged(nameof(CanGoBack));
        OnPropertyChanged(nameof(IsLast));
        OnPropertyChanged(nameof(IsWelcome));
        OnPropertyChanged(nameof(HasSecondary));
        OnPropertyChanged(nameof(FooterNote));
    }

    [RelayCommand]
    private void Back()
    {
        if (CanGoBack)
        {
            CurrentIndex--;
        }
    }

    [RelayCommand]
    private void Next()
    {
        // On the last step Next finishes instead of incrementing, so the index never passes Count
        // - 1.
        if (IsLast)
        {
            services.License.CompleteWelcome();
            CompletionRequested?.Invoke(this, EventArgs.Empty);
            return;
        }

        CurrentIndex++;
    }

    [RelayCommand]
    private void Secondary()
    {
        // Only the License step has a secondary action. On any other step this command does
        // nothing.
        if (Current.Content is LicenseStepViewModel license)
        {
            license.StartTrialCommand.Execute(null);
        }
    }

    [RelayCommand]
    private void Skip()
    {
        // Ends the wizard the same way as finishing on the last step, whatever step is current.
        services.License.CompleteWelcome();
        CompletionRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Immutable description of one step. The init-only labels are null when a step has no
    /// secondary button or footer.
    /// </summary>
    public sealed record StepEntry(
        SetupStage Stage,
        string NextLabel,
        ObservableObject Content)
    {
        public string? SecondaryLabel { get; init; }

        public string? FooterNote { get; init; }
    }
}
