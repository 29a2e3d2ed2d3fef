namespace Melrotro.App.Setup;

/// <summary>
/// The setup wizard's steps, in order.
/// </summary>
public enum SetupStage
{
    /// <summary>Welcome.</summary>
    Welcome,

    /// <summary>QuickSettings.</summary>
    QuickSettings,

    /// <summary>License.</summary>
    License,

    /// <summary>Permissions.</summary>
    Permissions,

    /// <summary>Music.</summary>
    Music,

    /// <summary>Location.</summary>
    Location,

    /// <summary>Style.</summary>
    Style,

    /// <summary>Tray.</summary>
    Tray,

    /// <summary>Social.</summary>
    Social
}
