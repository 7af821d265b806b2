// Stand-in for Farseer Physics (XNA): a contact between two fixtures and its geometry.
using System;
using FarseerPhysics.Collision.Shapes;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics.Contacts
{
    public struct ManifoldPoint
    {
        /// <summary>
        /// Centre of FixtureB's circle in its body's frame.
        /// </summary>
        public Vector2 LocalPoint;
    }

    public class Manifold
    {
        /// <summary>
        /// Against a rectangle (always FixtureA): its face normal, in its own frame, towards the circle.
        /// Between circles: the world direction from A to B.
        /// </summary>
        public Vector2 LocalNormal;
        public ManifoldPoint[] Points = new ManifoldPoint[2];
    }

    /// <summary>
    /// Two fixtures that touch: a rectangle is always FixtureA, the other one a circle.
    /// </summary>
    public class Contact
    {
        public Fixture FixtureA { get; private set; }
        public Fixture FixtureB { get; private set; }
        public Manifold Manifold = new Manifold();
        internal bool Enabled = true, Ended;
        internal Vector2 Normal, Point, RA, RB;
        internal float Separation, NormalMass, TangentMass, NormalImpulse, TangentImpulse, Bias;

        internal Contact(Fixture a, Fixture b)
        {
            if (b.Shape is PolygonShape)
            {
                Fixture t = a;
                a = b;
                b = t;
            }
            FixtureA = a;
            FixtureB = b;
        }

        internal bool Solid
        {
            get { return Enabled && !FixtureA.IsSensor && !FixtureB.IsSensor; }
        }

        /// <summary>
        /// Recomputes normal, point and separation; true while the fixtures touch.
        /// </summary>
        internal bool Update()
        {
            Body a = FixtureA.Body;
            CircleShape circle = (CircleShape)FixtureB.Shape;
            Vector2 centerB = FixtureB.Body.GetWorldPoint(circle.Position);
            if (FixtureA.Shape is CircleShape circleA)
            {
                Vector2 centerA = a.GetWorldPoint(circleA.Position);
                Vector2 d = centerB - centerA;
                float distance = d.Length();
                Normal = distance > 1e-6f ? d / distance : Vector2.UnitY;
                Separation = distance - circleA.Radius - circle.Radius;
                // Between two circles Farseer leaves LocalNormal zero and keeps circle A's centre
                // in LocalPoint, while this stub stores the world direction from A to B.
                Manifold.LocalNormal = Normal;
            }
            else
            {
                // Any polygon is taken as a box of HalfSize around its body's origin, whereas
                // Farseer tests the polygon's own vertices and face normals.
                Vector2 half = ((PolygonShape)FixtureA.Shape).HalfSize;
                Vector2 c = a.GetLocalPoint(centerB);
                Vector2 q = Vector2.Clamp(c, -half, half);
                Vector2 n;
                float distance;
                if (q == c)
                {
                    // centre inside: out through the nearest face
                    float dx = half.X - Math.Abs(c.X), dy = half.Y - Math.Abs(c.Y);
                    n = dx < dy ? new Vector2(c.X < 0 ? -1 : 1, 0) : new Vector2(0, c.Y < 0 ? -1 : 1);
                    distance = -Math.Min(dx, dy);
                }
                else
                {
                    distance = (c - q).Length();
                    n = (c - q) / distance;
                }
                Manifold.LocalNormal = n;
                Normal = World.Rotate(n, a.Rotation);
                Separation = distance - circle.Radius;
            }
            Point = centerB - Normal * (circle.Radius + Separation / 2);
            Manifold.Points[0].LocalPoint = circle.Position;
            return Separation < 2 * Settings.LinearSlop;
        }

        internal void PrepareVelocity(float dt)
        {
            Body a = FixtureA.Body, b = FixtureB.Body;
            RA = Point - a.Center;
            RB = Point - b.Center;
            NormalMass = Mass(Normal);
            TangentMass = Mass(new Vector2(Normal.Y, -Normal.X));
            // The impulses restart from zero every step, where Farseer warm-starts them from the
            // previous step's impulses.
            NormalImpulse = 0;
            TangentImpulse = 0;
            Bias = Math.Max(Separation, 0) / dt;
        }

        float Mass(Vector2 direction)
        {
            Body a = FixtureA.Body, b = FixtureB.Body;
            float ra = World.Cross(RA, direction), rb = World.Cross(RB, direction);
            float k = a.InvMass + b.InvMass + a.InvI * ra * ra + b.InvI * rb * rb;
            return k > 0 ? 1 / k : 0;
        }

        /// <summary>
        /// Friction up to the mixed coefficient times the push, then the push that stops approach.
        /// </summary>
        internal void SolveVelocity()
        {
            Vector2 tangent = new Vector2(Normal.Y, -Normal.X);
            float friction = (float)Math.Sqrt(FixtureA.Friction * FixtureB.Friction);
            float lambda = -TangentMass * Vector2.Dot(RelativeVelocity(), tangent);
            float max = friction * NormalImpulse;
            float total = MathHelper.Clamp(TangentImpulse + lambda, -max, max);
            Apply((total - TangentImpulse) * tangent);
            TangentImpulse = total;

            // No restitution is applied, so a circle stops at the surface; Farseer adds a bounce
            // from the fixtures' mixed restitution.
            lambda = -NormalMass * (Vector2.Dot(RelativeVelocity(), Normal) + Bias);
            total = Math.Max(NormalImpulse + lambda, 0);
            Apply((total - NormalImpulse) * Normal);
            NormalImpulse = total;
        }

        Vector2 RelativeVelocity()
        {
            Body a = FixtureA.Body, b = FixtureB.Body;
            return b.LinearVelocity + World.Cross(b.AngularVelocity, RB) - a.LinearVelocity - World.Cross(a.AngularVelocity, RA);
        }

        void Apply(Vector2 impulse)
        {
            Body a = FixtureA.Body, b = FixtureB.Body;
            a.LinearVelocity -= a.InvMass * impulse;
            a.AngularVelocity -= a.InvI * World.Cross(RA, impulse);
            b.LinearVelocity += b.InvMass * impulse;
            b.AngularVelocity += b.InvI * World.Cross(RB, impulse);
        }

        /// <summary>
        /// Pushes the bodies apart, leaving a slop of overlap so the contact lasts.
        /// </summary>
        internal void SolvePosition()
        {
            Body a = FixtureA.Body, b = FixtureB.Body;
            float mass = a.InvMass + b.InvMass;
            Update();
            if (mass == 0)
            {
                return;
            }
            float c = MathHelper.Clamp(Settings.Baumgarte * (Separation + Settings.LinearSlop), -Settings.MaxLinearCorrection, 0);
            Vector2 p = -c / mass * Normal;
            a.Move(-a.InvMass * p);
            b.Move(b.InvMass * p);
        }
    }
}
