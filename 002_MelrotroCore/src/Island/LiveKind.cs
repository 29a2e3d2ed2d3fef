/*
 * Nested records list the kinds of live activity, some with data such as names, battery level or a
 * tone. Type-pattern switches map each kind to a rank and capsule sizes, so data fields never
 * change these numbers.
 */
namespace Melrotro.Core.Island
{
    public abstract record LiveKind
    {
        public sealed record Volume : LiveKind;
        public sealed record Brightness : LiveKind;
        public sealed record Microphone : LiveKind;
        public sealed record Timer : LiveKind;
        public sealed record BatteryLow : LiveKind;
        public sealed record Charging : LiveKind;
        public sealed record Download(string Name) : LiveKind;
        public sealed record Screenshot(string Name) : LiveKind;
        public sealed record Bluetooth(string? Name, int? Battery, BluetoothKind Kind) : LiveKind;
        public sealed record Music : LiveKind;
        public sealed record Working(string Name) : LiveKind;
        public sealed record Pinned : LiveKind;
        public sealed record Focus(bool On) : LiveKind;
        public sealed record Notice(string App, string Sender, string Message) : LiveKind;
        public sealed record Limit(string App, string Value, LimitTone Tone) : LiveKind;

        /// <summary>
        /// Several kinds share a rank, for example Timer, Notice and Limit all give 3. Pinned has
        /// no arm of its own and falls to the default 12.
        /// </summary>
        public int Rank => this switch
        {
            Volume or Brightness => 1, Microphone => 2, Timer or Notice or Limit => 3,
            BatteryLow => 4, Charging => 5, Download => 6, Screenshot => 7,
            Working => 8, Bluetooth => 9, Focus => 10, Music => 11, _ => 12
        };

        /// <summary>
        /// Limit has no arm here and gets the default 150, the same as Volume.
        /// </summary>
        public double CapsuleExtra => this switch
        {
            Volume or Brightness => 150, Microphone => 128, Timer or Pinned or Working => 128, BatteryLow or Charging => 120,
            Download or Screenshot => 210, Bluetooth => 200,
            Focus => 170, Music => 116, Notice => 220, _ => 150
        };

        /// <summary>
        /// Notice gets a depth of 58 and every other kind gets 0.
        /// </summary>
        public double CapsuleDepth => this is Notice ? 58 : 0;
    }
}
