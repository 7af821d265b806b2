using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.Episode1.Primitives3D
{
    /// <summary>
    /// Base class for simple geometric primitive models: the derived class adds
    /// vertices and indices, then calls InitializePrimitive.
    /// </summary>
    public abstract class GeometricPrimitive
    {
        List<VertexPositionNormal> vertices = new List<VertexPositionNormal>();
        List<ushort> indices = new List<ushort>();

        VertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;
        BasicEffect basicEffect;

        /// <summary>
        /// Adds a new vertex to the primitive model.
        /// </summary>
        protected void AddVertex(Vector3 position, Vector3 normal)
        {
            vertices.Add(new VertexPositionNormal(position, normal));
        }

        /// <summary>
        /// Adds a new index to the primitive model.
        /// </summary>
        protected void AddIndex(int index)
        {
            indices.Add((ushort)index);
        }

        /// <summary>
        /// The index of the next vertex to be added.
        /// </summary>
        protected int CurrentVertex
        {
            get { return vertices.Count; }
        }

        /// <summary>
        /// Copies the vertices and indices into buffers and creates the effect that draws them.
        /// </summary>
        protected void InitializePrimitive(GraphicsDevice graphicsDevice)
        {
            vertexBuffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionNormal), vertices.Count, BufferUsage.None);
            vertexBuffer.SetData(vertices.ToArray());
            indexBuffer = new IndexBuffer(graphicsDevice, typeof(ushort), indices.Count, BufferUsage.None);
            indexBuffer.SetData(indices.ToArray());
            basicEffect = new BasicEffect(graphicsDevice);
            basicEffect.EnableDefaultLighting();
        }

        /// <summary>
        /// Draws the primitive in one colour.
        /// </summary>
        public void Draw(Matrix world, Matrix view, Matrix projection, Color color)
        {
            basicEffect.World = world;
            basicEffect.View = view;
            basicEffect.Projection = projection;
            basicEffect.DiffuseColor = color.ToVector3();
            basicEffect.Alpha = color.A / 255.0f;

            GraphicsDevice graphicsDevice = basicEffect.GraphicsDevice;
            graphicsDevice.SetVertexBuffer(vertexBuffer);
            graphicsDevice.Indices = indexBuffer;
            foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, indices.Count / 3);
            }
        }
    }
}
