using System;
using System.IO;
using System.Runtime.Versioning;
using System.Threading;
using Microsoft.Win32;
using Melrotro.Core.Island;

namespace Melrotro.Platform.Windows;

/// <summary>
/// Microphone-in-use detection via the capability consent store. Each app that opens the mic writes a
/// <c>LastUsedTimeStart</c>/<c>LastUsedTimeStop</c> pair under
/// <c>ConsentStore\microphone</c>; a session is active while Start is non-zero and Stop is zero.
/// Unpackaged apps nest one level deeper under <c>NonPackaged</c>, keyed by
/// their executable path with <c>#</c> in place of backslashes. The store is sampled once a second.
/// </summary>
[SupportedOSPlatform("windows10.0.19041.0")]
internal sealed class WindowsMicrophone : IMicMonitor, IDisposable
{
    private const string Store = @"Software\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\microphone";
    private readonly Timer timer;
    private string? lastApp;
    private readonly System.Threading.Lock gate = new();

    public event EventHandler<MicSession?>? Changed;
    public MicSession? Current { get; private set; }

    public WindowsMicrophone()
    {
        timer = new Timer(_ => Sample(), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
    }

    public void Dispose() => timer.Dispose();

    private void Sample()
    {
        string? app = ActiveApp();
        MicSession? updated;
        using (gate.EnterScope())
        {
            // Only a change of app is published; the same app seen each second raises nothing and
            // keeps its original start time.
            if (app == lastApp) return;
            lastApp = app;
            updated = app is null ? null : new MicSession(app, DateTimeOffset.UtcNow);
            Current = updated;
        }
        // Raised outside the lock so a slow handler cannot block the next sample.
        Changed?.Invoke(this, updated); // subscriber marshals to its own UI
    }

    private static string? ActiveApp()
    {
        try
        {
            using RegistryKey? microphone = Registry.CurrentUser.OpenSubKey(Store);
            if (microphone is null) return null;

            // Unpackaged apps first.
            if (microphone.OpenSubKey("NonPackaged") is { } nonPackaged)
            {
                using (nonPackaged)
                {
                    if (InUse(nonPackaged) is { } exe)
                        return Path.GetFileNameWithoutExtension(exe.Replace('#', '\\'));
                }
            }

            // Packaged apps: the subkey is the package family name; keep the last dotted segment of
            // the name before the publisher hash.
            if (InUse(microphone) is { } packaged)
            {
                string family = packaged.Split('_')[0];
                // Without a dot LastIndexOf gives -1 and the whole name is kept.
                return family[(family.LastIndexOf('.') + 1)..];
            }
        }
        catch (Exception e) when (e is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        {
            return null; // registry reads can be denied
        }
        return null;
    }

    private static string? InUse(RegistryKey parent)
    {
        foreach (string name in parent.GetSubKeyNames())
        {
            if (name == "NonPackaged") continue; // the unpackaged rollup is read separately
            using RegistryKey? key = parent.OpenSubKey(name);
            // Only QWORD values match; a missing or differently typed value counts as not in use.
            if (key?.GetValue("LastUsedTimeStart") is long start && start > 0
                && key.GetValue("LastUsedTimeStop") is long stop && stop == 0)
            {
                // The first matching subkey wins when several apps record at once.
                return name;
            }
        }
        return null;
    }
}
