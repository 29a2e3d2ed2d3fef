/*
 * Defines a fixed list of named marks as an enum; the file holds only these names, with no drawing
 * or lookup logic of its own.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace Melrotro.App.Controls;

/// <summary>
/// Members take implicit values from 0 in declaration order, so LampDesk is 0 and Speaker is 57;
/// inserting or reordering members renumbers those after it, which matters wherever a value is
/// stored or cast as an integer.
/// </summary>
public enum VectorMark
{
    LampDesk,
    Viewfinder,
    Bell,
    Tray,
    Timer,
    NoteText,
    Checklist,
    Sparkles,
    Gear,
    Close,
    Bolt,
    Play,
    Pause,
    Backward,
    Forward,
    MusicNote,
    Circle,
    Checkmark,
    CheckSeal,
    Star,
    Trash,
    Plus,
    ArrowUp,
    Clipboard,
    TrayDown,
    Calendar,
    Server,
    MacWindow,
    Grid2x2Fill,
    Rectangle3Group,
    Display,
    PersonCircle,
    Network,
    BellBadge,
    Magnifier,
    Power,
    Pencil,
    BellSlash,
    Lines3,
    ChevronDown,
    ChevronRight,
    ArrowCounterclockwise,
    WebCamera,
    PersonFill,
    KeyFill,
    HandRaised,
    Accessibility,
    LockFill,
    LocationFill,
    Wifi,
    Battery100,
    Globe,
    MenuBar,
    CloseCircle,
    CheckCircle,
    Moon,
    Microphone,
    Speaker
}
