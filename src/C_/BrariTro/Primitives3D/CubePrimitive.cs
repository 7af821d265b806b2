/*
 * Builds a cube centered at the origin from six square faces. Each face has four vertices and two
 * triangles, and all four vertices share the face normal, so the faces shade flat. The vertices
 * and indices go into the GeometricPrimitive base, and InitializePrimitive is called only after
 * all faces are added.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.Episode1.Primitives3D
{
    /// <summary>
    /// CubePrimitive allows you to create a primitive cube for 
    /// testing or simple games. 
    /// </summary>
    public class CubePrimitive : GeometricPrimitive
    {
        /// <summary>
        /// Defaults to an edge length of 1, giving corners at ±0.5.
        /// </summary>
        public CubePrimitive(GraphicsDevice graphicsDevice)
            : this(graphicsDevice, 1)
        {
        }

        public CubePrimitive(GraphicsDevice graphicsDevice, float size)
        {
            Vector3[] normals = new[]
                                    {
                                        new Vector3(0, 0, 1), 
                                        new Vector3(0, 0, -1), 
                                        new Vector3(1, 0, 0), 
                                        new Vector3(-1, 0, 0), 
                                        new Vector3(0, 1, 0),
                                        new Vector3(0, -1, 0), 
                                    };

            foreach (var normal in normals)
            {
                // Rotating the normal's components gives a perpendicular axis; for (0,0,1), side1
                // is (0,1,0) and the cross product side2 is (-1,0,0).
                Vector3 side1 = new Vector3(normal.Y, normal.Z, normal.X);
                Vector3 side2 = Vector3.Cross(normal, side1);

                // Indices are added before their vertices, using CurrentVertex as the base, so
                // they refer to the four vertices added just below.
                AddIndex(CurrentVertex + 0);
                AddIndex(CurrentVertex + 1);
                AddIndex(CurrentVertex + 2);
                AddIndex(CurrentVertex + 0);
                AddIndex(CurrentVertex + 2);
                AddIndex(CurrentVertex + 3);
                // Corners lie at normal ± side1 ± side2 scaled by size/2, in the order the two
                // index triangles 0-1-2 and 0-2-3 expect.
                AddVertex((normal - side1 - side2) * size / 2, normal);
                AddVertex((normal - side1 + side2) * size / 2, normal);
                AddVertex((normal + side1 + side2) * size / 2, normal);
                AddVertex((normal + side1 - side2) * size / 2, normal);
            }

            InitializePrimitive(graphicsDevice);
        }
    }
  
}
