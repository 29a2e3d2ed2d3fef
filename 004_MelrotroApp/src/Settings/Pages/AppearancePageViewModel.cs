/*
 * Backs the appearance settings page by exposing the stored appearance record as bindable
 * properties, segment pickers, a language list and an accent palette, and writing each user change
 * back as a modified copy of that record. Every picker callback and property handler sends its
 * change through Appearance with a with expression that replaces one field, or two for the limits
 * reset, so the rest of the record is kept. Load works the other way, copying Snapshot.Appearance
 * into every property and picker. The constructor builds all pickers and swatches first and calls
 * Reload last. Each Text call pairs a Portuguese string with its English counterpart.
 */
using System.Globalization;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Melrotro.App.Controls;
using Melrotro.Core.Geometry;
using Melrotro.Core.Settings;
using Melrotro.Platform;

namespace Melrotro.App.Settings.Pages;

public sealed partial class AppearancePageViewModel : SettingsPageViewModel
{
    public AppearancePageViewModel(NotchServices services) : base(services)
    {
        // The pickers and swatches take their initial selection from this one snapshot, and later
        // values reach them through Show and IsSelected in Load.
        var appearance = Snapshot.Appearance;

        // Each SegmentOptions gets its ordered choices, the stored selection, a function that
        // titles each choice, and a callback that writes the picked value into the matching record
        // field.
        Surfaces = new SegmentOptions<NotchSurface>(
            [NotchSurface.Liquid, NotchSurface.DarkGlass, NotchSurface.Solid],
            appearance.Surface, SurfaceTitle,
            value => Appearance(a => a with { Surface = value }));

        Renewals = new SegmentOptions<RenewalStyle>(
            [RenewalStyle.Time, RenewalStyle.Date, RenewalStyle.Remaining],
            appearance.Renewal, RenewalTitle,
            value => Appearance(a => a with { Renewal = value }));

        WeeklyRings = new SegmentOptions<WeeklyRingStyle>(
            [WeeklyRingStyle.Off, WeeklyRingStyle.Inside, WeeklyRingStyle.Outside],
            appearance.WeeklyRing, WeeklyRingTitle,
            value => Appearance(a => a with { WeeklyRing = value }));

        Visibilities = new SegmentOptions<NotchVisibility>(
            [NotchVisibility.Always, NotchVisibility.Hover, NotchVisibility.Hidden],
            appearance.Visibility, VisibilityTitle,
            value => Appearance(a => a with { Visibility = value }));

        Triggers = new SegmentOptions<NotchOpenTrigger>(
            [NotchOpenTrigger.Hover, NotchOpenTrigger.Click],
            appearance.OpenTrigger, TriggerTitle,
            value => Appearance(a => a with { OpenTrigger = value }));

        // There are only two size modes, so a conditional takes the place of a title method, and
        // anything other than Preset is titled Custom.
        SizeModes = new SegmentOptions<NotchSizeMode>(
            [NotchSizeMode.Preset, NotchSizeMode.Custom],
            appearance.SizeMode,
            mode => mode == NotchSizeMode.Preset ? Text("Predefinido", "Preset") : Text("Personalizado", "Custom"),
            value => Appearance(a => a with { SizeMode = value }));

        Presets = new SegmentOptions<NotchPreset>(
            [NotchPreset.Small, NotchPreset.Medium, NotchPreset.Large],
            appearance.Preset, PresetTitle,
            value => Appearance(a => a with { Preset = value }));

        IconPolicies = new SegmentOptions<AppIconPolicy>(
            [AppIconPolicy.Dock, AppIconPolicy.MenuBar, AppIconPolicy.None],
            appearance.IconPolicy, IconPolicyTitle,
            value => Appearance(a => a with { IconPolicy = value }));

        // There is one entry per AppLanguage value, in declaration order. Titles are computed once
        // here from the language stored at construction, and this class does not recompute them
        // later.
        LanguageChoices = Enum.GetValues<AppLanguage>()
            .Select(value => new LanguageChoice(value, value.MenuTitle(appearance.Language))).ToList().AsReadOnly();

        // There is one swatch per palette colour, indexed from 0 to Count minus 1. With eight
        // colours and a stored index of 2, only the third swatch starts selected. Picking a swatch
        // sets AccentIndex to its index, which then stores it through OnAccentIndexChanged.
        Accents = Enumerable.Range(0, AccentPalette.Colors.Count)
            .Select(index => new AccentSwatch(
                index, Swatch(index), index == appearance.AccentIndex, () => AccentIndex = index)).ToList().AsReadOnly();

        // Load reads Accents, LanguageChoices and every SegmentOptions, so all of them are
        // assigned before this call.
        Reload();
    }

