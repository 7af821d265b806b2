using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using BrariTro.Episode1.Components;

namespace BrariTro.Episode1.Levels
{
    public enum PowerUpType : int
    {
        None = 0,
        SuperSpeed = 1,
        SlowSpeed,
        SuperJump,
        ControlSwitch,
        Invisibility,
        SuperPunch
    }

    /// <summary>
    /// A power-up of a level: after a random wait it shows for a while as a sensor;
    /// the fighter who touches it gets its effect.
    /// </summary>
    public class PowerUp : DrawableGameComponent, IConfigComponent
    {
        /// <summary>
        /// One shared generator, so power-ups created in the same instant do not draw the same
        /// sequence.
        /// </summary>
        private static Random random = new Random();

        private GameBrariTro game;
        private List<PowerUp> levelPowerUps;
        private bool physics;
        private Model model;
        private Matrix[] transforms;
        private Matrix world;
        private float showTime;
        private float angle;

        public PowerUp(GameBrariTro game, PowerUpConfig config, int index, List<PowerUp> levelPowerUps, bool physics)
            : base(game)
        {
            this.game = game;
            this.levelPowerUps = levelPowerUps;
            this.physics = physics;
            Config = config;
            Index = index;
            // Config must be set before Reset, which reads its wait bounds.
            Reset();
        }

        public PowerUpConfig Config { get; private set; }

        /// <summary>
        /// Number of this power-up in its level.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// The effect this power-up gives when it is shown next.
        /// </summary>
        public PowerUpType NextType { get; private set; }

        /// <summary>
        /// Seconds until this power-up is shown.
        /// </summary>
        public float TimeToVisible { get; private set; }

        public Body Body { get; private set; }

        /// <summary>
        /// Hides the power-up and chooses the next effect and the wait before it shows.
        /// </summary>
        public void Reset()
        {
            Visible = false;
            // The upper bound of Next is exclusive, hence + 1 to include SuperPunch; None is never
            // picked.
            NextType = (PowerUpType)random.Next((int)PowerUpType.SuperSpeed, (int)PowerUpType.SuperPunch + 1);
            // E.g. Min 5 and Max 15 give a wait anywhere from 5 to 15 seconds.
            TimeToVisible = (float)(Config.MinTimeBeforeShow + random.NextDouble() * (Config.MaxTimeBeforeShow - Config.MinTimeBeforeShow));
        }

        protected override void LoadContent()
        {
            ReloadConfig();
            base.LoadContent();
        }

        public void UpdateWorld()
        {
            world = Config.Transforms.CreateTransform();
            // Body stays null without physics or before LoadContent.
            if (Body != null)
                Body.SetTransform(new Vector2(Config.Transforms.Translation.X, Config.Transforms.Translation.Y), 0);
        }

        public void ReloadConfig()
        {
            if (physics)
            {
                // The circle radius follows Scale.X.
                Body = BodyFactory.CreateCircle(game.PhysicsWorld, Config.Transforms.Scale.X, 1, "powerup");
                Body.BodyType = BodyType.Static;
                Body.IsSensor = true;
                // Stays disabled until Update shows the power-up.
                Body.Enabled = false;
                Body.OnCollision += OnCollision;
            }
            UpdateWorld();
            model = game.Content.Load<Model>(Config.ModelPath);
            transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
        }

        /// <summary>
        /// Counts the wait down and shows the power-up when it is over and fewer than MaxPowerUpsOnScreen are shown;
        /// hides it after ShowTime.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (Visible)
            {
                showTime -= elapsed;
                // 2 radians per second, about one turn every 3.14 seconds.
                angle += elapsed * 2;
                if (showTime <= 0)
                    Reset();
            }
            else
            {
                TimeToVisible -= elapsed;
                // When the on-screen cap is reached the wait stays at or below zero and the check
                // repeats every frame.
                if (TimeToVisible <= 0 && levelPowerUps.Count(p => p.Visible) < Config.MaxPowerUpsOnScreen)
                {
                    TimeToVisible = 0;
                    showTime = (float)Config.ShowTime;
                    Visible = true;
                }
            }
            if (Body != null)
                Body.Enabled = Visible;
            base.Update(gameTime);
        }

        /// <summary>
        /// A fighter touching the shown power-up gets its effect.
        /// </summary>
        private bool OnCollision(Fixture f1, Fixture f2, Contact contact)
        {
            PlayableCharacter character = f2.Body.UserData as PlayableCharacter;
            // A contact can still arrive after the power-up was hidden in the same step.
            if (Visible && character != null)
            {
                character.Actions.SetPowerUp(NextType);
                Reset();
            }
            // False keeps the touch from producing any collision response.
            return false;
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    // Spin about Y is applied in model space, before the world placement.
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateRotationY(angle) * world;
                    effect.View = game.ViewMatrix;
                    effect.Projection = game.ProjectionMatrix;
                }
                mesh.Draw();
            }
            base.Draw(gameTime);
        }
    }
}
