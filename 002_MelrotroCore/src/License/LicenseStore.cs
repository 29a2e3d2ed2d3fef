using Melrotro.Core.Support;

namespace Melrotro.Core.License;

/// Fuente de verdad de la licencia y la prueba en la app. Carga lo guardado,
/// habla con el servicio de licencias y avisa de cada cambio con `Changed`.
public sealed class LicenseStore
{
    private readonly ILicenseStorage storage;
    private readonly ILicenseTransport client;
    private readonly TimeProvider time;

    public LicenseStore(
        ILicenseStorage storage,
        ILicenseTransport client,
        string deviceId,
        string deviceName,
        TimeProvider? time = null)
    {
        this.storage = storage;
        this.client = client;
        this.time = time ?? TimeProvider.System;
        DeviceId = deviceId;
        DeviceName = deviceName;

        // Lo que hubiera guardado de antes.
        StoredLicense? saved = storage.Load();
        WelcomeCompleted = saved?.WelcomeCompleted ?? false;
        LicenseKey = saved?.LicenseKey;
        TrialStartedAt = saved?.TrialStartedAt;
        // Sin fecha de fin guardada, la prueba dura tres días desde que empezó.
        TrialExpiresAt = saved?.TrialExpiresAt
            ?? (saved?.TrialStartedAt is { } started ? Dates.Adding(started, 259200d) : (DateTimeOffset?)null);
        TrialDenied = saved?.TrialDenied ?? false;

        // A stored key counts as accepted at startup so the app is not shown locked while the
        // service has not answered yet; RevalidateAsync corrects it later.
        LicenseAccepted = saved?.LicenseKey != null;
    }

    public event EventHandler? Changed;

    /// Identificador y etiqueta de este equipo, los manda el que construye la
    /// app porque vienen del SO.
    public string DeviceId { get; }
    public string DeviceName { get; }

    public bool WelcomeCompleted { get; private set; }
    public string? LicenseKey { get; private set; }
    public DateTimeOffset? TrialStartedAt { get; private set; }
    public DateTimeOffset? TrialExpiresAt { get; private set; }
    public bool TrialDenied { get; private set; }

    /// Si la licencia vale: la guardada se da por buena al arrancar, para que
    /// no se dibuje un bloqueo mientras se espera la respuesta del servicio.
    public bool LicenseAccepted { get; private set; }

    /// En marcha mientras se habla con el servicio.
    public bool Busy { get; private set; }

    /// Si la app se usa con normalidad: con licencia aceptada, o con la prueba
    /// que no ha acabado. Sin licencia y con la prueba agotada, bloqueada.
    public bool IsUnlocked => (LicenseKey is not null && LicenseAccepted) || IsTrialRunning(time.GetUtcNow());

    public bool CanStartTrial => TrialStartedAt is null;
    public bool HasActiveLicense => LicenseKey is not null && LicenseAccepted;

