using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BrariTro.Episode1.Components;
using BrariTro.Episode1.Components.Particles.ParticleSystems;

namespace BrariTro.Episode1.Levels
{
    /// <summary>
    /// A level built from its config: puts the background, the fluid, the background items, the platforms,
    /// the power-ups and the particle effects drawn before the characters into the game, in drawing order.
    /// </summary>
    public class Level : GameComponent
    {
        public LevelConfig Config { get; private set; }

        /// <summary>
        /// The fluid which kills players.
        /// </summary>
        public FluidDeath Fluid { get; private set; }

        /// <summary>
        /// The power-ups of this level; at most MaxPowerUpsOnScreen of them are shown at once.
        /// </summary>
        public List<PowerUp> PowerUps { get; private set; }

        private GameBrariTro game;

        public Level(GameBrariTro game, LevelConfig config, bool physics)
            : base(game)
        {
            this.game = game;
            Config = config;
            PowerUps = new List<PowerUp>();

            game.Components.Add(new Background(game, this));

            AddParticles(DrawPosition.BeforeFluid);
            Fluid = new FluidDeath(game, config.Fluid);
            game.Components.Add(Fluid);

            AddParticles(DrawPosition.BeforeBackgroundItems);
            foreach (BackgroundItemConfig item in config.BackgroundItems)
            {
                game.Components.Add(new BackgroundItem(game, item));
            }

            AddParticles(DrawPosition.BeforePlatforms);
            foreach (PlatformConfig platform in config.Platforms)
            {
                game.Components.Add(new PlatformTile(game, platform, physics));
            }

            for (int i = 0; i < config.PowerUpConfigs.Count; i++)
            {
                PowerUp powerUp = new PowerUp(game, config.PowerUpConfigs[i], i, PowerUps, physics);
                PowerUps.Add(powerUp);
                game.Components.Add(powerUp);
            }
        }

        /// <summary>
        /// Adds the particle effects of the given drawing position.
        /// </summary>
        private void AddParticles(DrawPosition position)
        {
            foreach (ParticleEffectGenerator generator in Config.Particles)
            {
                if (generator.DrawOrder == position)
                {
                    game.Components.Add(new ParticleEffect(game, generator.Position, generator.Deserialize()));
                }
            }
        }
    }
}
