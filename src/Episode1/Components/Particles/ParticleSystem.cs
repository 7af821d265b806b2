/*
 * Keeps up to settings.MaxParticles particles in a fixed array, the live ones packed at its front
 * and counted by count. Initialize lets the derived class fill the settings, then sizes the arrays
 * and builds the index list once. AddParticle fills the next free slot with random values between
 * the settings' bounds, and Update ages the particles and retires the expired ones. Draw works out
 * each particle's position, size, rotation and fade from its age, and writes one quad per
 * particle, facing the camera given to SetCamera.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.Episode1.Components.Particles
{
    /// <summary>
    /// A system of particles moved by its settings (velocities, gravity, sizes, colours, duration) on the CPU
    /// and drawn as camera-facing quads with a BasicEffect in the settings' blend state.
    /// </summary>
    public abstract class ParticleSystem : DrawableGameComponent
    {
        /// <summary>
        /// Holds a particle's start state; Draw derives its current look from Age over Duration, so
        /// Update only has to add to Age.
        /// </summary>
        private struct Particle
        {
            public Vector3 Position;
            public Vector3 Velocity;
            public Color Color;
            public float StartSize;
            public float EndSize;
            public float RotateSpeed;
            public float Age;
            public float Duration;
        }

        /// <summary>
        /// Filled by the derived class in InitializeSettings, before any array is sized from it.
        /// </summary>
        protected ParticleSettings settings = new ParticleSettings();

        private ContentManager content;
        private Random random = new Random();
        private Particle[] particles;
        /// <summary>
        /// Number of live particles; slots 0 to count - 1 hold them.
        /// </summary>
        private int count;
        private VertexPositionColorTexture[] vertices;
        private short[] indices;
        private BasicEffect effect;
        private Matrix view;
        private Matrix projection;

        protected ParticleSystem(Game game, ContentManager content)
            : base(game)
        {
            this.content = content;
        }

        public override void Initialize()
        {
            InitializeSettings(settings);

            // Each particle takes 4 vertices and 6 indices (two triangles), so 100 particles need
            // 400 vertices and 600 indices.
            particles = new Particle[settings.MaxParticles];
            vertices = new VertexPositionColorTexture[settings.MaxParticles * 4];
            indices = new short[settings.MaxParticles * 6];
            for (int i = 0; i < settings.MaxParticles; i++)
            {
                // Quad i uses vertices 4i to 4i + 3 as triangles (0, 1, 2) and (0, 2, 3); quad 2
                // gets 8, 9, 10 and 8, 10, 11.
                indices[i * 6 + 0] = (short)(i * 4 + 0);
                indices[i * 6 + 1] = (short)(i * 4 + 1);
                indices[i * 6 + 2] = (short)(i * 4 + 2);
                indices[i * 6 + 3] = (short)(i * 4 + 0);
                indices[i * 6 + 4] = (short)(i * 4 + 2);
                indices[i * 6 + 5] = (short)(i * 4 + 3);
            }

            base.Initialize();
        }

        /// <summary>
        /// Derived systems set their settings here.
        /// </summary>
        protected abstract void InitializeSettings(ParticleSettings settings);

        protected override void LoadContent()
        {
            effect = new BasicEffect(GraphicsDevice);
            effect.VertexColorEnabled = true;
            // An empty TexturePath leaves texturing off, so the quads show their vertex colours
            // only.
            if (settings.TexturePath != string.Empty)
            {
                effect.Texture = content.Load<Texture2D>(settings.TexturePath);
                effect.TextureEnabled = true;
            }
            base.LoadContent();
        }

        /// <summary>
        /// Sets the camera view and projection matrices the particles are drawn with.
        /// </summary>
        public void SetCamera(Matrix view, Matrix projection)
        {
            this.view = view;
            this.projection = projection;
        }

        /// <summary>
        /// Adds a new particle at the given position, moving with the emitter's velocity and a random one of the settings.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            // When the array is full, the new particle is dropped rather than put in place of an
            // old one.
            if (count >= particles.Length)
                return;

            // The emitter's velocity is scaled first: 0 ignores it, 1 passes it whole.
            velocity *= settings.EmitterVelocitySensitivity;

            float horizontalVelocity = MathHelper.Lerp(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity, (float)random.NextDouble());
            // A random angle around Y spreads the horizontal speed over X and Z, giving it that
            // length in any direction.
            double horizontalAngle = random.NextDouble() * MathHelper.TwoPi;
            velocity.X += horizontalVelocity * (float)Math.Cos(horizontalAngle);
            velocity.Z += horizontalVelocity * (float)Math.Sin(horizontalAngle);
            velocity.Y += MathHelper.Lerp(settings.MinVerticalVelocity, settings.MaxVerticalVelocity, (float)random.NextDouble());

            // Duration stretches the base by up to DurationRandomness: a 2 s base with 0.5 gives 2
            // to 3 s. Age starts at 0.
            particles[count] = new Particle
            {
                Position = position,
                Velocity = velocity,
                Color = Color.Lerp(settings.MinColor, settings.MaxColor, (float)random.NextDouble()),
                StartSize = MathHelper.Lerp(settings.MinStartSize, settings.MaxStartSize, (float)random.NextDouble()),
                EndSize = MathHelper.Lerp(settings.MinEndSize, settings.MaxEndSize, (float)random.NextDouble()),
                RotateSpeed = MathHelper.Lerp(settings.MinRotateSpeed, settings.MaxRotateSpeed, (float)random.NextDouble()),
                Duration = (float)settings.Duration.TotalSeconds * (1 + settings.DurationRandomness * (float)random.NextDouble())
            };
            count++;
        }

        /// <summary>
        /// Ages the particles and retires those past their duration.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            int i = 0;
            while (i < count)
            {
                particles[i].Age += elapsed;
                if (particles[i].Age >= particles[i].Duration)
                {
                    // The last live particle moves into the freed slot and i stays, so the moved
                    // one is aged in this same pass; order is lost, but the live ones stay packed.
                    particles[i] = particles[--count];
                }
                else
                {
                    i++;
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (count == 0)
                return;

            // The inverse view is the camera's world matrix; its Right and Up are the screen axes
            // in world space, so the quads face the camera.
            Matrix camera = Matrix.Invert(view);
            for (int i = 0; i < count; i++)
            {
                Particle p = particles[i];
                // Fraction of life used, from 0 to 1.
                float age = p.Age / p.Duration;

                // the velocity goes from its start to EndVelocity times it over the duration; gravity accelerates
                Vector3 position = p.Position
                    + p.Velocity * p.Duration * (age + (settings.EndVelocity - 1) * age * age / 2)
                    + settings.Gravity * p.Age * p.Age / 2;
                // Halved because right and up reach from the centre to an edge: a size-2 particle
                // spans 2 units.
                float size = MathHelper.Lerp(p.StartSize, p.EndSize, age) / 2;
                float rotation = p.RotateSpeed * p.Age;
                // The camera axes turned by rotation in the screen plane, each of length size.
                Vector3 right = (camera.Right * (float)Math.Cos(rotation) + camera.Up * (float)Math.Sin(rotation)) * size;
                Vector3 up = (camera.Up * (float)Math.Cos(rotation) - camera.Right * (float)Math.Sin(rotation)) * size;
                // Scaling by 1 - age fades every channel, alpha too: half strength halfway,
                // nothing at the end.
                Color color = p.Color * (1 - age);

                // Corners top-left, top-right, bottom-right, bottom-left, in the order the indices
                // built in Initialize expect.
                vertices[i * 4 + 0] = new VertexPositionColorTexture(position - right + up, color, new Vector2(0, 0));
                vertices[i * 4 + 1] = new VertexPositionColorTexture(position + right + up, color, new Vector2(1, 0));
                vertices[i * 4 + 2] = new VertexPositionColorTexture(position + right - up, color, new Vector2(1, 1));
                vertices[i * 4 + 3] = new VertexPositionColorTexture(position - right - up, color, new Vector2(0, 1));
            }

            GraphicsDevice.BlendState = settings.BlendState;
            // DepthRead tests the particles against the scene without writing depth, so
            // overlapping quads do not hide each other.
            GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            effect.World = Matrix.Identity;
            effect.View = view;
            effect.Projection = projection;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Only the live quads are sent: count * 4 vertices and count * 2 triangles.
                GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, count * 4, indices, 0, count * 2);
            }
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            base.Draw(gameTime);
        }
    }
}
