using System;

namespace Melrotro.Core.License;

// `Unreachable` is the no-connection answer, split off so its wording never
// masquerades as a server refusal.
public abstract record TrialStatus
{
    public sealed record Active(DateTimeOffset StartedAt, DateTimeOffset ExpiresAt) : TrialStatus;

    public sealed record Expired(DateTimeOffset StartedAt, DateTimeOffset ExpiresAt) : TrialStatus;

    public sealed record Unreachable : TrialStatus;

    public sealed record RateLimited : TrialStatus;

    public sealed record Invalid : TrialStatus;
}
