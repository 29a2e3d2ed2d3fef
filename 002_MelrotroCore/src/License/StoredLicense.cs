/*
 * Holds the license state kept between runs, serialized with System.Text.Json, with both trial
 * timestamps written through UnixSecondsConverter.
 */
using System;
using System.Text.Json.Serialization;
using Melrotro.Core.Support;

namespace Melrotro.Core.License;

public sealed record StoredLicense(
    bool WelcomeCompleted,
    string? LicenseKey = null,
    [property: JsonConverter(typeof(UnixSecondsConverter))] DateTimeOffset? TrialStartedAt = null,
    [property: JsonConverter(typeof(UnixSecondsConverter))] DateTimeOffset? TrialExpiresAt = null,
    bool? TrialDenied = null
);
