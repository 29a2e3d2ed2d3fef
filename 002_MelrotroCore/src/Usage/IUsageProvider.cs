using System.Threading;
using System.Threading.Tasks;

namespace Melrotro.Core.Usage;

/// A source of usage readings. Each implementation is responsible for one account.
public interface IUsageProvider
{
    /// <summary>
    /// Identifies the account this provider reads.
    /// </summary>
    string Id { get; }

    /// Produces a reading. Must not throw: network and parsing failures come back as a
    /// reading with <see cref="ReadingStatus.Error"/> or <see cref="ReadingStatus.NeedsAuth"/>,
    /// so one account going down never hides the others.
    Task<UsageReading> FetchAsync(System.DateTimeOffset now, CancellationToken cancellationToken);
}
