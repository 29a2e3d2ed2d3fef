/*
 * Turns a Bluetooth device into a BluetoothKind and each kind into a symbol name. Classify checks
 * the lowercased name for keywords first and only falls back to the major and minor class codes
 * when no keyword matches; Symbol then maps the kind for drawing. In Symbol, Keyboard and any
 * unlisted kind get "keyboard.fill".
 */
namespace Melrotro.Core.Island;

public static class BluetoothKindExtensions
{
    public static string Symbol(this BluetoothKind kind) => kind switch
    {
        BluetoothKind.Iphone => "iphone",
        BluetoothKind.Airpods => "airpods",
        BluetoothKind.AirpodsPro => "airpods.pro",
        BluetoothKind.AirpodsMax => "airpodsmax",
        BluetoothKind.Headset => "headphones",
        BluetoothKind.Mouse => "computermouse.fill",
        _ => "keyboard.fill",
    };

    /// Picks the kind by the name and, when it says nothing, by the peripheral
    /// class code.
    public static BluetoothKind Classify(string name, uint major, uint minor)
    {
        // Invariant lowercasing makes the keyword checks ignore case, so "AirPods Pro" becomes
        // "airpods pro".
        string lowered = name.ToLowerInvariant();

        bool Has(string text) => lowered.Contains(text, StringComparison.Ordinal);
        // Order matters: "airpods max" and "airpods pro" both contain "airpods", so checking them
        // later would classify every AirPods model as plain Airpods.
        BluetoothKind? byName
            = Has("airpods max") ? BluetoothKind.AirpodsMax
            : Has("airpods pro") ? BluetoothKind.AirpodsPro
            : Has("airpods") ? BluetoothKind.Airpods
            : Has("iphone") ? BluetoothKind.Iphone
            : Has("keyboard") || Has("teclado") ? BluetoothKind.Keyboard
            : Has("mouse") ? BluetoothKind.Mouse
            : null;
        if (byName is BluetoothKind kind)
        {
            return kind;
        }

        switch (major)
        {
            case 2:
                return BluetoothKind.Iphone;
            case 5:
                // Bit 0x10 is tested before 0x20, so minor 0x30 gives Keyboard, 0x20 gives Mouse,
                // and neither gives Headset.
                if ((minor & 0x10) != 0)
                {
                    return BluetoothKind.Keyboard;
                }
                return (minor & 0x20) != 0 ? BluetoothKind.Mouse : BluetoothKind.Headset;
            default:
                return BluetoothKind.Headset;
        }
    }
}
