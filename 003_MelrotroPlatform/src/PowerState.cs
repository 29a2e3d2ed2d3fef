namespace Melrotro.Platform;

/// Battery and plug state.
public sealed record PowerState(int? Percent, bool Charging, bool Low);
