/*
 * Draws one background model of a level at a world matrix built from its config's transforms,
 * using the game's view and projection matrices. LoadContent calls ReloadConfig, which rebuilds
 * the world matrix, loads the model and caches its absolute bone transforms. UpdateWorld rebuilds
 * only the world matrix, so a change to Config.Transforms alone needs no model reload. Draw picks
 * blend and depth states by Config.Alpha, draws each mesh, then puts back the opaque defaults for
 * whatever draws next.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.Episode1.Levels
{
    /// <summary>
    /// Draws the model of a background item with the item's transparency, textured or in its plain colour.
    /// </summary>
    public class BackgroundItem : DrawableGameComponent, BrariTro.Episode1.Components.IConfigComponent
    {
        private GameBrariTro game;
        private Model model;
        /// <summary>
        /// Absolute transform of each bone, indexed by bone index; ReloadConfig fills it and Draw
        /// combines each entry with world.
        /// </summary>
        private Matrix[] transforms;
        private Matrix world;

        public BackgroundItem(GameBrariTro game, BackgroundItemConfig config)
            : base(game)
        {
            this.game = game;
            Config = config;
        }

        public BackgroundItemConfig Config { get; private set; }

        protected override void LoadContent()
        {
            ReloadConfig();
            base.LoadContent();
        }

        public void UpdateWorld()
        {
            world = Config.Transforms.CreateTransform();
        }

        public void ReloadConfig()
        {
            UpdateWorld();
            model = game.Content.Load<Model>(Config.ModelPath);
            // Sized to the model's bone count, so each mesh's ParentBone.Index is a valid index
            // into it.
            transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
        }

        public override void Draw(GameTime gameTime)
        {
            // Below full opacity the item blends with what lies behind it and tests depth without
            // writing it, so it hides nothing that is drawn after it.
            game.GraphicsDevice.BlendState = Config.Alpha < 1 ? BlendState.AlphaBlend : BlendState.Opaque;
            game.GraphicsDevice.DepthStencilState = Config.Alpha < 1 ? DepthStencilState.DepthRead : DepthStencilState.Default;
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.Alpha = Config.Alpha;
                    effect.TextureEnabled = !Config.NotTextured;
                    // The bone transform comes first, placing the mesh within the model; the world
                    // matrix then places the model in the level.
                    effect.World = transforms[mesh.ParentBone.Index] * world;
                    effect.View = game.ViewMatrix;
                    effect.Projection = game.ProjectionMatrix;
                }
                mesh.Draw();
            }
            // Restores the defaults so later drawing is opaque with depth writes, whatever Alpha
            // was.
            game.GraphicsDevice.BlendState = BlendState.Opaque;
            game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            base.Draw(gameTime);
        }
    }
}
