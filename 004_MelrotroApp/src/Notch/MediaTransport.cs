namespace Melrotro.App.Notch;

/// <summary>
/// A media transport command.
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
