/*
 * Loads a platform's model and, when physics is on, a static rectangular physics body from a
 * PlatformConfig, then draws the model every frame with fixed lighting. The constructor only
 * stores the config. LoadContent calls ReloadConfig, which creates the body first, then runs
 * UpdateWorld to derive the scale and world matrix, and then loads the model and its bone
 * transforms. Draw depends on that order, because model, transforms and worldMatrix are all set
 * there.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using BrariTro.Episode1.Levels;


namespace BrariTro.Episode1.Components
{
    public class PlatformTile : DrawableGameComponent, IConfigComponent
    {
        public GameBrariTro game=null;
        public Model model=null;
        /// <summary>
        /// Absolute bone transforms of the model, indexed by bone index; Draw combines each mesh's
        /// parent-bone entry with worldMatrix.
        /// </summary>
        Matrix[] transforms=null;
        /// <summary>
        /// Set by UpdateWorld from the config size with Z fixed at 1, e.g. Width 4 and Height 0.5
        /// give (4, 0.5, 1).
        /// </summary>
        public Vector3 scale;
        public Matrix worldMatrix;
        public Body body = null;
        /// <summary>
        /// When false, no body is created and UpdateWorld never touches body, so body stays null.
        /// </summary>
        public bool loadPhysics;

        /// <summary>
        /// Convenience overload that turns physics on.
        /// </summary>
        public PlatformTile(GameBrariTro game, PlatformConfig config) : this(game, config, true) { }

        public PlatformTile(GameBrariTro game, PlatformConfig config, bool loadPhysics) : base(game)
        {            
            this.game = game;
            Config = config;
            this.loadPhysics = loadPhysics;
        }

        protected override void LoadContent()
        {
            ReloadConfig();
            base.LoadContent();
        }

        public PlatformConfig Config
        {
            get;
            private set;
        }

        public void UpdateWorld()
        {           
            scale = new Vector3(Config.Width, Config.Height, 1);
            if (loadPhysics == true)
            {
                // The body is created at the translation with no angle, so only a nonzero Z
                // rotation in degrees needs applying, e.g. 90 becomes about 1.5708 radians.
                if (Config.Transforms.Rotation.Z != 0)
                {
                    body.SetTransform(new Vector2(Config.Transforms.Translation.X, Config.Transforms.Translation.Y), MathHelper.ToRadians(Config.Transforms.Rotation.Z));
                }
                body.IsStatic = true;
            }
            // The rendered placement comes from the config transforms alone, not from the body.
            worldMatrix = Config.Transforms.CreateTransform();
        }

        public void ReloadConfig()
        {
            if (loadPhysics == true)
            {
                // Width and height are full extents with density 1, centred on the config's X and
                // Y; the Z translation is ignored.
                body = BodyFactory.CreateRectangle(game.PhysicsWorld, Config.Width, Config.Height, 1, new Vector2(Config.Transforms.Translation.X, Config.Transforms.Translation.Y));
                body.IsStatic = true;
            }
            // UpdateWorld runs after the body exists, since with physics on it calls SetTransform
            // on it.
            UpdateWorld();
            model = game.Content.Load<Model>(Config.ModelPath);
            transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    // These lighting values are written every frame and replace whatever the model
                    // file set.
                    effect.Alpha = 1f;
                    effect.LightingEnabled = true;
                    effect.TextureEnabled = true;
                    effect.DirectionalLight0.DiffuseColor = Vector3.One;
                    effect.DirectionalLight0.Direction = new Vector3(0, -3, -5);

                    effect.DiffuseColor = new Vector3(1, 1, 1);
                    effect.SpecularColor = new Vector3(0.2f, 0.2f, 0.2f);
                    effect.AmbientLightColor = new Vector3(0.75f, 0.75f, 0.75f);                   

					// The bone transform comes first so each mesh is placed in model space before
					// the platform's world matrix moves it.
					effect.World = transforms[mesh.ParentBone.Index] * worldMatrix;
					effect.View = game.ViewMatrix;
					effect.Projection = game.ProjectionMatrix;
                }
                try
                {
                    mesh.Draw();
                }
                catch (Exception) { }
            }

            base.Draw(gameTime);
        }
    }
}
