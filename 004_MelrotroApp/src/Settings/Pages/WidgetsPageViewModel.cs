/*
 * Backs a settings page for the widgets shown when the notch opens. The constructor builds one
 * WidgetRow per widget case, each with callbacks into Toggle and Selected. Load then syncs the
 * rows, the ordered Chips list, the per-widget options and the camera choices from
 * Snapshot.Island. Switch flips, option changes, camera picks and the move commands each pass
 * Island a transform that returns an altered copy of the island settings. Selected drives
 * Describe, which picks the one option block the detail area shows.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Melrotro.App.Controls;
using Melrotro.Core.Island;
using Melrotro.Platform;

namespace Melrotro.App.Settings.Pages;

// The Widgets page: the open notch row's widgets, their order, and each
// widget's own options, Mirror camera included.
public sealed partial class WidgetsPageViewModel : SettingsPageViewModel
{
    /// <summary>
    /// The widget whose details are shown. A change runs OnSelectedChanged, which moves the row
    /// highlight and recomputes the detail flags.
    /// </summary>
    [ObservableProperty] private HomeWidget selected;
    [ObservableProperty] private string detailTitle = "";
    /// <summary>
    /// True only while the selected widget is in the open row. A widget that is switched off has no
    /// slot to move.
    /// </summary>
    [ObservableProperty] private bool canMove;

    // Which option block the selected widget owns.
    [ObservableProperty] private bool showsPlainNote;
    [ObservableProperty] private bool showsTimer;
    [ObservableProperty] private bool showsTodos;
    [ObservableProperty] private bool showsMirror;
    [ObservableProperty] private bool showsShortcuts;

    // The selected widget's own options.
    [ObservableProperty] private bool showTimerSeconds;
    [ObservableProperty] private bool timerSound;
    [ObservableProperty] private bool showCompletedTodos;
    [ObservableProperty] private MirrorCamera camera;

    /// <summary>
    /// Load clears and refills Chips and Cameras, so both are created once here and are then only
    /// refilled.
    /// </summary>
    public WidgetsPageViewModel(NotchServices services) : base(services)
    {
        // The titles are fixed in each row at this point, in the language current when the page is
        // built.
        Widgets = HomeWidgetExtensions.AllCases.Select(widget =>
            new WidgetRow(
                widget,
                Title(widget),
                Mark(widget),
                Snapshot.Island.OpenWidgets.Contains(widget),
                widget == HomeWidget.Media,
                on => Toggle(widget, on),
                () => Selected = widget)).ToList().AsReadOnly();
        Chips = new ObservableCollection<WidgetRow>();
        Cameras = new ObservableCollection<MirrorCamera>();
        Reload();
    }

    public override VectorMark? HeaderMark => VectorMark.Rectangle3Group;
    public override string HeaderTint => "#DB5C9E";
    public override string HeaderTitle => Text("Widgets", "Widgets");
    public override string HeaderSubtitle =>
        Text("O que aparece na fileira quando o notch abre.",
             "What shows in the row when the notch opens.");

    /// <summary>Every widget with its switch.</summary>
    public IReadOnlyList<WidgetRow> Widgets { get; }

    /// <summary>The open notch row, in its order.</summary>
    public ObservableCollection<WidgetRow> Chips { get; }

    /// <summary>Camera picker choices — <c>Default</c> plus each device.</summary>
    public ObservableCollection<MirrorCamera> Cameras { get; }

    public string PlainNote =>
        Text("Este widget entra na fileira do notch aberto quando o interruptor está ligado.",
             "This widget joins the open notch row while its switch is on.");
    public string MoveLeftTitle => Text("Mover para a esquerda", "Move left");
    public string MoveRightTitle => Text("Mover para a direita", "Move right");
    public string SecondsTitle => Text("Mostrar segundos", "Show seconds");
    public string TimerSoundTitle => Text("Som ao terminar", "Sound when it ends");
    public string CompletedTitle => Text("Mostrar concluídas", "Show completed");
    public string CameraTitle => Text("Câmera", "Camera");
    public string NoShortcutsNote =>
        Text("Escolha quais atalhos aparecem em Abas da ilha → Atalhos.",
             "Choose which shortcuts appear in Island Tabs → Shortcuts.");

    /// <summary>
    /// The deltas are one slot toward the start and one slot toward the end of the row.
    /// </summary>
    [RelayCommand] private void MoveLeft() => Nudge(-1);
    [RelayCommand] private void MoveRight() => Nudge(1);

    protected override void Load()
    {
        var island = Snapshot.Island;
        var open = island.OpenWidgets;
        foreach (var row in Widgets)
        {
            // SetWithoutSaving keeps this refresh from calling Toggle and writing the same state
            // back.
            row.SetWithoutSaving(open.Contains(row.Widget));
            row.IsSelected = row.Widget == Selected;
        }

        Chips.Clear();
        // Chips follow the stored open order and reuse the same row objects as Widgets. A stored
        // widget with no matching row is skipped.
        foreach (var widget in open)
        {
            var shown = Widgets.FirstOrDefault(row => row.Widget == widget);
            if (shown is not null) Chips.Add(shown);
        }

        ShowTimerSeconds = island.ShowTimerSeconds;
        TimerSound = island.TimerSound;
        ShowCompletedTodos = island.ShowCompletedTodos;

        Cameras.Clear();
        // The Default entry always comes first and has a null Id.
        Cameras.Add(new MirrorCamera(null, Text("Padrão", "Default")));
        foreach (var camera in Services.Platform.Camera.Devices())
            Cameras.Add(new MirrorCamera(camera.Id, camera.Name));
        // A stored MirrorDeviceId that matches no listed device falls back to Default at index 0.
        // A null stored id matches Default directly.
        Camera = Cameras.FirstOrDefault(choice => choice.Id == island.MirrorDeviceId)
                 ?? Cameras[0];
        Describe();
    }

    private void Describe()
    {
        DetailTitle = Title(Selected);
        CanMove = Snapshot.Island.OpenWidgets.Contains(Selected);
        ShowsTimer = Selected == HomeWidget.Timer;
        ShowsTodos = Selected == HomeWidget.Todos;
        ShowsMirror = Selected == HomeWidget.Mirror;
        ShowsShortcuts = Selected == HomeWidget.Shortcuts;
        // The plain note is shown when none of the four option blocks applies, for example for
        // Media, Calendar or Notes.
        ShowsPlainNote = !ShowsTimer && !ShowsTodos && !ShowsMirror && !ShowsShortcuts;
    }

    partial void OnSelectedChanged(HomeWidget value)
    {
        foreach (var row in Widgets) row.IsSelected = row.Widget == value;
        Describe();
    }

    partial void OnShowTimerSecondsChanged(bool value) =>
        Island(i => i with { ShowTimerSeconds = value });
    partial void OnTimerSoundChanged(bool value) =>
        Island(i => i with { TimerSound = value });
    partial void OnShowCompletedTodosChanged(bool value) =>
        Island(i => i with { ShowCompletedTodos = value });
    partial void OnCameraChanged(MirrorCamera value)
    {
        // A null Camera writes nothing, so the stored device id stays as it was.
        if (value is not null) Island(i => i with { MirrorDeviceId = value.Id });
    }

    /// <summary>Move a widget one slot along the open row.</summary>
    private void Nudge(int delta)
    {
        Island(island =>
        {
            // The transform works on a copy of the list and returns the island unchanged when the
            // move is impossible. With the open row [Media, Calendar, Timer] and Calendar
            // selected, a delta of -1 gives from 1 and to 0, and the row becomes [Calendar, Media,
            // Timer]. A selected widget that is not in the row (from -1), or a move past either
            // end, returns the island as it was.
            var openWidgets = island.OpenWidgets.ToList();
            var from = openWidgets.IndexOf(Selected);
            var to = from + delta;
            if (from < 0 || to < 0 || to >= openWidgets.Count) return island;
            (openWidgets[from], openWidgets[to]) = (openWidgets[to], openWidgets[from]);
            return island with { HomeWidgets = openWidgets };
        });
    }

    private void Toggle(HomeWidget widget, bool on)
    {
        Island(island =>
        {
            var open = island.OpenWidgets.ToList();
            if (on)
            {
                // A newly enabled widget goes to the end of the row, and the duplicate check keeps
                // it from being added twice. It also becomes the selected widget, so its details
                // open at once.
                if (!open.Contains(widget)) open.Add(widget);
                Selected = widget;
            }
            else
            {
                // Turning off a widget that is not in the row leaves the list as it was.
                open.Remove(widget);
            }
            return island with { HomeWidgets = open };
        });
    }

    /// <summary>
    /// The default arm covers Timer and any other value.
    /// </summary>
    private string Title(HomeWidget widget) => widget switch
    {
        HomeWidget.Media => Text("Reprodutor de mídia", "Media player"),
        HomeWidget.Calendar => Text("Calendário", "Calendar"),
        HomeWidget.Shortcuts => Text("Atalhos", "Shortcuts"),
        HomeWidget.Mirror => Text("Espelho", "Mirror"),
        HomeWidget.Notes => Text("Notas", "Notes"),
        HomeWidget.Todos => Text("Tarefas", "Todos"),
        _ => Text("Timer", "Timer"),
    };

    /// <summary>
    /// The default arm gives Timer's mark to Timer and to any unlisted value.
    /// </summary>
    private static VectorMark Mark(HomeWidget widget) => widget switch
    {
        HomeWidget.Media => VectorMark.MusicNote,
        HomeWidget.Calendar => VectorMark.Calendar,
        HomeWidget.Shortcuts => VectorMark.Sparkles,
        HomeWidget.Mirror => VectorMark.Viewfinder,
        HomeWidget.Notes => VectorMark.NoteText,
        HomeWidget.Todos => VectorMark.Checklist,
        _ => VectorMark.Timer,
    };

    /// <summary>A camera the Mirror tool can pick; no <c>Id</c> is the
    /// platform's own <c>Default</c>.</summary>
    public sealed record MirrorCamera(string Id, string Name);

    /// <summary>One open-notch widget as a switch row.</summary>
    public sealed partial class WidgetRow(
        HomeWidget widget,
        string title,
        VectorMark mark,
        bool isOn,
        bool isSelected,
        Action<bool> apply,
        Action select) : ObservableObject
    {
        /// <summary>
        /// The generated setter calls OnIsOnChanged only when the value actually changes, so
        /// setting the same state does not call apply.
        /// </summary>
        [ObservableProperty] private bool isOn = isOn;
        [ObservableProperty] private bool isSelected = isSelected;
        /// <summary>
        /// Set only for the length of SetWithoutSaving so that OnIsOnChanged skips apply.
        /// </summary>
        private bool quiet;

        public HomeWidget Widget { get; } = widget;
        public string Title { get; } = title;
        public VectorMark Mark { get; } = mark;
        /// <summary>
        /// True only for the Sparkles and MusicNote marks, which belong to the Shortcuts and Media
        /// rows.
        /// </summary>
        public bool Filled { get; } = mark == VectorMark.Sparkles
                                     || mark == VectorMark.MusicNote;

        /// <summary>Refresh the checkmark without writing settings.</summary>
        public void SetWithoutSaving(bool value)
        {
            quiet = true;
            IsOn = value;
            quiet = false;
        }

        partial void OnIsOnChanged(bool value)
        {
            if (!quiet) apply(value);
        }

        [RelayCommand] private void Select() => select();
    }
}
