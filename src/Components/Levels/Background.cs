/*
 * Draws the level's background texture, loaded from the path in the level config, stretched over
 * the whole viewport without tint, inside its own SpriteBatch Begin and End. Afterwards it
 * restores opaque blending and default depth-stencil, because SpriteBatch leaves its own states on
 * the device.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;

namespace BrariTro.Episode1.Levels
{
    /// <summary>
    /// Simple background component, drawing picture from given config.
    /// </summary>
    public class Background : DrawableGameComponent
    {
        public GameBrariTro GameFW { get; private set; }
        public Texture2D Texture { get; private set; }

        private Level level;

        public Background(GameBrariTro game, Level level)
            : base(game)
        {
            GameFW = game;
            this.level = level;
        }

        public override void Initialize()
        {
            base.Initialize();

            // Sampler slot 1 is set to linear filtering with clamped addressing once, at
            // initialization.
            GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;
        }

        protected override void LoadContent()
        {
            Texture = GameFW.Content.Load<Texture2D>(level.Config.BackgroundPath);
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            GameFW.SpriteBatch.Begin();
            Draw();
            GameFW.SpriteBatch.End();
            // Restores opaque blending and default depth-stencil for whatever is drawn after this.
            GameFW.GraphicsDevice.BlendState = BlendState.Opaque;
            GameFW.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }
        
        public void Draw()
        {
            GameFW.SpriteBatch.Draw(Texture,
                new Rectangle(0, 0, GameFW.GraphicsDevice.Viewport.Width, GameFW.GraphicsDevice.Viewport.Height),
                Color.White);
        }
    }
}
