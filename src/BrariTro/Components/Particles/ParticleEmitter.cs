using System;
using Microsoft.Xna.Framework;

namespace BrariTro.Episode1.Components.Particles
{
    public class ParticleEmitter
    {
        ParticleSystem particleSystem;

        float timeBetweenParticles;

        Vector3 previousPosition;

        float timeLeftOver;

        public ParticleEmitter(ParticleSystem particleSystem, float particlesPerSecond, Vector3 initialPosition)
        {
            this.particleSystem = particleSystem;

            // A particlesPerSecond of zero makes this spacing positive infinity, so the emit loop
            // below never runs and no particles are created.
            this.timeBetweenParticles = 1.0f / particlesPerSecond;
            
            this.previousPosition = initialPosition;
        }

        public void Update(GameTime gameTime, Vector3 newPosition)
        {
            if (gameTime == null)
            {
                throw new ArgumentNullException("gameTime");
            }

            var elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            

            // A zero-length frame is skipped because both the velocity and mu divide by
            // elapsedTime.
            if (elapsedTime > 0)
            {
                // Work out the particle effect's velocity, based on how far it has moved
                // since the last call.
                Vector3 particleEffectVelocity = (newPosition - previousPosition) / elapsedTime;

                float timeToSpend = timeLeftOver + elapsedTime;

                // Starting behind by the leftover time places the first particle where the
                // previous frame's spacing ends. With spacing 0.1, leftover 0.04 and elapsed 0.1,
                // the first particle lands at 0.06 (mu 0.6) and 0.04 carries over.
                float currentTime = -timeLeftOver;

                while (timeToSpend > this.timeBetweenParticles)
                {
                    currentTime += this.timeBetweenParticles;
                    timeToSpend -= this.timeBetweenParticles;

                    // Work out the exact position that this particle should have been
                    // created at. This may be partway between the previous and current
                    // emitter positions.
                    float mu = currentTime / elapsedTime;

                    Vector3 position = Vector3.Lerp(previousPosition, newPosition, mu);

                    // Create the new particle.
                    particleSystem.AddParticle(position, particleEffectVelocity);
                }

                timeLeftOver = timeToSpend;
            }
            

            

            // This is updated even on a zero-length frame.
            previousPosition = newPosition;
        }
    }
}
