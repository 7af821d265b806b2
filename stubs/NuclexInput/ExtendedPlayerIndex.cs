// Stand-in for Nuclex.Input (Nuclex Development Labs), whose DirectInput gamepads cannot be had here:
// the player indices of the input manager, One to Four the XInput pads, Five to Eight the other PC pads.

namespace Nuclex.Input
{
    /// <summary>
    /// Index of a player's gamepad, beyond XNA's four.
    /// </summary>
    public enum ExtendedPlayerIndex
    {
        One,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight
    }
}
