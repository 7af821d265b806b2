// Stand-in for Farseer Physics (XNA): body factory.
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Factories
{
    public static class BodyFactory
    {
        /// <summary>
        /// A static body with one circle; userData goes to the body.
        /// </summary>
        public static Body CreateCircle(World world, float radius, float density, object userData)
        {
            Body body = new Body(world);
            body.UserData = userData;
            FixtureFactory.AttachCircle(radius, density, body, Vector2.Zero);
            return body;
        }

        /// <summary>
        /// A static body at position with a width x height rectangle centred on it.
        /// </summary>
        public static Body CreateRectangle(World world, float width, float height, float density, Vector2 position)
        {
            Body body = new Body(world);
            body.Position = position;
            new Fixture(body, new PolygonShape(width, height), density, null);
            return body;
        }
    }
}