    public override VectorMark? HeaderMark => VectorMark.MacWindow;
    public override string HeaderTint => "#3373FF";
    public override string HeaderTitle => Text("Aparência", "Appearance");
    public override string HeaderSubtitle => Text(
        "Onde a ilha fica e como ela aparece em cada tela.",
        "Where the island lives and how it looks on every screen.");

    public SegmentOptions<NotchSurface> Surfaces { get; }
    public SegmentOptions<RenewalStyle> Renewals { get; }
    public SegmentOptions<WeeklyRingStyle> WeeklyRings { get; }
    public SegmentOptions<NotchVisibility> Visibilities { get; }
    public SegmentOptions<NotchOpenTrigger> Triggers { get; }
    public SegmentOptions<NotchSizeMode> SizeModes { get; }
    public SegmentOptions<NotchPreset> Presets { get; }
    public SegmentOptions<AppIconPolicy> IconPolicies { get; }
    public IReadOnlyList<LanguageChoice> LanguageChoices { get; }
    public IReadOnlyList<AccentSwatch> Accents { get; }

    public string StyleSection => Text("Estilo do notch", "Notch style");
    public string PositionSection => Text("Posição", "Position");
    public string GeneralSection => Text("Geral", "General");
    public string LimitsSection => Text("Limites de uso", "Usage limits");
    public string AppSection => Text("App", "App");

    // MARK: - Style

    public string ClassicTitle => Text("Clássico", "Classic");
    public string ClassicNote => Text("Preso à borda", "Joined to the edge");
    public string FloatingTitle => Text("Flutuante", "Floating");
    public string FloatingNote => Text("Logo abaixo da borda", "Just below the edge");

    /// <summary>
    /// These derived flags drive the two style buttons. The generated Style setter announces only
    /// Style, so OnStyleChanged raises their notifications.
    /// </summary>
    public bool IsClassic => Style == NotchStyle.Classic;
    public bool IsFloating => Style == NotchStyle.Floating;

    [ObservableProperty] private NotchStyle style;

    /// <summary>
    /// Both flags are refreshed before the new style is stored, so bound buttons update even though
    /// the flags have no backing fields.
    /// </summary>
    partial void OnStyleChanged(NotchStyle value)
    {
        OnPropertyChanged(nameof(IsClassic));
        OnPropertyChanged(nameof(IsFloating));
        Appearance(a => a with { NotchStyle = value });
    }

    /// <summary>
    /// Any parameter other than "floating", including null or an unknown string, selects Classic.
    /// </summary>
    [RelayCommand]
    private void PickStyle(string? which) =>
        Style = which == "floating" ? NotchStyle.Floating : NotchStyle.Classic;

    // MARK: - Position

    public string WidthTitle => Text("Largura do notch", "Notch width");
    public string WidthNote => Text(
        "A largura da cápsula fechada. O padrão acompanha a tela.",
        "The width of the closed capsule. The default follows the screen.");
    /// <summary>
    /// The width is rounded half away from zero before the cast to int, so 184.5 reads "185 pt" and
    /// 184.4 reads "184 pt".
    /// </summary>
    public string WidthReadout => $"{(int)Math.Round(NotchWidth, MidpointRounding.AwayFromZero)} pt";
    public static double WidthMinimum => NotchGeometry.NotchWidthMin;
    public static double WidthMaximum => NotchGeometry.NotchWidthMax;

    public string ResetTitle => Text("Restaurar", "Reset");

    /// <summary>
    /// Holds the slider's raw value, while the record gets the rounded one.
    /// </summary>
    [ObservableProperty] private double notchWidth;
    /// <summary>
    /// Only Load sets this, from whether the stored width is non-null. It has no change handler, so
    /// nothing here writes it back.
    /// </summary>
    [ObservableProperty] private bool hasCustomWidth;

