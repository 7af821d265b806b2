// Stand-in for Nuclex.Input (Nuclex Development Labs): a DirectInput gamepad, here one of MonoGame's SDL joysticks
// that SDL does not know as a game controller (those are MonoGame's GamePad, as XInput pads are XNA's).

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Nuclex.Input.Devices
{
    /// <summary>
    /// A PC gamepad read through MonoGame's Joystick: the first two axes are the left stick, the first hat the
    /// directional pad, the buttons in order A, B, X, Y, the shoulders, Back, Start and the stick buttons.
    /// </summary>
    internal class JoystickGamePad : IGamePad
    {
        static readonly Buttons[] buttonOrder =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.Back, Buttons.Start, Buttons.LeftStick, Buttons.RightStick
        };

        GamePadState state;

        /// <summary>
        /// The MonoGame joystick index of this gamepad, -1 when none is attached.
        /// </summary>
        public int Joystick { get; set; }

        public bool IsAttached
        {
            get { return Joystick >= 0; }
        }

        public GamePadState GetState()
        {
            return state;
        }

        /// <summary>
        /// Takes the joystick's state.
        /// </summary>
        public void Update()
        {
            if (Joystick < 0)
            {
                state = new GamePadState();
                return;
            }
            JoystickState joystick = Microsoft.Xna.Framework.Input.Joystick.GetState(Joystick);
            Vector2 stick = Vector2.Zero;
            if (joystick.Axes.Length >= 2)
            {
                stick = new Vector2(joystick.Axes[0] / 32767f, -joystick.Axes[1] / 32767f);
            }
            Buttons pressed = 0;
            for (int i = 0; i < joystick.Buttons.Length && i < buttonOrder.Length; i++)
            {
                if (joystick.Buttons[i] == ButtonState.Pressed)
                {
                    pressed |= buttonOrder[i];
                }
            }
            GamePadDPad pad = new GamePadDPad();
            if (joystick.Hats.Length > 0)
            {
                JoystickHat hat = joystick.Hats[0];
                pad = new GamePadDPad(hat.Up, hat.Down, hat.Left, hat.Right);
            }
            state = new GamePadState(new GamePadThumbSticks(stick, Vector2.Zero), new GamePadTriggers(), new GamePadButtons(pressed), pad);
        }
    }
}
