// Stand-in for Farseer Physics (XNA): circle and box shapes.
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision.Shapes
{
    public enum ShapeType
    {
        Circle,
        Polygon
    }

    /// <summary>
    /// The form of a fixture.
    /// </summary>
    public abstract class Shape
    {
        public ShapeType ShapeType { get; protected set; }
        public float Radius;
    }

    /// <summary>
    /// A circle around Position, in the body's frame.
    /// </summary>
    public class CircleShape : Shape
    {
        internal Vector2 Position;

        internal CircleShape(float radius, Vector2 position)
        {
            ShapeType = ShapeType.Circle;
            Radius = radius;
            Position = position;
        }
    }

    /// <summary>
    /// A rectangle centred on the body's origin.
    /// </summary>
    public class PolygonShape : Shape
    {
        /// <summary>
        /// Only a centred rectangle, unlike Farseer, whose polygons hold vertices.
        /// </summary>
        internal Vector2 HalfSize;

        internal PolygonShape(float width, float height)
        {
            ShapeType = ShapeType.Polygon;
            HalfSize = new Vector2(width / 2, height / 2);
        }
    }
}
