using Melrotro.Core.Geometry;

namespace Melrotro.Platform;

/// <summary>One display, in the OS's coordinate space.</summary>
public sealed record ScreenInfo(
    string Id,
    string Name,
    RectD Frame,
    RectD WorkArea,
    double Scale,
    bool IsPrimary,
    bool IsBuiltIn,
    double? NotchWidth = null);
