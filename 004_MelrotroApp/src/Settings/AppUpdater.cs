using System;
using System.Threading;
using System.Threading.Tasks;
using Melrotro.Core.License;
using Velopack;

namespace Melrotro.App.Settings;

/// <summary>
/// Keeps Melrotro current once it is installed.
/// </summary>
public static class AppUpdater
{
    /// <summary>
    /// Only one check or download runs at a time, so a manual check and the background one cannot
    /// stage the same release twice.
    /// </summary>
    private static readonly SemaphoreSlim Gate = new(1, 1);

    /// <summary>
    /// Whether this copy was installed through Velopack. A copy without an updater
    /// to drive reports false instead of failing.
    /// </summary>
    public static bool IsInstalled
    {
        get
        {
            // A new manager is built on every read; construction failures surface as null, not as
            // exceptions.
            var manager = Manager();
            return manager != null && manager.IsInstalled;
        }
    }

    /// <summary>
    /// Checks, stages and returns the new version, or null when there is nothing
    /// to install. A release already staged is returned as is, without a download.
    /// </summary>
    public static async Task<string?> DownloadAsync(CancellationToken cancellationToken = default)
    {
        var manager = Manager();
        if (manager == null || !manager.IsInstalled)
        {
            return null;
        }

        // Waiting here honours cancellation, so a cancelled caller never takes the gate and never
        // releases it.
        await Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // A release already downloaded and waiting for restart wins over a new check, avoiding
            // a second download.
            var pending = manager.UpdatePendingRestart;
            if (pending != null)
            {
                return pending.Version.ToString();
            }

            // The check itself takes no cancellation token, so cancellation only applies to the
            // wait and the download.
            var update = await manager.CheckForUpdatesAsync().ConfigureAwait(false);
            if (update == null)
            {
                return null;
            }

            await manager.DownloadUpdatesAsync(update, null, cancellationToken).ConfigureAwait(false);
            return update.TargetFullRelease.Version.ToString();
        }
        finally
        {
            Gate.Release();
        }
    }

    /// <summary>
    /// Once, half a minute after the shell is up, when the preference asks for it.
    /// </summary>
    public static void StartInBackground(bool enabled)
    {
        if (!enabled)
        {
            return;
        }

        // Fire-and-forget: the task is not awaited, and any failure, including a network one, is
        // swallowed so it cannot reach the shell.
        _ = Task.Run(async () =>
        {
            try
            {
                // The delay gives startup time to finish before the network is touched.
                await Task.Delay(TimeSpan.FromSeconds(30)).ConfigureAwait(false);
                await DownloadAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        });
    }

    private static UpdateManager? Manager()
    {
        try
        {
            // Outside a Velopack install this may throw; callers treat null as not installed.
            return new UpdateManager(MelrotroLinks.WindowsReleases.AbsoluteUri);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
