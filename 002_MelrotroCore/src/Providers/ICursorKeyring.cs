namespace Melrotro.Core.Providers;

/// The key Cursor encrypts some settings with. Kept behind an interface because reading it puts a
/// consent prompt on screen, and that decision stays with the caller until the user opts in.
public interface ICursorKeyring
{
    /// The key bytes, or null when it cannot be read.
    byte[]? GetKey();
}
