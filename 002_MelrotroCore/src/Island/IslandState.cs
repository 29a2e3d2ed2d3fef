namespace Melrotro.Core.Island;

/// <summary>
/// Tabs the Island can show.
/// </summary>
public enum IslandTab { Home, Mirror, Inbox, Shelf, Timer, Notes, Todos, Agents, Calendar, Shortcuts }

/// <summary>
/// Focus is the work period and BreakTime the pause that follows.
/// </summary>
public enum TimerMode { Focus, BreakTime }

/// Decoration prefix applied to Notes lines.
public enum NoteStyle { Size, Bold, Italic, Underline }

/// Kind of a connected Bluetooth device.
public enum BluetoothKind
{
    Iphone, Airpods, AirpodsPro, AirpodsMax, Headset, Mouse, Keyboard,
}

/// <summary>
/// Screens of the first-run intro, in the order they are shown.
/// </summary>
public enum IntroStep { Hello, Tutorial, Welcome }

/// <summary>
/// Severity of a limit notice. Renewed signals that a quota has reset.
/// </summary>
public enum LimitTone { Warning, Critical, Renewed }
