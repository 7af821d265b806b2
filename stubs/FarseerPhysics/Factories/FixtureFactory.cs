// Stand-in for Farseer Physics (XNA): fixture factory.
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Factories
{
    /// <summary>
    /// Adds a circle fixture, centred at offset in the body's frame, to the body.
    /// </summary>
    public static class FixtureFactory
    {
        public static Fixture AttachCircle(float radius, float density, Body body, Vector2 offset)
        {
            return AttachCircle(radius, density, body, offset, null);
        }

        public static Fixture AttachCircle(float radius, float density, Body body, Vector2 offset, object userData)
        {
            return new Fixture(body, new CircleShape(radius, offset), density, userData);
        }
    }
}
