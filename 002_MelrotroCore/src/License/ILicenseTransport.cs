using System.Threading;
using System.Threading.Tasks;

namespace Melrotro.Core.License;

/// Talks to the license backend. Easy to fake in tests.
public interface ILicenseTransport
{
    /// <summary>
    /// Validation binds the key to this device id and name. A denial comes back as a value rather
    /// than an exception.
    /// </summary>
    Task<LicenseValidation> ValidateAsync(string licenseKey, string deviceId, string deviceName,
                                          CancellationToken cancellationToken = default);

    /// <summary>
    /// Unreachable is kept apart from InvalidEmail, so a network failure is not reported as a bad
    /// address.
    /// </summary>
    Task<RecoverResult> RecoverAsync(string email, CancellationToken cancellationToken = default);

    /// Starts the trial window for this Mac and reports what remains.
    Task<TrialStatus> StartTrialAsync(string deviceId, string deviceName,
                                      CancellationToken cancellationToken = default);
}

public enum RecoverResult { Sent, InvalidEmail, Unreachable }

/// <summary>
/// Reasons a license is refused. DeviceLimit means the key is valid but bound to too many devices.
/// </summary>
public enum LicenseDenial { NotFound, Canceled, DeviceLimit, Invalid }
