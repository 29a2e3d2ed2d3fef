using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Melrotro.App.Settings;

/// <summary>
/// One option of a two-to-five way choice. The buttons sit side by side in the
/// panel instead of a drop-down, because a segmented row echoes macOS Settings
/// and keeps every option one glance away.
/// </summary>
public sealed partial class SegmentChoice(string title, bool isSelected, Action select) : ObservableObject
{
    [ObservableProperty]
    private bool isSelected = isSelected;

    [ObservableProperty]
    private string title = title;

    [RelayCommand]
    private void Pick() => select();
}

/// <summary>
/// A segmented choice bound to a value. The panel lays the choices out; this
/// keeps them in step with the setting they mirror, whoever changed it last.
/// </summary>
public sealed class SegmentOptions<T>
{
    /// <summary>
    /// Index-aligned with Choices, which Show and Relabel rely on when walking both by position.
    /// </summary>
    private readonly IReadOnlyList<T> values;
    private readonly Action<T> apply;
    private T selected;

    public SegmentOptions(
        IReadOnlyList<T> values,
        T selected,
        Func<T, string> title,
        Action<T> apply)
    {
        this.values = values;
        this.apply = apply;
        this.selected = selected;
        // Each choice captures its own value, so a click maps back without looking up an index.
        Choices = new(values.Select(value => new SegmentChoice(
            title(value),
            EqualityComparer<T>.Default.Equals(value, selected),
            () => Pick(value))));
    }

    public System.Collections.ObjectModel.ObservableCollection<SegmentChoice> Choices { get; }

    public T Selected => selected;

    /// <summary>Shows the chosen option highlighted, without writing anything back.</summary>
    public void Show(T value)
    {
        // Stores the value even if it matches no option, in which case every choice shows
        // unselected.
        selected = value;
        for (var index = 0; index < Choices.Count; index++)
        {
            Choices[index].IsSelected = EqualityComparer<T>.Default.Equals(values[index], value);
        }
    }

    /// <summary>Relabels every option, for a choice whose labels read live settings.</summary>
    public void Relabel(Func<T, string> title)
    {
        for (var index = 0; index < Choices.Count; index++)
        {
            Choices[index].Title = title(values[index]);
        }
    }

    private void Pick(T value)
    {
        // Re-picking the current option only refreshes the highlight and never calls apply, so the
        // setting is not rewritten.
        if (EqualityComparer<T>.Default.Equals(value, selected))
        {
            Show(value);
            return;
        }

        // The highlight moves before apply, so the row already shows the new pick when apply runs
        // or fails.
        Show(value);
        apply(value);
    }
}
