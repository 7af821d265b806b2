using Microsoft.Xna.Framework.Input;
using Nuclex.Input;

namespace ExternalClasses.Controls
{
    /// <summary>
    /// The fighter's buttons on a PC gamepad.
    /// </summary>
    public struct PCGamePadState
    {
        public bool Up;
        public bool Left;
        public bool Down;
        public bool Right;
        public bool Attack;
        public bool Block;
    }

    /// <summary>
    /// Reads the PC gamepads of the input manager: stick or pad for the directions, A to attack, B to block.
    /// </summary>
    public static class PCGamePad
    {
        /// <summary>
        /// The input manager whose gamepads are read.
        /// </summary>
        public static InputManager input;

        public static PCGamePadState GetState(ExtendedPlayerIndex index)
        {
            GamePadState state = input.GetGamePad(index).GetState();
            PCGamePadState result;
            result.Up = state.IsButtonDown(Buttons.LeftThumbstickUp) || state.IsButtonDown(Buttons.DPadUp);
            result.Left = state.IsButtonDown(Buttons.LeftThumbstickLeft) || state.IsButtonDown(Buttons.DPadLeft);
            result.Down = state.IsButtonDown(Buttons.LeftThumbstickDown) || state.IsButtonDown(Buttons.DPadDown);
            result.Right = state.IsButtonDown(Buttons.LeftThumbstickRight) || state.IsButtonDown(Buttons.DPadRight);
            result.Attack = state.IsButtonDown(Buttons.A);
            result.Block = state.IsButtonDown(Buttons.B);
            return result;
        }
    }
}
