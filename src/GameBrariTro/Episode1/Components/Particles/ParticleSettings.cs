/*
 * Holds the tunable settings of one particle effect: asset paths, spawn counts, lifetime,
 * velocity, color, size, rotation and blending. Public fields with defaults let XmlSerializer read
 * and write it directly. The blend choice is kept both as an enum and as the matching XNA
 * BlendState.
 */
using System;
using Microsoft.Xna.Framework.Content;
using System.Xml.Serialization;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.Episode1.Components.Particles
{
    public class ParticleSettings
    {
        public string TexturePath = string.Empty;

        public string EffectPath=string.Empty;

        public int MinNumberOfParticlesPerFrame = 1;
        public int MaxNumberOfParticlesPerFrame = 1;
        public int MinNumberOfFramesToNextParticle = 0;
        public int MaxNumberOfFramesToNextParticle = 0;

        public float LineLength = 1;
        public int MaxParticles = 100;

        /// <summary>
        /// XmlSerializer does not store TimeSpan values, so Duration is skipped here and its value
        /// travels as DurationTicks instead.
        /// </summary>
        [XmlIgnore]
        public TimeSpan Duration = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Hidden from property grids and IntelliSense because it only mirrors Duration; setting it
        /// replaces Duration, so one second round-trips as 10,000,000 ticks.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long DurationTicks
        {
            get { return Duration.Ticks; }
            set
            {
                Duration = new TimeSpan(value);
            }
        }
        public float DurationRandomness = 0;
        public float EmitterVelocitySensitivity = 1;
        public float MinHorizontalVelocity = 0;
        public float MaxHorizontalVelocity = 0;

        public float MinVerticalVelocity = 0;
        public float MaxVerticalVelocity = 0;
        public Vector3 Gravity = Vector3.Zero;

        public float EndVelocity = 1;

        public Color MinColor = Color.White;
        public Color MaxColor = Color.White;

        public float MinStartSize = 0.1f;
        public float MaxStartSize = 0.1f;
        public float MinEndSize = 0.1f;
        public float MaxEndSize = 0.1f;

        public float MinRotateSpeed = 0;
        public float MaxRotateSpeed = 0;
        private BlendStateEnum bse;

        public BlendStateEnum Blend
        {
            get {
                return bse;
            }
            set
            {
                bse = value;
                // Setting the enum also swaps the BlendState field to XNA's shared built-in state;
                // a value outside these four cases leaves BlendState as it was.
                switch (value)
                {
                    case BlendStateEnum.Additive:
                        this.BlendState = BlendState.Additive;
                        break;
                    case BlendStateEnum.AlphaBlend:
                        this.BlendState = BlendState.AlphaBlend;
                        break;
                    case BlendStateEnum.NonPremultiplied:
                        this.BlendState = BlendState.NonPremultiplied;
                        break;
                    case BlendStateEnum.Opaque:
                        this.BlendState = BlendState.Opaque;
                        break;
                }
            }
        }

        /// <summary>
        /// Lets a property grid expand the BlendState's own settings.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public BlendState BlendState = BlendState.AlphaBlend;
    }
}