    public void CompleteWelcome()
    {
        WelcomeCompleted = true;
        Persist();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    // MARK: Trial

    public bool IsTrialRunning(DateTimeOffset at)
    {
        if (TrialDenied)
        {
            return false;
        }
        // A trial with no end date is never running, and a denied trial stays closed even if the
        // saved end date is still in the future.
        return TrialExpiresAt is { } expires && at < expires;
    }

    public double? TrialRemaining(DateTimeOffset at)
    {
        // The result is only kept while it is positive; zero or past the end gives null, not a
        // negative count.
        double? remaining = TrialExpiresAt is { } expires ? Dates.Since(expires, at) : null;
        return remaining is { } s && s > 0 ? s : null;
    }

    public async Task<TrialStatus> StartTrialAsync(CancellationToken cancellationToken = default)
    {
        SetBusy(true);
        try
        {
            TrialStatus result = await client.StartTrialAsync(DeviceId, DeviceName, cancellationToken).ConfigureAwait(false);
            ApplyTrial(result);
            return result;
        }
        finally
        {
            SetBusy(false);
        }
    }

    /// Pregunta por la prueba si hay, y si el servicio la nombra acepta su
    /// fecha. Un `Started` guardado, preinstalado o asomado de otro equipo no
    /// manda por sí solo.
    public async Task RefreshTrialAsync(CancellationToken cancellationToken = default)
    {
        // Nothing is asked when a license is active or no trial was ever started, so a refresh
        // never starts a new trial by itself.
        if (HasActiveLicense || (TrialStartedAt is null && TrialExpiresAt is null))
        {
            return;
        }
        TrialStatus result = await client.StartTrialAsync(DeviceId, DeviceName, cancellationToken).ConfigureAwait(false);
        // A service that names no trial (Invalid) closes the saved one; a network failure or a
        // rate limit leaves it as it was.
        if (result is TrialStatus.Active or TrialStatus.Expired)
        {
            ApplyTrial(result);
        }
        else if (result is TrialStatus.Invalid)
        {
            TrialDenied = true;
            Persist();
        }
    }

    // MARK: Licencia

    public async Task<LicenseValidation> ActivateAsync(string rawKey, CancellationToken cancellationToken = default)
    {
        string? key = LicenseInput.NormalizeKey(rawKey);
        // A key that does not normalize never reaches the service and is reported as invalid.
        if (key is null)
        {
            return new LicenseValidation.Denied(LicenseDenial.Invalid);
        }
        SetBusy(true);
        try
        {
            LicenseValidation result = await client.ValidateAsync(key, DeviceId, DeviceName, cancellationToken).ConfigureAwait(false);
            // Solo se guarda una licencia que el servidor ha aceptado, vigente.
            if (result is LicenseValidation.Valid)
            {
                LicenseKey = key;
                LicenseAccepted = true;
                WelcomeCompleted = true;
                // Persist also raises Changed, and SetBusy(false) in finally raises it once more.
                Persist();
            }
            return result;
        }
        finally
        {
            SetBusy(false);
        }
    }

    public async Task<RecoverResult> RecoverAsync(string rawEmail, CancellationToken cancellationToken = default)
    {
        string? email = LicenseInput.NormalizeEmail(rawEmail);
        if (email is null)
        {
            return RecoverResult.InvalidEmail;
        }
        SetBusy(true);
        try
        {
            return await client.RecoverAsync(email, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            SetBusy(false);
        }
    }

    public async Task RevalidateAsync(CancellationToken cancellationToken = default)
    {
        if (LicenseKey is null)
        {
            return;
        }
        LicenseValidation result = await client.ValidateAsync(LicenseKey, DeviceId, DeviceName, cancellationToken).ConfigureAwait(false);
        switch (result)
        {
            case LicenseValidation.Valid:
                LicenseAccepted = true;
                // Only Changed is raised here, since the saved data does not change when a valid
                // key is confirmed.
                Changed?.Invoke(this, EventArgs.Empty);
                break;
            case LicenseValidation.Denied:
                // A denied key is cleared and saved, so the next start no longer trusts it; any
                // other result leaves the key in place.
                LicenseKey = null;
                LicenseAccepted = false;
                // Welcome is marked done so the user sees the lock screen, not the welcome again.
                WelcomeCompleted = true;
                Persist();
                break;
                // Error de red: se sigue usando la licencia guardada.
        }
    }

    private void ApplyTrial(TrialStatus result)
    {
        switch (result)
        {
            case TrialStatus.Active active:
                TrialDenied = false;
                TrialStartedAt = active.StartedAt;
                TrialExpiresAt = active.ExpiresAt;
                WelcomeCompleted = true;
                Persist();
                break;
            case TrialStatus.Expired expired:
                // An expired answer marks the trial denied, so IsTrialRunning is false whatever
                // the end date says.
                TrialDenied = true;
                TrialStartedAt = expired.StartedAt;
                TrialExpiresAt = expired.ExpiresAt;
                WelcomeCompleted = true;
                Persist();
                break;
                // No se ha podido hablar con el servicio: se deja como estaba.
        }
    }

    private void SetBusy(bool busy)
    {
        Busy = busy;
        // Changed is raised on both entry and exit so the view can show and hide the busy state.
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private void Persist()
    {
        // Every call writes the whole record, so each field set above must be set before this is
        // called.
        storage.Save(new StoredLicense(
            WelcomeCompleted,
            LicenseKey,
            TrialStartedAt,
            TrialExpiresAt,
            TrialDenied));
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
