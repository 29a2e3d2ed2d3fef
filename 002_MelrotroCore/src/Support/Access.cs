namespace Melrotro.Core.Support;

/// Whether a grant is in place, and whether the app is allowed to do anything
/// about it. The last value matters: some permissions can only be decided by the
/// user in System Settings, so asking again would do nothing.
public enum Access { Unknown, Granted, Denied, NeedsPrompt, Unsupported }
