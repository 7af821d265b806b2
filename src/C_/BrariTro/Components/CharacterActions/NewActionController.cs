/*
 * Holds the player passed to its constructor. Its per-frame Update does no work and does not call
 * the base Update.
 */
using Microsoft.Xna.Framework;
using BrariTro.Episode1.Controller;

namespace BrariTro.Episode1.Components.CharacterActions
{
    class NewActionController : GameComponent
    {
        APlayer player;
        public NewActionController(Game game, APlayer localPlayer) :
            base(game)
        {
            this.player = localPlayer;
        }
        public override void Update(GameTime gameTime)
        {
            
        }
    }
}
