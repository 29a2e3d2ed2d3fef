using Melrotro.Core.License;
using Xunit;

namespace Melrotro.Tests;

public sealed class LicenseTests
{
    private const string Key = "ABCD-EFGH-JKLM-NPQR";
    private static readonly DateTimeOffset Start = new(2026, 3, 1, 12, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Fake transport that counts every request and answers each with the fixed result given at
    /// construction. A zero count then proves that no request was made.
    /// </summary>
    private sealed class Transport(LicenseValidation validation, TrialStatus? trial = null) : ILicenseTransport
    {
        public int Calls { get; private set; }

        public Task<LicenseValidation> ValidateAsync(string licenseKey, string deviceId, string deviceName,
            CancellationToken cancellationToken = default) { Calls++; return Task.FromResult(validation); }

        public Task<RecoverResult> RecoverAsync(string email, CancellationToken cancellationToken = default)
        { Calls++; return Task.FromResult(RecoverResult.Sent); }

        public Task<TrialStatus> StartTrialAsync(string deviceId, string deviceName,
            CancellationToken cancellationToken = default) { Calls++; return Task.FromResult(trial!); }
    }

    private static LicenseStore Store(MemoryLicenseStorage storage, Transport transport) =>
        new(storage, transport, "device", "PC");

    [Fact]
    public async Task MalformedKeyAndEmailAreRefusedWithoutARequest()
    {
        var transport = new Transport(new LicenseValidation.Valid("notch"));
        var store = Store(new MemoryLicenseStorage(), transport);

        // A key one group short and this email are both refused locally. Calls staying 0 shows
        // that neither reached the transport.
        Assert.Equal(new LicenseValidation.Denied(LicenseDenial.Invalid), await store.ActivateAsync("ABCD-EFGH-JKLM"));
        Assert.Equal(RecoverResult.InvalidEmail, await store.RecoverAsync("someone@example"));
        Assert.Equal(0, transport.Calls);
        Assert.Null(store.LicenseKey);
    }

    [Theory]
    [InlineData(true, null)]
    [InlineData(false, Key)]
    public async Task RevalidationClearsOnlyADeniedKey(bool denied, string? kept)
    {
        var storage = new MemoryLicenseStorage();
        storage.Save(new StoredLicense(true, Key));
        // A Canceled denial must wipe the stored key. Unreachable keeps it, because a failed
        // request is not a verdict on the key.
        var store = Store(storage, new Transport(denied
            ? new LicenseValidation.Denied(LicenseDenial.Canceled) : new LicenseValidation.Unreachable()));

        await store.RevalidateAsync();

        Assert.Equal(kept, store.LicenseKey);
        // A second store over the same storage checks that the clearing was persisted, not just
        // held in memory. Its transport answers null, so reading LicenseKey must not depend on a
        // request.
        Assert.Equal(kept, new LicenseStore(storage, new Transport(null!), "device", "PC").LicenseKey);
        Assert.Equal(!denied, store.HasActiveLicense);
    }

    [Fact]
    public void StoredTrialRunsThreeDaysFromItsStart()
    {
        var storage = new MemoryLicenseStorage();
        storage.Save(new StoredLicense(true, TrialStartedAt: Start));
        var store = Store(storage, new Transport(null!));

        // The trial end is exclusive: 2.9 days in is still running, and exactly 3 days is over.
        Assert.True(store.IsTrialRunning(Start.AddDays(2.9)));
        Assert.False(store.IsTrialRunning(Start.AddDays(3)));
    }

    [Fact]
    public async Task ExpiredTrialAnswerClosesTheTrialWhateverItsEndDate()
    {
        var storage = new MemoryLicenseStorage();
        // The server answers Expired while reporting an end three days after the start.
        var store = Store(storage, new Transport(null!, new TrialStatus.Expired(Start, Start.AddDays(3))));

        await store.StartTrialAsync();

        // One day in, before that reported end, the trial still reads as closed. TrialDenied is
        // stored so that the closure lasts.
        Assert.False(store.IsTrialRunning(Start.AddDays(1)));
        Assert.True(storage.Stored!.TrialDenied);
    }

    /// <summary>
    /// Flattens a verdict to text so that InlineData rows can state the expected result as a
    /// constant.
    /// </summary>
    private static string Read(LicenseValidation result) => result switch
    {
        LicenseValidation.Valid valid => "Valid:" + valid.Plan,
        LicenseValidation.Denied denied => "Denied:" + denied.Reason,
        _ => "Unreachable",
    };

    /// <summary>
    /// Row columns are status, Valid flag, reason, whether the request itself failed, and the
    /// expected verdict. A 200 with Valid false is a denial. A 5xx or a failed request reads as
    /// Unreachable, never Denied, so revalidation keeps the key.
    /// </summary>
    [Theory]
    [InlineData(200, true, null, false, "Valid:notch")]
    [InlineData(200, false, null, false, "Denied:Invalid")]
    [InlineData(403, null, "device_limit_reached", false, "Denied:DeviceLimit")]
    [InlineData(403, null, "revoked", false, "Denied:Canceled")]
    [InlineData(404, null, null, false, "Denied:NotFound")]
    [InlineData(503, null, null, false, "Unreachable")]
    [InlineData(0, null, null, true, "Unreachable")]
    public void ValidateStatusesReadAsVerdicts(int status, bool? valid, string? reason, bool failed, string expected) =>
        Assert.Equal(expected, Read(LicenseHttpClient.InterpretValidate(status, new LicensePayload(Valid: valid, Reason: reason), failed)));

    [Theory]
    [InlineData(429, null, null, "RateLimited")]
    [InlineData(404, null, null, "Unreachable")]
    [InlineData(400, null, null, "Invalid")]
    [InlineData(200, true, null, "Active")]
    [InlineData(403, false, "trial_expired", "Expired")]
    public void TrialStatusesReadAsVerdicts(int status, bool? active, string? reason, string expected)
    {
        // The 400 row omits both timestamps. The other rows give a start with milliseconds and an
        // end without them, so both forms must parse.
        var payload = new LicensePayload(Active: active, Reason: reason,
            StartedAt: status == 400 ? null : "2026-03-01T12:00:00.000Z", ExpiresAt: status == 400 ? null : "2026-03-04T12:00:00Z");

        var result = LicenseHttpClient.InterpretTrial(status, payload, false);

        // Compared by type name, because the trial variants carry timestamps that the rows don't
        // state.
        Assert.Equal(expected, result.GetType().Name);
        if (result is TrialStatus.Active running) Assert.Equal(Start.AddDays(3), running.ExpiresAt);
    }

    [Theory]
    [InlineData(200, RecoverResult.Sent)]
    [InlineData(400, RecoverResult.InvalidEmail)]
    public void RecoverStatusesReadAsAnswers(int status, RecoverResult expected) =>
        Assert.Equal(expected, LicenseHttpClient.InterpretRecover(status, new LicensePayload(Ok: status == 200), false));
}
