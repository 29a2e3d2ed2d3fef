using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Melrotro.Core.Island;
using Melrotro.Core.Support;
using Windows.UI.Notifications;
using Windows.UI.Notifications.Management;

namespace Melrotro.Platform.Windows;

/// <summary>
/// Toasts from the system's notification listener. While access is granted the listener is polled
/// every two seconds; a toast whose id was not there on the previous poll is new. The first poll
/// only learns the ids, so toasts already showing are not announced. Received is raised on a pool
/// thread.
/// </summary>
[SupportedOSPlatform("windows10.0.19041.0")]
internal sealed class WindowsNotifications : INotificationReader, IDisposable
{
    private readonly UserNotificationListener? listener;
    private readonly Timer timer;
    private HashSet<uint>? known;
    private int polling;

    public event EventHandler<InboxItem>? Received;

    /// <summary>Kept from the last poll or request, since the Inbox reads it on every paint.</summary>
    public Access Access { get; private set; }

    public WindowsNotifications()
    {
        try
        {
            listener = UserNotificationListener.Current;
            Access = Map(listener.GetAccessStatus());
        }
        // Where the listener is unavailable no request can succeed either.
        catch (Exception e) when (e is COMException or UnauthorizedAccessException or InvalidOperationException)
        {
            listener = null;
            Access = Access.Unsupported;
        }
        timer = new Timer(_ => _ = PollAsync(), null, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2));
    }

    public void Dispose() => timer.Dispose();

    /// <summary>Shows the system prompt the first time; afterwards answers the stored choice.</summary>
    public async Task<Access> RequestAccessAsync()
    {
        if (listener is null) return Access.Unsupported;
        try { Access = Map(await listener.RequestAccessAsync()); }
        catch (Exception e) when (e is COMException or UnauthorizedAccessException) { Access = Access.Denied; }
        return Access;
    }

    private async Task PollAsync()
    {
        // A poll still running when the timer fires again is left to finish; the tick is skipped.
        if (listener is null || Interlocked.Exchange(ref polling, 1) == 1) return;
        try
        {
            Access = Map(listener.GetAccessStatus());
            if (Access != Access.Granted)
            {
                known = null;
                return;
            }
            IReadOnlyList<UserNotification> toasts = await listener.GetNotificationsAsync(NotificationKinds.Toast);
            HashSet<uint> ids = [.. toasts.Select(toast => toast.Id)];
            if (known is { } previous)
            {
                foreach (UserNotification toast in toasts.Where(toast => !previous.Contains(toast.Id)))
                    Received?.Invoke(this, Read(toast)); // subscriber marshals to its own UI
            }
            known = ids;
        }
        catch (Exception e) when (e is COMException or UnauthorizedAccessException or InvalidOperationException)
        {
            // The listener can fail while access changes; the next tick tries again.
        }
        finally
        {
            Volatile.Write(ref polling, 0);
        }
    }

    /// <summary>The toast's first text line is its title, the other lines its body.</summary>
    private static InboxItem Read(UserNotification toast)
    {
        string[] lines = toast.Notification.Visual?.GetBinding(KnownNotificationBindings.ToastGeneric)?
            .GetTextElements().Select(text => text.Text).ToArray() ?? [];
        return new InboxItem(Guid.NewGuid(), AppName(toast), lines.FirstOrDefault() ?? "",
            string.Join("\n", lines.Skip(1)), toast.CreationTime);
    }

    private static string AppName(UserNotification toast)
    {
        global::Windows.ApplicationModel.AppInfo? app = toast.AppInfo;
        try
        {
            return app?.DisplayInfo?.DisplayName ?? "";
        }
        // Some senders carry no display information; their model id still names them.
        catch (Exception e) when (e is COMException or InvalidOperationException)
        {
            return app?.AppUserModelId ?? "";
        }
    }

    private static Access Map(UserNotificationListenerAccessStatus status) => status switch
    {
        UserNotificationListenerAccessStatus.Allowed => Access.Granted,
        UserNotificationListenerAccessStatus.Denied => Access.Denied,
        _ => Access.NeedsPrompt,
    };
}
