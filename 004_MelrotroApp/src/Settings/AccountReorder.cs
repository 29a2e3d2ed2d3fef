using Melrotro.Core.Geometry;

namespace Melrotro.App.Settings;

/// <summary>
/// Drag reorder over the rows' frames as they were laid out when the drag began: how far the
/// dragged row may travel, how far the others slide aside, and the slot it lands in.
/// </summary>
public static class AccountReorder
{
    /// <summary>The pointer's travel, kept between the first row's top and the last row's bottom.</summary>
    public static double ClampedTranslation(double raw, string dragged, List<string> ids, Dictionary<string, RectD> frames)
    {
        var frame = frames[dragged];
        return Math.Clamp(raw, frames[ids[0]].MinY - frame.MinY, Math.Max(0, frames[ids[^1]].MaxY - frame.MaxY));
    }

    /// <summary>The index the dragged row lands at: past every row whose middle its own middle has crossed.</summary>
    public static int? TargetIndex(List<string> ids, string dragged, double translation, Dictionary<string, RectD> frames)
    {
        var to = ids.IndexOf(dragged);
        if (to < 0) return null;
        var middle = frames[dragged].MidY + translation;
        while (to + 1 < ids.Count && middle > frames[ids[to + 1]].MidY) to++;
        while (to > 0 && middle < frames[ids[to - 1]].MidY) to--;
        return to;
    }

    /// <summary>
    /// Where a row is drawn from its slot: the dragged row follows the pointer; a row it has passed
    /// slides one dragged-row height the other way, into the slot left open.
    /// </summary>
    public static double Shift(string id, string dragged, double translation, List<string> ids, Dictionary<string, RectD> frames)
    {
        if (id == dragged) return translation;
        var from = ids.IndexOf(dragged);
        var to = TargetIndex(ids, dragged, translation, frames) ?? from;
        var index = ids.IndexOf(id);
        var step = frames[dragged].Height;
        if (index > from && index <= to) return -step;
        if (index < from && index >= to) return step;
        return 0;
    }
}
