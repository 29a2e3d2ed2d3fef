/*
 * Immutable record of one Bluetooth device, its kind and optional battery.
 */
using Melrotro.Core.Island;

namespace Melrotro.Platform;

public sealed record BluetoothDevice(string Id, string Name, int? Battery, BluetoothKind Kind);
