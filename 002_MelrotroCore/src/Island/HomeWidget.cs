namespace Melrotro.Core.Island;

/// Each widget of the home screen, with its minimum size and the ones enabled at
/// the start: media, todos, calendar, mirror, notes and timer, in that order.
public enum HomeWidget
{
    Media,
    Calendar,
    Shortcuts,
    Mirror,
    Notes,
    Timer,
    Todos,
}

public static class HomeWidgetExtensions
{
    public static IReadOnlyList<HomeWidget> AllCases { get; } = Enum.GetValues<HomeWidget>();

    /// <summary>
    /// This order is the starting layout and differs from the declaration order of the enum.
    /// </summary>
    public static IReadOnlyList<HomeWidget> DefaultEnabled { get; }
        = [HomeWidget.Media, HomeWidget.Todos, HomeWidget.Calendar, HomeWidget.Mirror, HomeWidget.Notes, HomeWidget.Timer];

    /// <summary>
    /// Widths not listed, Shortcuts and Timer, use 140.
    /// </summary>
    public static double MinWidth(this HomeWidget widget) => widget switch
    {
        HomeWidget.Media => 250,
        HomeWidget.Calendar => 160,
        HomeWidget.Mirror => 120,
        HomeWidget.Notes => 170,
        HomeWidget.Todos => 160,
        _ => 140,
    };

    /// <summary>
    /// Heights not listed, Shortcuts, Mirror and Timer, use 100.
    /// </summary>
    public static double MinLength(this HomeWidget widget) => widget switch
    {
        HomeWidget.Media => 130,
        HomeWidget.Calendar or HomeWidget.Notes or HomeWidget.Todos => 110,
        _ => 100,
    };
}
