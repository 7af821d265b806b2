/*
 * Maps one Xbox controller onto the player's controller slots on each frame: the D-pad or left
 * stick for the four directions, A or the left trigger for attack, and B or the right trigger for
 * defence.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using ExternalClasses;

namespace BrariTro.Episode1.Controller
{
    class LocalXboxPlayer : APlayer
    {
        GamePadState ActualState;
        PlayerIndex index;
        int id;
        public LocalXboxPlayer(string Name, int playerID)
            : base(Name)
        {
            id = playerID;
            // Only IDs 0 to 3 are valid XNA player indexes; any other ID leaves index at its
            // default, PlayerIndex.One, so that player reads the first pad.
            if (playerID >= 0 && playerID <= 3)
            {
                index = (PlayerIndex)playerID;
            }
        }
        public override void Update()
        {
            base.Update();
            ActualState = GamePad.GetState(index);
            // A disconnected pad returns before any SetState call, so this method changes no slots
            // for it.
            if (!ActualState.IsConnected)
            {
                return;
            }
            // The two inputs are ORed, so pressing either one sets the slot.
            bool MoveLeft = ActualState.IsButtonDown(Buttons.DPadLeft) ||
                            ActualState.IsButtonDown(Buttons.LeftThumbstickLeft);

            SetState(MoveLeft, ControllerState.LEFT);

            bool MoveRight = ActualState.IsButtonDown(Buttons.DPadRight) ||
                                ActualState.IsButtonDown(Buttons.LeftThumbstickRight);
            SetState(MoveRight, ControllerState.RIGHT);

            bool MoveUp = ActualState.IsButtonDown(Buttons.DPadUp) ||
                            ActualState.IsButtonDown(Buttons.LeftThumbstickUp);
            SetState(MoveUp, ControllerState.UP);

            bool MoveDown = ActualState.IsButtonDown(Buttons.DPadDown) ||
                            ActualState.IsButtonDown(Buttons.LeftThumbstickDown);
            SetState(MoveDown, ControllerState.DOWN);

            bool AttackLeft = ActualState.IsButtonDown(Buttons.A) ||
                         ActualState.IsButtonDown(Buttons.LeftTrigger);
            SetState(AttackLeft, ControllerState.ATTACK);

            bool AttackRight = ActualState.IsButtonDown(Buttons.B) ||
                          ActualState.IsButtonDown(Buttons.RightTrigger);

            SetState(AttackRight, ControllerState.DEFENCE);
        }

        public override void Dispose()
        {
        }
    }
}
