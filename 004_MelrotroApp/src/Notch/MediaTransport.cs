namespace Melrotro.App.Notch;

/// <summary>
/// Логическое действие медиа-транспорта.
/// </summary>
internal enum MediaTransport
{
    Previous,
    /// <summary>
    /// One member stands for both play and pause.
    /// </summary>
    Toggle,
    Next
}