    /// <summary>
    /// The stored width is rounded half away from zero, so a slider value of 201.5 is saved as 202,
    /// which matches what WidthReadout shows.
    /// </summary>
    partial void OnNotchWidthChanged(double value)
    {
        OnPropertyChanged(nameof(WidthReadout));
        Appearance(a => a with { NotchWidth = Math.Round(value, MidpointRounding.AwayFromZero) });
    }

    /// <summary>
    /// Load treats a null width as no custom width: HasCustomWidth becomes false and NotchWidth
    /// shows FallbackNotch.Width. This command does not set the NotchWidth property itself.
    /// </summary>
    [RelayCommand]
    private void ResetWidth() => Appearance(a => a with { NotchWidth = null });

    public string HeightTitle => Text("Altura do notch", "Notch height");
    /// <summary>
    /// "%@" is the placeholder filled by Text with the third argument. The default height is
    /// formatted in the current culture.
    /// </summary>
    public string HeightNote => Text(
        "A altura da cápsula fechada. O padrão é %@ pontos.",
        "The height of the closed capsule. The default is %@ points.",
        NotchGeometry.DefaultNotchHeight.ToString(CultureInfo.CurrentCulture));
    /// <summary>
    /// Uses the same rounding as WidthReadout, so 31.5 reads "32 pt".
    /// </summary>
    public string HeightReadout => $"{(int)Math.Round(NotchHeight, MidpointRounding.AwayFromZero)} pt";
    public static double HeightMinimum => NotchGeometry.NotchHeightMin;
    public static double HeightMaximum => NotchGeometry.NotchHeightMax;

    [ObservableProperty] private double notchHeight;

    /// <summary>
    /// Stores the height rounded the same way as the width. Unlike the width, the height has no
    /// null default and no reset command here.
    /// </summary>
    partial void OnNotchHeightChanged(double value)
    {
        OnPropertyChanged(nameof(HeightReadout));
        Appearance(a => a with { NotchHeight = Math.Round(value, MidpointRounding.AwayFromZero) });
    }

    public string EdgeNote => Text(
        "Arraste a ilha para movê-la. Perto de outra borda, ela encaixa.",
        "Drag the island to move it. Let go near another edge to snap there.");
    public string TopTitle => Text("Superior", "Top");
    public string BottomTitle => Text("Inferior", "Bottom");
    public string LeftTitle => Text("Esquerda", "Left");
    public string RightTitle => Text("Direita", "Right");

    /// <summary>
    /// There is one flag per edge, and exactly one is true for any of the four edges. OnEdgeChanged
    /// refreshes all four because any of them may flip.
    /// </summary>
    public bool EdgeIsTop => Edge == NotchEdge.Top;
    public bool EdgeIsBottom => Edge == NotchEdge.Bottom;
    public bool EdgeIsLeft => Edge == NotchEdge.Left;
    public bool EdgeIsRight => Edge == NotchEdge.Right;

    [ObservableProperty] private NotchEdge edge;

    partial void OnEdgeChanged(NotchEdge value)
    {
        OnPropertyChanged(nameof(EdgeIsTop));
        OnPropertyChanged(nameof(EdgeIsBottom));
        OnPropertyChanged(nameof(EdgeIsLeft));
        OnPropertyChanged(nameof(EdgeIsRight));
        Appearance(a => a with { Edge = value });
    }

    /// <summary>
    /// "top", "bottom" and "left" map to their edges. Every other value, including null, falls
    /// through to Right.
    /// </summary>
    [RelayCommand]
    private void PickEdge(string? which) => Edge = which switch
    {
        "top" => NotchEdge.Top,
        "bottom" => NotchEdge.Bottom,
        "left" => NotchEdge.Left,
        _ => NotchEdge.Right,
    };

    // MARK: - General

    public string SurfaceTitleText => Text("Superfície", "Surface");
    public string SurfaceNote => Text(
        "Dark glass é um material escuro. Solid black é o preto chapado.",
        "Dark glass is a dark material. Solid black is flat black.");

    /// <summary>
    /// This is the section label. It uses the same wording RenewalTitle gives for
    /// RenewalStyle.Time, but the two are separate members.
    /// </summary>
    public string RenewalTitleText => Text("Hora de renovação", "Renewal time");

