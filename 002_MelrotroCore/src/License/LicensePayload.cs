namespace Melrotro.Core.License;

/// <summary>Raw payload of the license endpoints (validate, recover, trial).
/// All fields optional — the server omits what does not apply.</summary>
public sealed record LicensePayload(
    bool? Valid = null, string? Plan = null, string? Error = null, string? Reason = null,
    bool? Ok = null, string? Message = null, bool? Active = null,
    string? StartedAt = null, string? ExpiresAt = null);
