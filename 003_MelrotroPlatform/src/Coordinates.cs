namespace Melrotro.Platform;

/// <summary>A pair of degrees.</summary>
public sealed record Coordinates(double Latitude, double Longitude);