    public string PaceTitle => Text("Exibir ritmo de uso", "Show usage pace");
    public string PaceNote => Text(
        "Compara cada cota cronometrada com o tempo restante até a renovação, " +
        "mostrando a cota em déficit ou guardada em reserva.",
        "Compares each timed quota with the time left until renewal, showing the quota " +
        "in deficit or held in reserve.");
    /// <summary>
    /// Each boolean toggle below follows one pattern: the generated property holds the shown value,
    /// and its partial handler writes that single field into the record.
    /// </summary>
    [ObservableProperty] private bool showPace;
    partial void OnShowPaceChanged(bool value) => Appearance(a => a with { ShowPace = value });

    public string SparkTitle => Text("Exibir Spark e code review", "Show Spark and code review");
    public string SparkNote => Text(
        "O anel continua na janela principal do Codex. Spark e code review ficam no cartão.",
        "The ring still follows the main Codex window. Spark and code review stay in the hover card.");
    [ObservableProperty] private bool showSpark;
    partial void OnShowSparkChanged(bool value) => Appearance(a => a with { ShowSpark = value });

    public string WeeklyRingTitleText => Text("Anel semanal", "Weekly ring");
    public string WeeklyRingNote => Text(
        "Um anel por provedor, mostrando o limite principal. A cota semanal fica no cartão.",
        "One ring per provider, showing the headline limit. The weekly allowance stays in the hover card.");

    public string ClaudeDailyTitle => Text("Anel de ritmo diário do Claude", "Claude daily pace ring");
    public string ClaudeDailyNote => Text(
        "O anel principal do Claude mostra a parcela de hoje do limite semanal — um sétimo por " +
        "dia, contado a partir da redefinição semanal — em vez da sessão.",
        "Claude's main ring shows today's share of the weekly limit — one seventh per day, " +
        "counted from the weekly reset — instead of the session.");
    [ObservableProperty] private bool claudeDailyRing;
    partial void OnClaudeDailyRingChanged(bool value) =>
        Appearance(a => a with { ClaudeDailyRing = value });

    public string DisplayTitle => Text("Exibição", "Display");
    public string DisplayNote => Text(
        "Uma pequena cápsula na borda da tela que abre quando você chega nela.",
        "A small capsule on the screen edge that opens when you reach it.");

    public string TriggerTitleText => Text("Abrir o notch", "Open the notch");
    public string TriggerNote => Text(
        "No modo Ao clicar, passar o cursor só dá uma balançada no notch; o clique é que abre.",
        "In Click mode, hovering only nudges the notch; a click is what opens it.");

    [ObservableProperty] private bool haptics;
    partial void OnHapticsChanged(bool value) => Appearance(a => a with { Haptics = value });

    public string HapticsTitle => Text("Toque háptico", "Haptic touch");
    public string HapticsNote => Text(
        "O trackpad dá um toque leve quando o notch abre, encaixa ou recebe um arquivo.",
        "The trackpad gives a light tap when the notch opens, snaps, or takes a file.");

    [ObservableProperty] private bool foldForFullscreen;
    partial void OnFoldForFullscreenChanged(bool value) =>
        Appearance(a => a with { FoldForFullscreen = value });

    public string FoldTitle => Text("Dobrar em apps de tela cheia", "Fold for full-screen apps");
    public string FoldNote => Text(
        "Em tela cheia o notch volta para a cápsula fechada e continua na tela. Desligado, " +
        "uma ilha fixada permanece aberta sobre o app da frente.",
        "Over a full-screen app the notch returns to the closed capsule and stays on screen. " +
        "Off leaves a pinned island open over the frontmost app.");

    public string SizeTitle => Text("Tamanho", "Size");
    public string SizeNote => Text("O tamanho com que o notch foi desenhado.", "The size the notch was drawn at.");

    /// <summary>
    /// The scale is written back as given, without the rounding that width and height get.
    /// </summary>
    [ObservableProperty] private double customScale;
    partial void OnCustomScaleChanged(double value) => Appearance(a => a with { CustomScale = value });

    /// <summary>
    /// Mirrors whether the stored SizeMode is Custom. Load sets it and nothing here writes it back,
    /// so a pick in SizeModes changes it only through a later Load.
    /// </summary>
    [ObservableProperty] private bool isCustomSize;

