using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace BrariTro.Episode1.Primitives3D
{
    /// <summary>
    /// Geometric primitive class for drawing toruses.
    /// This derives from the GeometricPrimitive class.
    /// </summary>
    public class TorusPrimitive : GeometricPrimitive
    {
        /// <summary>
        /// Constructs a new torus primitive,
        /// using default settings.
        /// </summary>
        public TorusPrimitive(GraphicsDevice graphicsDevice)
            : this(graphicsDevice, 1, 0.333f, 32)
        { }


        /// <summary>
        /// Constructs a new torus primitive, with the specified size and tessellation.
        /// </summary>
        public TorusPrimitive(GraphicsDevice graphicsDevice, float diameter,
                              float thickness, int tessellation)
        {
            // Fewer than three segments cannot enclose the ring or the tube.
            if (tessellation < 3)
            {
                throw new ArgumentOutOfRangeException("tessellation");
            }


            // First, we loop around the main ring of the torus.
            for (int i = 0; i < tessellation; i++)
            {
                // With the default 32 segments this produces 32 × 32 = 1024 vertices and 6144
                // indices (2048 triangles).
                float outerAngle = i * MathHelper.TwoPi / tessellation;

                // Create a transform matrix that will align geometry to
                // slice perpendicularly though the current ring position.
                Matrix transform = Matrix.CreateTranslation(diameter / 2, 0, 0) *
                                   Matrix.CreateRotationY(outerAngle);

                // Now we loop along the other axis, around the side of the tube.
                for (int j = 0; j < tessellation; j++)
                {
                    float innerAngle = j * MathHelper.TwoPi / tessellation;

                    float dx = (float)Math.Cos(innerAngle);
                    float dy = (float)Math.Sin(innerAngle);

                    // Create a vertex.
                    Vector3 normal = new Vector3(dx, dy, 0);


                    // thickness is the tube's diameter and diameter is the ring's, so each is
                    // halved. The defaults give a ring radius of 0.5 and a tube radius of about
                    // 0.167.
                    Vector3 position = normal * thickness / 2;

                    // XNA multiplies row vectors, so the translation out to the ring radius
                    // applies before the rotation about Y.
                    position = Vector3.Transform(position, transform);
                    normal = Vector3.TransformNormal(normal, transform);

                    AddVertex(position, normal);


                    // And create indices for two triangles.
                    int nextI = (i + 1) % tessellation;
                    // Modulo wraps the last ring and segment back to index 0, closing the mesh
                    // without duplicate seam vertices.
                    int nextJ = (j + 1) % tessellation;

                    // Vertex i*tessellation+j is the one added at step (i, j), because j varies
                    // fastest when vertices are added.
                    AddIndex(i * tessellation + j);
                    AddIndex(i * tessellation + nextJ);
                    AddIndex(nextI * tessellation + j);

                    AddIndex(i * tessellation + nextJ);
                    AddIndex(nextI * tessellation + nextJ);
                    AddIndex(nextI * tessellation + j);
                }
            }


            // Create the primitive object.
            InitializePrimitive(graphicsDevice);
        }
    }
}
