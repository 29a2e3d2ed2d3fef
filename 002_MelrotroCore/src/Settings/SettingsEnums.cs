namespace Melrotro.Core.Settings;

public enum NotchEdge { Right, Left, Top, Bottom }
public enum NotchVisibility { Always, Hover, Hidden }
public enum NotchStyle { Classic, Floating }
/// How the expanded notch is drawn. Liquid is the translucent blue-glass look, Dark Glass is
/// a smoky holder, and Solid is the classic opaque black.
public enum NotchSurface { Liquid, DarkGlass, Solid }
/// <summary>
/// Each value equals its number, so casting to int gives the count of sessions to show.
/// </summary>
public enum SessionPeek { Three = 3, Five = 5, Ten = 10 }
/// How session rows and the limits ring spell out time. Time = "1h 59m", Date = "23/05 14:30"
public enum RenewalStyle { Time, Date, Remaining }
/// How the limits ring traces the weekly quota. Off hides it, Inside runs along the
/// session ring, Outside adds a ring beyond it.
public enum WeeklyRingStyle { Off, Inside, Outside }
/// The floating notch's shape: a fixed preset, or width and height you set yourself.
public enum NotchSizeMode { Preset, Custom }
/// <summary>
/// Preset sizes used when NotchSizeMode is Preset.
/// </summary>
public enum NotchPreset { Small, Medium, Large }
/// How the notch is opened and closed. Click mode adds a close button and Escape,
/// for users who opt out of cursor tracking through the sensor.
public enum NotchOpenTrigger { Hover, Click }
/// <summary>
/// Where the app icon appears. None shows it in neither place.
/// </summary>
public enum AppIconPolicy { Dock, MenuBar, None }

/// Pages of the Settings window, in sidebar order.
public enum SettingsPage
{
    /// <summary>
    /// The order here is the sidebar order, so moving a member moves its page.
    /// </summary>
    Accounts, Deepseek, Ollama, LmStudio, Endpoints, Appearance, Notifications, LiveActivities,
    IslandTabs, HomeWidgets, KeysDisplays, General, License
}
