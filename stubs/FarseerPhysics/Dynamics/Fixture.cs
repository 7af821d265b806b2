// Stand-in for Farseer Physics (XNA): a shape on a body, with its contact events.
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// Called once when a contact begins; false keeps the two fixtures from pushing each other.
    /// </summary>
    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    /// <summary>
    /// Called once when a contact ends.
    /// </summary>
    public delegate void OnSeparationEventHandler(Fixture fixtureA, Fixture fixtureB);

    public class Fixture
    {
        public Body Body { get; private set; }
        public Shape Shape { get; private set; }
        public object UserData;
        public float Friction = 0.2f;
        public OnCollisionEventHandler OnCollision;
        public OnSeparationEventHandler OnSeparation;
        internal float Density;
        internal bool IsSensor;
        internal int Id;

        static int nextId;

        public ShapeType ShapeType
        {
            get { return Shape.ShapeType; }
        }

        internal Fixture(Body body, Shape shape, float density, object userData)
        {
            Body = body;
            Shape = shape;
            Density = density;
            UserData = userData;
            IsSensor = body.IsSensor;
            Id = nextId++;
            body.FixtureList.Add(this);
            body.ResetMass();
        }
    }
}
