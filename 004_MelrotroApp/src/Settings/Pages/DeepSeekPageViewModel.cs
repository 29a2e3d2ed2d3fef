/*
 * Backs the DeepSeek settings page, which has a pricing switch, seven peak-day toggles and a list
 * of peak windows held in minutes. Every user change goes through Update as a with-expression on
 * the immutable settings record. Load copies the current Snapshot back into the bound properties.
 * Day toggles and window rows are small observable objects that carry callbacks into this view
 * model, and ToggleDay, Edit and Remove find their target by day number or window Id. Load sets
 * day states through SetWithoutSaving, so refreshing the page does not trigger saves for them.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Melrotro.Core.Settings;
using Melrotro.Platform;

namespace Melrotro.App.Settings.Pages;

public sealed partial class DeepSeekPageViewModel : SettingsPageViewModel
{
    /// <summary>
    /// Display order of the day toggles. With DayName's mapping, day 1 (Dom) comes last, after day
    /// 7.
    /// </summary>
    private static readonly int[] DayOrder = [2, 3, 4, 5, 6, 7, 1];

    public DeepSeekPageViewModel(NotchServices services)
        : base(services)
    {
        // Every toggle starts off, and Load sets the real state. Each toggle's callback closes
        // over its own day number.
        Days = [.. DayOrder.Select(day => new DayToggle(day, DayName(day), false, on => ToggleDay(day, on)))];
        // Both collections must exist before Reload, because Load walks Days and clears and
        // refills Windows.
        Windows = new();
        Reload();
    }

    public override string HeaderTitle => "DeepSeek";
    public override string HeaderSubtitle => Text(
        "Preços de pico e fora de pico para seus gastos com DeepSeek.",
        "Peak and off-peak prices for your DeepSeek spend.");
    public IReadOnlyList<DayToggle> Days { get; }
    public ObservableCollection<WindowRow> Windows { get; }
    public string PricingSection => Text("Preço de pico e fora de pico", "Peak/off-peak pricing");
    public string PricingTitle => Text("Exibir preços do DeepSeek", "Show DeepSeek pricing");
    public string PricingNote => Text(
        "Mostra a fase de cobrança atual e a próxima troca de pico no cartão do DeepSeek.",
        "Shows the current billing phase and the next peak/off-peak change on the DeepSeek usage card.");
    public string RuleSection => Text("Regra de pico", "Peak rule");
    public string RuleNote => Text(
        "A grade fica neste PC porque não dá para lê-la de uma API oficial. Os horários abaixo são UTC; o cartão converte a próxima troca para o seu fuso.",
        "The schedule is kept on this PC because it cannot be read reliably from an official API. Times below are UTC; the card converts the next change to your local time.");
    public string DaysTitle => Text("Dias de pico", "Peak days");
    public string AddWindowTitle => Text("Adicionar janela de pico", "Add peak window");
    public string RestoreTitle => Text("Restaurar a regra padrão", "Restore current default rule");

    [ObservableProperty]
    private bool showPricing;

    partial void OnShowPricingChanged(bool value)
    {
        Update(settings => settings with { DeepSeek = settings.DeepSeek with { ShowPricing = value } });
    }

    [RelayCommand]
    private void AddWindow()
    {
        // The new window spans minutes 720 to 780, which the row labels show as 12:00 to 13:00
        // UTC. A fresh Guid gives it an Id that Edit and Remove can match.
        Update(settings => settings with
        {
            DeepSeek = settings.DeepSeek with
            {
                Windows = [.. settings.DeepSeek.Windows, new PeakWindow(Guid.NewGuid(), StartMinutes: 720, EndMinutes: 780)],
            },
        });
    }

    [RelayCommand]
    private void Restore() => Services.Settings.RestoreDeepSeekDefault();

    protected override void Load()
    {
        var deepSeek = Snapshot.DeepSeek;
        ShowPricing = deepSeek.ShowPricing;
        foreach (var day in Days)
        {
            // SetWithoutSaving keeps the toggle's callback from calling ToggleDay, so loading a
            // state never writes it back.
            day.SetWithoutSaving(deepSeek.PeakDays.Contains(day.Day));
        }

        // Rows are rebuilt rather than updated, so titles are renumbered in list order and the row
        // at index 0 gets number 1.
        Windows.Clear();
        for (var index = 0; index < deepSeek.Windows.Count; index++)
        {
            // The row's callbacks capture this window's Id, not its index, so an edit or removal
            // targets the right window even if the list order shifts.
            var window = deepSeek.Windows[index];
            Windows.Add(new(
                window.Id,
                Text("Janela %@", "Window %@", (index + 1).ToString(System.Globalization.CultureInfo.CurrentCulture)),
                window.StartMinutes,
                window.EndMinutes,
                (start, end) => Edit(window.Id, start, end),
                () => Remove(window.Id)));
        }
    }

    /// <summary>
    /// Any value outside 1 to 6 falls through to Sáb.
    /// </summary>
    private static string DayName(int day) => day switch
    {
        1 => "Dom",
        2 => "Seg",
        3 => "Ter",
        4 => "Qua",
        5 => "Qui",
        6 => "Sex",
        _ => "Sáb",
    };

    private void ToggleDay(int day, bool on)
    {
        Update(settings =>
        {
            // Works on a copy of the stored days. Adding only when the day is absent keeps the
            // list free of duplicates, and removing an absent day does nothing.
            var days = settings.DeepSeek.PeakDays.ToList();
            if (on)
            {
                if (!days.Contains(day))
                {
                    days.Add(day);
                }
            }
            else
            {
                days.Remove(day);
            }

            // Days are stored in ascending order whatever the display order: turning on 1 while
            // [2, 3] are on saves [1, 2, 3].
            days.Sort();
            return settings with { DeepSeek = settings.DeepSeek with { PeakDays = days } };
        });
    }

    private void Edit(Guid id, int start, int end)
    {
        // Replaces only the window whose Id matches, so an unknown Id leaves the list as it was.
        Update(settings => settings with
        {
            DeepSeek = settings.DeepSeek with
            {
                Windows = settings.DeepSeek.Windows
                    .Select(window => window.Id == id ? window with { StartMinutes = start, EndMinutes = end } : window)
                    .ToList(),
            },
        });
    }

    private void Remove(Guid id)
    {
        // Filters by Id, so removing an Id that is not present writes back an unchanged list.
        Update(settings => settings with
        {
            DeepSeek = settings.DeepSeek with
            {
                Windows = settings.DeepSeek.Windows.Where(window => window.Id != id).ToList(),
            },
        });
    }

    public sealed partial class DayToggle : ObservableObject
    {
        private readonly Action<bool> apply;
        /// <summary>
        /// True only while SetWithoutSaving runs, and it tells OnIsOnChanged to skip the apply
        /// callback.
        /// </summary>
        private bool quiet;

        public DayToggle(int day, string title, bool isOn, Action<bool> apply)
        {
            this.apply = apply;
            // Assigns the backing field directly, so construction raises no change handler and no
            // save.
            this.isOn = isOn;
            Day = day;
            Title = title;
        }

        public int Day { get; }
        public string Title { get; }
        public void SetWithoutSaving(bool value)
        {
            quiet = true;
            // The generated setter calls OnIsOnChanged only when the value differs, so setting the
            // current value does nothing in either mode.
            IsOn = value;
            quiet = false;
        }

        [ObservableProperty]
        private bool isOn;

        partial void OnIsOnChanged(bool value)
        {
            if (!quiet)
            {
                apply(value);
            }
        }
    }

    public sealed partial class WindowRow : ObservableObject
    {
        private readonly Action<int, int> apply;
        private readonly Action remove;

        public WindowRow(Guid id, string title, int start, int end, Action<int, int> apply, Action remove)
        {
            Id = id;
            Title = title;
            // Fields are set directly, so building a row does not call Save.
            this.start = start;
            this.end = end;
            this.apply = apply;
            this.remove = remove;
        }

        public Guid Id { get; }
        public string Title { get; }
        public string StartLabel => Clock(Start);
        public string EndLabel => Clock(End);

        /// <summary>
        /// Start and End are doubles that can hold fractional minutes, and Save and Clock both
        /// round them to whole minutes.
        /// </summary>
        [ObservableProperty]
        private double start;

        [ObservableProperty]
        private double end;

        partial void OnStartChanged(double value)
        {
            OnPropertyChanged(nameof(StartLabel));
            // A change to either bound refreshes its label and saves both bounds together through
            // the Edit callback.
            Save();
        }

        partial void OnEndChanged(double value)
        {
            OnPropertyChanged(nameof(EndLabel));
            Save();
        }

        [RelayCommand]
        private void Remove() => remove();

        private static string Clock(double minutes)
        {
            // Rounds half away from zero, then splits the value into hours and minutes: 779.5
            // becomes 780, shown as 13:00.
            var value = (int)Math.Round(minutes, MidpointRounding.AwayFromZero);
            return $"{value / 60:D2}:{value % 60:D2}";
        }

        /// <summary>
        /// Rounded as the labels are, so a saved 779.6 becomes 780, as the label's 13:00 shows.
        /// </summary>
        private void Save() => apply((int)Math.Round(Start, MidpointRounding.AwayFromZero),
            (int)Math.Round(End, MidpointRounding.AwayFromZero));
    }
}
