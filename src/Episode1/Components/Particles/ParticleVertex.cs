/*
 * Defines the per-vertex layout of particles: a corner, a start position, a velocity, a random
 * colour and a time. The static constructor builds the matching VertexDeclaration once. The byte
 * offsets there and SizeInBytes must stay in step with these fields.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace BrariTro.Episode1.Components.Particles
{
    struct ParticleVertex
    {
        /// <summary>
        /// Short2 takes 4 bytes, so Position starts at 4. Each Vector3 takes 12 bytes, putting
        /// Velocity at 16 and Color at 28. Color takes 4 bytes, so Time sits at 32.
        /// </summary>
        public Short2 Corner;

        public Vector3 Position;

        public Vector3 Velocity;

        public Color Random;

        public float Time;

        // Describe the layout of this vertex structure.
        public static readonly VertexDeclaration VertexDeclaration;

        static ParticleVertex()
        {
            // The two Position elements are told apart by usage index 0 and 1, and Velocity is
            // exposed to the shader as Normal.
            VertexElement[] elements =
            {
                new VertexElement(0, VertexElementFormat.Short2,
                                     VertexElementUsage.Position, 0),

                new VertexElement(4, VertexElementFormat.Vector3,
                                     VertexElementUsage.Position, 1),

                new VertexElement(16, VertexElementFormat.Vector3,
                                     VertexElementUsage.Normal, 0),

                new VertexElement(28, VertexElementFormat.Color,
                                     VertexElementUsage.Color, 0),

                new VertexElement(32, VertexElementFormat.Single,
                                 VertexElementUsage.TextureCoordinate, 0)
            };

            VertexDeclaration = new VertexDeclaration(elements);
        }

        /// <summary>
        /// 32 bytes of earlier fields plus the 4-byte Time; this must change along with any field
        /// added above.
        /// </summary>
        public const int SizeInBytes = 36;
    }
}
