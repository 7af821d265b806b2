// Stand-in for Farseer Physics (XNA): a rigid body.
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// Farseer also has a Kinematic body type; this stub has only Static and Dynamic.
    /// </summary>
    public enum BodyType
    {
        Static,
        Dynamic
    }

    public class Body
    {
        public object UserData;
        public Vector2 LinearVelocity;
        public bool Awake = true;
        internal World World;
        internal List<Fixture> FixtureList = new List<Fixture>();
        internal List<RevoluteJoint> Joints = new List<RevoluteJoint>();
        internal HashSet<Body> Ignored = new HashSet<Body>();
        internal float AngularVelocity, InvMass, InvI;
        internal Vector2 LocalCenter;

        BodyType bodyType;
        bool fixedRotation, enabled = true, isSensor;
        Vector2 origin;
        float angle;

        public Body(World world)
        {
            World = world;
            world.BodyList.Add(this);
        }

        public BodyType BodyType
        {
            get { return bodyType; }
            set
            {
                bodyType = value;
                if (value == BodyType.Static)
                {
                    ResetDynamics();
                }
                ResetMass();
            }
        }

        public bool IsStatic
        {
            get { return bodyType == BodyType.Static; }
            set { BodyType = value ? BodyType.Static : BodyType.Dynamic; }
        }

        public Vector2 Position
        {
            get { return origin; }
            // Here the setter only stores the origin, while Farseer sets the position through
            // SetTransform, which also moves the body's fixtures in the broad phase.
            set { origin = value; }
        }

        public float Rotation
        {
            get { return angle; }
            set { angle = value; }
        }

        public bool FixedRotation
        {
            get { return fixedRotation; }
            set
            {
                fixedRotation = value;
                if (value)
                {
                    AngularVelocity = 0;
                }
                ResetMass();
            }
        }

        /// <summary>
        /// A disabled body takes no part in the world; its contacts end at once.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                if (!value)
                {
                    World.EndContacts(this);
                }
            }
        }

        public bool IsSensor
        {
            get { return isSensor; }
            set
            {
                isSensor = value;
                foreach (Fixture f in FixtureList)
                {
                    f.IsSensor = value;
                }
            }
        }

        public event OnCollisionEventHandler OnCollision
        {
            add { foreach (Fixture f in FixtureList) f.OnCollision += value; }
            remove { foreach (Fixture f in FixtureList) f.OnCollision -= value; }
        }

        public event OnSeparationEventHandler OnSeparation
        {
            add { foreach (Fixture f in FixtureList) f.OnSeparation += value; }
            remove { foreach (Fixture f in FixtureList) f.OnSeparation -= value; }
        }

        /// <summary>
        /// World position of the centre of mass.
        /// </summary>
        internal Vector2 Center
        {
            get { return GetWorldPoint(LocalCenter); }
        }

        /// <summary>
        /// Farseer wakes a sleeping dynamic body on an impulse; this stub leaves Awake as it is.
        /// </summary>
        public void ApplyLinearImpulse(Vector2 impulse)
        {
            LinearVelocity += InvMass * impulse;
        }

        /// <summary>
        /// Impulse at a world point: it also turns a body whose rotation is free.
        /// </summary>
        public void ApplyLinearImpulse(Vector2 impulse, Vector2 point)
        {
            LinearVelocity += InvMass * impulse;
            AngularVelocity += InvI * World.Cross(point - Center, impulse);
        }

        public void SetTransform(Vector2 position, float rotation)
        {
            origin = position;
            angle = rotation;
        }

        public void SetTransformIgnoreContacts(ref Vector2 position, float angle)
        {
            SetTransform(position, angle);
        }

        public void ResetDynamics()
        {
            LinearVelocity = Vector2.Zero;
            AngularVelocity = 0;
        }

        public void IgnoreCollisionWith(Body other)
        {
            Ignored.Add(other);
        }

        internal Vector2 GetWorldPoint(Vector2 localPoint)
        {
            return origin + World.Rotate(localPoint, angle);
        }

        internal Vector2 GetLocalPoint(Vector2 worldPoint)
        {
            return World.Rotate(worldPoint - origin, -angle);
        }

        /// <summary>
        /// Moves the body without turning it.
        /// </summary>
        internal void Move(Vector2 delta)
        {
            origin += delta;
        }

        /// <summary>
        /// Moves and turns the body about its centre of mass by its velocities.
        /// </summary>
        internal void Advance(float dt)
        {
            Vector2 center = Center + LinearVelocity * dt;
            angle += AngularVelocity * dt;
            origin = center - World.Rotate(LocalCenter, angle);
        }

        /// <summary>
        /// Mass, centre and inertia from the circles' areas and densities.
        /// </summary>
        internal void ResetMass()
        {
            float mass = 0, inertia = 0;
            Vector2 center = Vector2.Zero;
            // Only circles add mass, centre and inertia here; Farseer's ResetMass takes them from
            // every fixture's shape, polygons included.
            foreach (Fixture f in FixtureList)
            {
                // the game's moving bodies are circles; its rectangles stay static
                if (f.Shape is CircleShape circle)
                {
                    float m = f.Density * MathHelper.Pi * circle.Radius * circle.Radius;
                    mass += m;
                    center += m * circle.Position;
                    inertia += m * (0.5f * circle.Radius * circle.Radius + circle.Position.LengthSquared());
                }
            }
            LocalCenter = mass > 0 ? center / mass : Vector2.Zero;
            InvMass = 0;
            InvI = 0;
            if (bodyType == BodyType.Static)
            {
                return;
            }
            if (mass <= 0)
            {
                mass = 1;
            }
            InvMass = 1 / mass;
            inertia -= mass * LocalCenter.LengthSquared();
            if (!fixedRotation && inertia > 0)
            {
                InvI = 1 / inertia;
            }
        }

        internal bool Collides(Body other)
        {
            if (other == this || !enabled || !other.enabled || Ignored.Contains(other) || other.Ignored.Contains(this)
                || (bodyType != BodyType.Dynamic && other.bodyType != BodyType.Dynamic))
            {
                return false;
            }
            foreach (RevoluteJoint joint in Joints)
            {
                if (!joint.CollideConnected && (joint.BodyA == other || joint.BodyB == other))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
