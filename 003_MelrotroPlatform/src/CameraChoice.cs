namespace Melrotro.Platform;

/// <summary>A camera to choose from.</summary>
public sealed record CameraChoice(string Id, string Name);
