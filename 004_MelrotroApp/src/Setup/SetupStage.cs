namespace Melrotro.App.Setup;

/// <summary>
/// Этапы Setup Assistant'а.
/// </summary>
public enum SetupStage
{
    /// <summary>S1 Welcome.</summary>
    Welcome,

    /// <summary>S2 QuickSettings.</summary>
    QuickSettings,

    /// <summary>S3 License.</summary>
    License,

    /// <summary>S4 Permissions.</summary>
    Permissions,

    /// <summary>S5 Music.</summary>
    Music,

    /// <summary>S6 Location.</summary>
    Location,

    /// <summary>S7 Style.</summary>
    Style,

    /// <summary>S8 Tray.</summary>
    Tray,

    /// <summary>S9 Social.</summary>
    Social
}
