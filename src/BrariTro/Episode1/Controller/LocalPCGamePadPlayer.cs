/*
 * Reads one PC gamepad, chosen by an extended player index, on every frame and copies its six
 * buttons into the base player's controller slots, so game code can read it like any other
 * APlayer.
 */
using System;
using ExternalClasses.Controls;
using Microsoft.Xna.Framework;
using Nuclex.Input;

namespace BrariTro.Episode1.Controller
{
    class LocalPCGamePadPlayer : APlayer
    {
        public LocalPCGamePadPlayer(string Name,ExtendedPlayerIndex index)
            : base(Name)
        {
            Index = index;
        }
        
        PlayerIndex index;
        PCGamePadState ActualState;
        ExtendedPlayerIndex Index;
        public override void Update()
        {
            base.Update();
            ActualState = PCGamePad.GetState(Index);
            // Slot order is fixed here: 0 up, 1 left, 2 down, 3 right, 4 attack, 5 block.
            this.SetState(ActualState.Up, 0);
            this.SetState(ActualState.Left, 1);
            this.SetState(ActualState.Down, 2);
            this.SetState(ActualState.Right, 3);
            this.SetState(ActualState.Attack, 4);
            this.SetState(ActualState.Block, 5);
        }
        public override void Dispose()
        {
        }
    }
}