    public string RecenterNote => Text(
        "Segure Alt e arraste o notch para deslizá-lo ao longo da borda. " +
        "Cada borda lembra onde você o deixou.",
        "Hold Alt and drag the notch to slide it along the edge. " +
        "Each edge remembers where you left it.");
    public string RecenterTitle => Text("Recentralizar", "Recenter");

    public string WatchTitle => Text("Limite de atenção", "Watch limit");
    public string CriticalTitle => Text("Limite crítico", "Critical limit");

    [ObservableProperty] private double watchLimit;
    partial void OnWatchLimitChanged(double value) => Appearance(a => a with { WatchLimit = value });

    [ObservableProperty] private double criticalLimit;
    partial void OnCriticalLimitChanged(double value) => Appearance(a => a with { CriticalLimit = value });

    /// <summary>
    /// The settings service does all of the recentering, and no property on this page changes.
    /// </summary>
    [RelayCommand]
    private void Recenter() => Services.Settings.Recenter();

    /// <summary>
    /// The defaults go straight into the record without setting WatchLimit or CriticalLimit, and
    /// Load is what copies stored values into those properties. Both fields change in one with
    /// expression, so a single Appearance call covers them.
    /// </summary>
    [RelayCommand]
    private void ResetLimits() => Appearance(a => a with { WatchLimit = 0.5, CriticalLimit = 0.7 });

    public string ResetDefaultsTitle => Text("Restaurar padrões", "Reset to defaults");
    public string AccentTitle => Text("Cor de destaque", "Accent color");

    /// <summary>
    /// Both the constructor's swatch callbacks and Load set this index.
    /// </summary>
    [ObservableProperty] private int accentIndex;
    /// <summary>
    /// Only the stored index changes here; the swatches' IsSelected flags follow in Load.
    /// </summary>
    partial void OnAccentIndexChanged(int value) => Appearance(a => a with { AccentIndex = value });

    public string IconTitle => Text("Ícone do app", "App icon");
    [ObservableProperty] private string iconNote = "";

    public string LanguageTitle => Text("Idioma", "Language");
    public string LanguageNote => Text(
        "Acompanha o idioma preferido do Windows.", "Matches the system's preferred language.");

    /// <summary>
    /// This is null when Load finds no choice matching the stored language.
    /// </summary>
    [ObservableProperty] private LanguageChoice? selectedLanguage;

    /// <summary>
    /// A null selection, which comes from Load finding no match, is ignored so that it never writes
    /// a language.
    /// </summary>
    partial void OnSelectedLanguageChanged(LanguageChoice? value)
    {
        if (value is not null)
        {
            Appearance(a => a with { Language = value.Value });
        }
    }

    [ObservableProperty] private string renewalNote = "";

    /// <summary>Shows the stored appearance; runs suppressed, so nothing is written back.</summary>
    protected override void Load()
    {
        // One snapshot is read so that every property below reflects the same record.
        var appearance = Snapshot.Appearance;
        Style = appearance.NotchStyle;
        // A null stored width means there is no custom width. The next line then shows
        // FallbackNotch.Width in the slider, and because Load runs suppressed, the record keeps
        // null.
        HasCustomWidth = appearance.NotchWidth is not null;
        NotchWidth = appearance.NotchWidth ?? NotchGeometry.FallbackNotch.Width;
        NotchHeight = appearance.NotchHeight;
        Edge = appearance.Edge;
        ShowPace = appearance.ShowPace;
        ShowSpark = appearance.ShowSpark;
        ClaudeDailyRing = appearance.ClaudeDailyRing;
        Haptics = appearance.Haptics;
        FoldForFullscreen = appearance.FoldForFullscreen;
        CustomScale = appearance.CustomScale;
        IsCustomSize = appearance.SizeMode == NotchSizeMode.Custom;
        WatchLimit = appearance.WatchLimit;
        CriticalLimit = appearance.CriticalLimit;
        AccentIndex = appearance.AccentIndex;
        // AccentIndex's handler only stores the index, so each swatch's IsSelected is set here.
        // Exactly one swatch is marked when the stored index is within the palette, and none
        // otherwise.
        foreach (var swatch in Accents) swatch.IsSelected = swatch.Index == appearance.AccentIndex;
        // FirstOrDefault yields null if the stored language has no entry, which leaves the picker
        // without a selection.
        SelectedLanguage = LanguageChoices.FirstOrDefault(choice => choice.Value == appearance.Language);
        // The pickers are refreshed last, each with the value read from the same snapshot as the
        // properties above.
        Surfaces.Show(appearance.Surface);
        Renewals.Show(appearance.Renewal);
        WeeklyRings.Show(appearance.WeeklyRing);
        Visibilities.Show(appearance.Visibility);
        Triggers.Show(appearance.OpenTrigger);
        SizeModes.Show(appearance.SizeMode);
        Presets.Show(appearance.Preset);
        IconPolicies.Show(appearance.IconPolicy);
    }

