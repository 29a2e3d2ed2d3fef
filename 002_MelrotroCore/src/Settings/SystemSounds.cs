/*
 * Fixed, ordered list of sound names, exposed once as a read-only list shared by every caller.
 */
using System.Collections.Generic;

namespace Melrotro.Core.Settings;

public static class SystemSounds
{
    public static IReadOnlyList<string> Names { get; } = new[]
        { "Glass", "Funk", "Basso", "Blow", "Bottle", "Frog", "Hero", "Morse", "Ping", "Pop", "Purr", "Sosumi", "Submarine", "Tink" };
}
