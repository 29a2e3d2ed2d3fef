/*
 * Immutable record pairing an app name with the moment its session began.
 */
namespace Melrotro.Platform;

public sealed record MicSession(string App, DateTimeOffset Since);