    /// <summary>
    /// Looks up the palette entry, deconstructs its Bytes into red, green and blue, and builds an
    /// opaque brush, since FromRgb sets alpha to 255.
    /// </summary>
    private static SolidColorBrush Swatch(int index)
    {
        var (red, green, blue) = AccentPalette.At(index).Bytes;
        return new SolidColorBrush(Color.FromRgb(red, green, blue));
    }

    /// <summary>
    /// Each title method names its listed choices, and the discard arm catches the last listed
    /// value and any other value, so every input gets a title.
    /// </summary>
    private string SurfaceTitle(NotchSurface surface) => surface switch
    {
        NotchSurface.Liquid => Text("Vidro líquido", "Liquid glass"),
        NotchSurface.DarkGlass => Text("Vidro escuro", "Dark glass"),
        _ => Text("Preto sólido", "Solid black"),
    };

    private string RenewalTitle(RenewalStyle renewal) => renewal switch
    {
        RenewalStyle.Time => Text("Hora de renovação", "Renewal time"),
        RenewalStyle.Date => Text("Data de renovação", "Renewal date"),
        _ => Text("Tempo restante", "Time remaining"),
    };

    private string WeeklyRingTitle(WeeklyRingStyle ring) => ring switch
    {
        WeeklyRingStyle.Off => Text("Desligado", "Off"),
        WeeklyRingStyle.Inside => Text("Por dentro", "Inside"),
        _ => Text("Por fora", "Outside"),
    };

    private string VisibilityTitle(NotchVisibility visibility) => visibility switch
    {
        NotchVisibility.Always => Text("Sempre exibir", "Always show"),
        NotchVisibility.Hover => Text("Exibir ao passar o cursor", "Show on hover"),
        _ => Text("Ocultar", "Hide"),
    };

    /// <summary>
    /// Anything other than Hover is titled Click.
    /// </summary>
    private string TriggerTitle(NotchOpenTrigger trigger) => trigger == NotchOpenTrigger.Hover
        ? Text("Ao passar o cursor", "Hover")
        : Text("Ao clicar", "Click");

    private string PresetTitle(NotchPreset preset) => preset switch
    {
        NotchPreset.Small => Text("Pequeno", "Small"),
        NotchPreset.Medium => Text("Médio", "Medium"),
        _ => Text("Grande", "Large"),
    };

    /// <summary>
    /// Dock is shown as Taskbar and MenuBar as Tray.
    /// </summary>
    private string IconPolicyTitle(AppIconPolicy policy) => policy switch
    {
        AppIconPolicy.Dock => Text("Barra de tarefas", "Taskbar"),
        AppIconPolicy.MenuBar => Text("Bandeja", "Tray"),
        _ => Text("Nenhum", "None"),
    };

    /// <summary>One option in the language picker, together with the name it is shown by.</summary>
    public sealed record LanguageChoice(AppLanguage Value, string Title);

    /// <summary>One selectable swatch in the accent-colour palette.</summary>
    public sealed partial class AccentSwatch(int index, IBrush color, bool isSelected, Action pick)
        : ObservableObject
    {
        /// <summary>
        /// Fixed at creation. Load compares it with the stored AccentIndex to set IsSelected.
        /// </summary>
        public int Index { get; } = index;
        public IBrush Color { get; } = color;

        /// <summary>
        /// Observable, so when Load's loop changes it, the bound swatch updates.
        /// </summary>
        [ObservableProperty] private bool isSelected = isSelected;

        /// <summary>
        /// Runs the callback supplied by the view model, which sets AccentIndex to this swatch's
        /// index.
        /// </summary>
        [RelayCommand]
        private void Pick() => pick();
    }
}
