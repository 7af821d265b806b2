// Stand-in for Farseer Physics (XNA): a pin joint with a motor.
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics.Joints
{
    /// <summary>
    /// Holds LocalAnchorA of BodyA on LocalAnchorB of BodyB; the motor turns B against A
    /// at MotorSpeed (radians per second, counter-clockwise), with at most MaxMotorTorque.
    /// </summary>
    public class RevoluteJoint
    {
        public Body BodyA { get; private set; }
        public Body BodyB { get; private set; }
        public Vector2 LocalAnchorA;
        public Vector2 LocalAnchorB;
        public bool CollideConnected;
        public bool MotorEnabled;
        public float MaxMotorTorque;
        /// <summary>
        /// Farseer's angle limits for this joint have no counterpart in this stub.
        /// </summary>
        public float MotorSpeed;

        Vector2 rA, rB;
        float motorImpulse, maxImpulse;

        public RevoluteJoint(Body bodyA, Body bodyB, Vector2 localAnchorA, Vector2 localAnchorB)
        {
            BodyA = bodyA;
            BodyB = bodyB;
            LocalAnchorA = localAnchorA;
            LocalAnchorB = localAnchorB;
        }

        internal bool Active
        {
            get { return BodyA.Enabled && BodyB.Enabled; }
        }

        void Arms()
        {
            rA = World.Rotate(LocalAnchorA - BodyA.LocalCenter, BodyA.Rotation);
            rB = World.Rotate(LocalAnchorB - BodyB.LocalCenter, BodyB.Rotation);
        }

        internal void PrepareVelocity(float dt)
        {
            Arms();
            // The motor impulse restarts from zero each step rather than being warm-started as in
            // Farseer.
            motorImpulse = 0;
            maxImpulse = MaxMotorTorque * dt;
        }

        internal void SolveVelocity()
        {
            Body a = BodyA, b = BodyB;
            float iSum = a.InvI + b.InvI;
            if (MotorEnabled && iSum > 0)
            {
                float old = motorImpulse;
                motorImpulse = MathHelper.Clamp(old - (b.AngularVelocity - a.AngularVelocity - MotorSpeed) / iSum, -maxImpulse, maxImpulse);
                a.AngularVelocity -= a.InvI * (motorImpulse - old);
                b.AngularVelocity += b.InvI * (motorImpulse - old);
            }

            Vector2 cdot = b.LinearVelocity + World.Cross(b.AngularVelocity, rB) - a.LinearVelocity - World.Cross(a.AngularVelocity, rA);
            float m = a.InvMass + b.InvMass;
            float k11 = m + a.InvI * rA.Y * rA.Y + b.InvI * rB.Y * rB.Y;
            float k12 = -a.InvI * rA.X * rA.Y - b.InvI * rB.X * rB.Y;
            float k22 = m + a.InvI * rA.X * rA.X + b.InvI * rB.X * rB.X;
            float det = k11 * k22 - k12 * k12;
            if (det == 0)
            {
                return;
            }
            Vector2 p = -new Vector2(k22 * cdot.X - k12 * cdot.Y, k11 * cdot.Y - k12 * cdot.X) / det;
            a.LinearVelocity -= a.InvMass * p;
            a.AngularVelocity -= a.InvI * World.Cross(rA, p);
            b.LinearVelocity += b.InvMass * p;
            b.AngularVelocity += b.InvI * World.Cross(rB, p);
        }

        /// <summary>
        /// Moves both bodies (by their masses) so that the anchors meet again.
        /// </summary>
        internal void SolvePosition()
        {
            float m = BodyA.InvMass + BodyB.InvMass;
            if (m == 0)
            {
                return;
            }
            // Only the bodies' positions are shifted, in proportion to inverse mass, whereas
            // Farseer's position solver also turns them using their inertia.
            Arms();
            Vector2 c = BodyB.Center + rB - BodyA.Center - rA;
            float length = c.Length();
            if (length > Settings.MaxLinearCorrection)
            {
                c *= Settings.MaxLinearCorrection / length;
            }
            BodyA.Move(BodyA.InvMass / m * c);
            BodyB.Move(-BodyB.InvMass / m * c);
        }
    }
}
