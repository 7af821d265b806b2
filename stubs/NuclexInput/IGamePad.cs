// Stand-in for Nuclex.Input (Nuclex Development Labs): the members of its gamepad device that BrariTro reads.

using Microsoft.Xna.Framework.Input;

namespace Nuclex.Input.Devices
{
    /// <summary>
    /// A gamepad of the input manager.
    /// </summary>
    public interface IGamePad
    {
        /// <summary>
        /// Whether a device is attached to this gamepad's index.
        /// </summary>
        bool IsAttached { get; }

        /// <summary>
        /// The state of the gamepad as of the input manager's last update.
        /// </summary>
        GamePadState GetState();
    }
}
