/*
 * Emits particles at a fixed position according to its ParticleSettings. With no frame interval
 * set, each Update spawns a random-sized burst. With an interval, a frame counter runs down and a
 * burst spawns only when it reaches zero. Bursts can be spread along a horizontal line centred on
 * Position. Draw passes the game's view and projection to the base system before drawing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.Episode1.Components.Particles.ParticleSystems
{
    internal class ParticleEffect : ParticleSystem
    {
        public Vector3 Position;
        public GameBrariTro game;

        private Random rnd;
        /// <summary>
        /// Starts at 0, so with an interval the first Update spawns at once.
        /// </summary>
        private int FramesToNextParticle;
        private ParticleSettings Config;

        public ParticleEffect(Game game, Vector3 position, ParticleSettings config)
            : base(game, game.Content)
        {
            Position = position;
            this.game = (GameBrariTro)game;
            Config = config;
            rnd = new Random();
            // The base field settings is what Update reads.
            settings = config;
        }

        /// <summary>
        /// helper to return a randomized number between a predefined interval
        /// </summary>
        /// <param name="minimum">the smalest number to return</param>
        /// <param name="maximum">the highest number to return</param>
        public double GetRandomNumber(double minimum, double maximum)
        {
            // Result lies in [minimum, maximum); e.g. -1 to 1 with NextDouble 0.25 gives 0.25*2 -
            // 1 = -0.5.
            return rnd.NextDouble() * (maximum - minimum) + minimum;
        }

        public override void Update(GameTime gameTime)
        {
            // A maximum of 0 or less means no interval: bursts may spawn every frame.
            if (settings.MaxNumberOfFramesToNextParticle > 0)
            {
                // Random.Next excludes its upper bound, hence the +1; a counter of 3 then spawns a
                // burst every 4th Update (spawn, then 3, 2, 1, 0). The counter is reset even when
                // no particles spawn, and a minimum above the maximum throws
                // ArgumentOutOfRangeException.
                if (FramesToNextParticle <= 0)
                {
                    //need to start next round of particles
                    FramesToNextParticle = rnd.Next(settings.MinNumberOfFramesToNextParticle,
                        settings.MaxNumberOfFramesToNextParticle + 1); //exclusive

                    // Count is drawn from min to max inclusive; a minimum above the maximum makes
                    // Random.Next throw.
                    if (settings.MaxNumberOfParticlesPerFrame > 0)
                    {
                        //include this round of particles
                        int count = rnd.Next(settings.MinNumberOfParticlesPerFrame, settings.MaxNumberOfParticlesPerFrame + 1);

                        for (int i = 0; i < count; i++)
                        {
                            if (settings.LineLength > 0)
                            {
                                // E.g. LineLength 2 spreads X over [-1, 1) around Position; Y and
                                // Z stay put and velocity is zero.
                                Vector3 offset = new Vector3((float)GetRandomNumber(-settings.LineLength / 2.0, settings.LineLength / 2.0), 0, 0);
                                AddParticle(Position + offset, Vector3.Zero);
                            }
                            else
                                AddParticle(Position, Vector3.Zero);
                        }
                    }
                }
                else
                {
                    FramesToNextParticle--;
                }
            }
            else
            {
                if (settings.MaxNumberOfParticlesPerFrame > 0)
                {
                    //include this round of particles
                    int count = rnd.Next(settings.MinNumberOfParticlesPerFrame, settings.MaxNumberOfParticlesPerFrame + 1);

                    for (int i = 0; i < count; i++)
                    {
                        if (settings.LineLength > 0)
                        {
                            Vector3 offset = new Vector3((float)GetRandomNumber(-settings.LineLength / 2.0, settings.LineLength / 2.0), 0, 0);
                            AddParticle(Position + offset, Vector3.Zero);
                        }
                        else
                            AddParticle(Position, Vector3.Zero);
                    }
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Set on every draw so the particles use the game's current camera matrices.
            SetCamera(game.ViewMatrix, game.ProjectionMatrix);
            base.Draw(gameTime);

        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings = Config;
        }

    }
}
