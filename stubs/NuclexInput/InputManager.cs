// Stand-in for Nuclex.Input (Nuclex Development Labs), whose DirectInput gamepads cannot be had here: the input
// manager's PC gamepads (ExtendedPlayerIndex.Five to Eight) are handed on to MonoGame's own SDL joysticks.

using System;
using Microsoft.Xna.Framework.Input;
using Nuclex.Input.Devices;

namespace Nuclex.Input
{
    /// <summary>
    /// Gives the game's PC gamepads; Update takes their states once a frame.
    /// </summary>
    public class InputManager : IDisposable
    {
        readonly JoystickGamePad[] gamePads = new JoystickGamePad[4];

        public InputManager(IServiceProvider services, IntPtr windowHandle)
        {
            for (int i = 0; i < gamePads.Length; i++)
            {
                gamePads[i] = new JoystickGamePad();
            }
            Update();
        }

        /// <summary>
        /// The gamepad of a player index from Five on.
        /// </summary>
        public IGamePad GetGamePad(ExtendedPlayerIndex playerIndex)
        {
            return gamePads[playerIndex - ExtendedPlayerIndex.Five];
        }

        /// <summary>
        /// Gives the attached joysticks that are no game controllers to the gamepads in order, and takes their states.
        /// </summary>
        public void Update()
        {
            int pad = 0;
            for (int i = 0; i <= Joystick.LastConnectedIndex && pad < gamePads.Length; i++)
            {
                JoystickCapabilities capabilities = Joystick.GetCapabilities(i);
                if (capabilities.IsConnected && !capabilities.IsGamepad)
                {
                    gamePads[pad++].Joystick = i;
                }
            }
            for (; pad < gamePads.Length; pad++)
            {
                gamePads[pad].Joystick = -1;
            }
            foreach (JoystickGamePad gamePad in gamePads)
            {
                gamePad.Update();
            }
        }

        public void Dispose()
        {
            // the joysticks are MonoGame's, it closes them
        }
    }
}
