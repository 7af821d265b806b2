// Stand-in for Farseer Physics (XNA): the world and its step (gravity, contacts, joints).
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// Bodies under gravity, their contacts and joints (metres, seconds, radians; y up).
    /// </summary>
    public class World
    {
        public Vector2 Gravity;
        internal List<Body> BodyList = new List<Body>();
        List<RevoluteJoint> joints = new List<RevoluteJoint>();
        List<Contact> contacts = new List<Contact>();
        Dictionary<long, Contact> pairs = new Dictionary<long, Contact>();
        List<Contact> closing = new List<Contact>();

        public World(Vector2 gravity)
        {
            Gravity = gravity;
        }

        public void AddJoint(RevoluteJoint joint)
        {
            joints.Add(joint);
            joint.BodyA.Joints.Add(joint);
            joint.BodyB.Joints.Add(joint);
        }

        /// <summary>
        /// Gravity, contact events, velocity constraints, motion, then overlap correction.
        /// </summary>
        public void Step(float dt)
        {
            foreach (Body b in BodyList)
            {
                if (b.Enabled && b.BodyType == BodyType.Dynamic)
                {
                    b.LinearVelocity += Gravity * dt;
                }
            }

            Collide(dt);

            List<Contact> solid = contacts.FindAll(c => c.Solid);
            solid.AddRange(closing);
            List<RevoluteJoint> active = joints.FindAll(j => j.Active);
            solid.ForEach(c => c.PrepareVelocity(dt));
            active.ForEach(j => j.PrepareVelocity(dt));
            for (int i = 0; i < Settings.VelocityIterations; i++)
            {
                active.ForEach(j => j.SolveVelocity());
                solid.ForEach(c => c.SolveVelocity());
            }

            foreach (Body b in BodyList)
            {
                if (b.Enabled && b.BodyType == BodyType.Dynamic)
                {
                    float move = b.LinearVelocity.Length() * dt;
                    if (move > Settings.MaxTranslation)
                    {
                        b.LinearVelocity *= Settings.MaxTranslation / move;
                    }
                    if (Math.Abs(b.AngularVelocity * dt) > Settings.MaxRotation)
                    {
                        b.AngularVelocity = Math.Sign(b.AngularVelocity) * Settings.MaxRotation / dt;
                    }
                    b.Advance(dt);
                }
            }

            for (int i = 0; i < Settings.PositionIterations; i++)
            {
                active.ForEach(j => j.SolvePosition());
                solid.ForEach(c => c.SolvePosition());
            }
        }

        /// <summary>
        /// Ends the contacts that no longer touch, begins the new ones; solid pairs that would
        /// meet within this step are kept (without events) to stop them at the surface.
        /// </summary>
        void Collide(float dt)
        {
            closing.Clear();
            foreach (Contact c in contacts.ToArray())
            {
                if (!c.Ended && (!c.FixtureA.Body.Collides(c.FixtureB.Body) || !c.Update()))
                {
                    End(c);
                }
            }

            List<Fixture> fixtures = new List<Fixture>();
            foreach (Body b in BodyList)
            {
                if (b.Enabled)
                {
                    fixtures.AddRange(b.FixtureList);
                }
            }
            for (int i = 0; i < fixtures.Count; i++)
            {
                for (int j = i + 1; j < fixtures.Count; j++)
                {
                    Fixture a = fixtures[i], b = fixtures[j];
                    // Two polygons never collide in this stub, while Farseer handles polygon pairs
                    // too.
                    if ((a.Shape is PolygonShape && b.Shape is PolygonShape) || pairs.ContainsKey(Key(a, b))
                        || !a.Body.Collides(b.Body))
                    {
                        continue;
                    }
                    Contact c = new Contact(a, b);
                    if (c.Update())
                    {
                        Begin(c);
                    }
                    else if (c.Solid && Vector2.Dot(c.FixtureA.Body.LinearVelocity - c.FixtureB.Body.LinearVelocity, c.Normal) * dt > c.Separation)
                    {
                        // This takes the place of Farseer's time-of-impact sub-steps for fast
                        // bodies: a solid pair that would close its gap within this step is solved
                        // for the step without any collision or separation events.
                        closing.Add(c);
                    }
                }
            }
        }

        void Begin(Contact c)
        {
            Fixture a = c.FixtureA, b = c.FixtureB;
            contacts.Add(c);
            pairs[Key(a, b)] = c;
            bool keep = true;
            if (a.OnCollision != null)
            {
                keep = a.OnCollision(a, b, c);
            }
            if (!c.Ended && b.OnCollision != null)
            {
                keep = b.OnCollision(b, a, c) && keep;
            }
            c.Enabled = keep;
        }

        void End(Contact c)
        {
            Fixture a = c.FixtureA, b = c.FixtureB;
            c.Ended = true;
            contacts.Remove(c);
            pairs.Remove(Key(a, b));
            if (a.OnSeparation != null)
            {
                a.OnSeparation(a, b);
            }
            if (b.OnSeparation != null)
            {
                b.OnSeparation(b, a);
            }
        }

        internal void EndContacts(Body body)
        {
            foreach (Contact c in contacts.ToArray())
            {
                if (!c.Ended && (c.FixtureA.Body == body || c.FixtureB.Body == body))
                {
                    End(c);
                }
            }
        }

        static long Key(Fixture a, Fixture b)
        {
            return a.Id < b.Id ? ((long)a.Id << 32) | (uint)b.Id : ((long)b.Id << 32) | (uint)a.Id;
        }

        internal static float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        internal static Vector2 Cross(float w, Vector2 r)
        {
            return new Vector2(-w * r.Y, w * r.X);
        }

        internal static Vector2 Rotate(Vector2 v, float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            return new Vector2(c * v.X - s * v.Y, s * v.X + c * v.Y);
        }
    }
}
