namespace Melrotro.Platform;

/// <summary>One panel's brightness.</summary>
public sealed record DisplayBrightness(string DisplayId, string Name, bool BuiltIn, double? Level);
