using Melrotro.Core.Activity;
using System;
using System.Diagnostics;

namespace Melrotro.Platform;

/// <summary>
/// Cursor's presence, read off the process table.
/// </summary>
public static class ProcessPresence
{
    /// <summary>
    /// The earliest start time among running Cursor processes; no presence when none runs,
    /// and an unknown launch when no start time could be read.
    /// </summary>
    public static CursorEditorPresence Cursor()
    {
        // Every returned Process holds OS resources, so the finally below disposes all of them on
        // every path.
        Process[] processes = Process.GetProcessesByName("Cursor");

        try
        {
            // No matching process means no presence, distinct from a running editor of unknown
            // launch.
            if (processes.Length == 0) return new CursorEditorPresence(null);

            DateTimeOffset? earliest = null;
            foreach (Process process in processes)
            {
                // A process may exit between enumeration and this read, or deny access to
                // its start time; such a process is skipped without invalidating the others.
                try
                {
                    // Converts with the local offset, because StartTime is local time.
                    DateTimeOffset moment = new(process.StartTime);
                    // Keeps the smaller of the two; for starts of 09:05 and 09:00 the result is
                    // 09:00.
                    earliest = earliest is { } kept && kept < moment ? kept : moment;
                }
                catch (Exception error) when (
                    error is InvalidOperationException or System.ComponentModel.Win32Exception
                        or NotSupportedException)
                {
                }
            }

            // Processes were found but none had a readable start time, so presence is reported
            // with an unknown launch.
            return new CursorEditorPresence(earliest ?? CursorEditorPresence.UnknownLaunch);
        }
        finally
        {
            // Runs even when zero processes matched or a read threw an unfiltered exception.
            foreach (Process process in processes) process.Dispose();
        }
    }
}
