/*
 * Builds a driven wheel for a character: a separate dynamic body with a circle fixture, pinned to
 * the torso by a motor-driven revolute joint at the scaled offset. Its collision handlers record
 * contacts both in the character's shared list and in this wheel's own Contacts list, so callers
 * can tell when this wheel in particular is touching something. The motor speed starts at zero and
 * is not changed here. Draw renders a yellow sphere at the wheel's place, spinning with the wheel
 * body.
 */
using Microsoft.Xna.Framework;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using System.Collections.Generic;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.Episode1.Components.Physics
{
    public class MotorSphere
    {
        public float R;
        public Vector2 Offset;
        public Matrix World;
        public PlayableCharacter Character;
        public Fixture Fix;
        /// <summary>
        /// Contacts touching this wheel only, filled and emptied together with the character's
        /// list.
        /// </summary>
        public List<Contact> Contacts = new List<Contact>();
        public Body MotorWheel;
        public RevoluteJoint Motor;

        public MotorSphere(PlayableCharacter Character, Vector2 Offset, float R, float Density)
        {
            this.Character = Character;

            this.Offset = Offset * Character.CharPhysx.Scale;
            this.R = R * Character.CharPhysx.Scale;

            // The body's user data points back to the character, so handlers can find the
            // character from a wheel body.
            MotorWheel = new Body(Character.game.PhysicsWorld);
            MotorWheel.BodyType = BodyType.Dynamic;
            MotorWheel.Position = Character.CharPhysx.GetPosition() + this.Offset;
            MotorWheel.UserData = Character;

            Fix = FixtureFactory.AttachCircle(this.R, Density, MotorWheel, Vector2.Zero);
            // Friction 0.9, against 0.1 on the bounding spheres, lets the wheel grip what it rolls
            // on.
            Fix.Friction = 0.9f;
            Fix.OnCollision += new OnCollisionEventHandler(MotorSphereOnCollision);
            Fix.OnSeparation += new OnSeparationEventHandler(MotorSphereOnSeparation);
            

            // The anchor is the wheel's centre on the wheel and the offset on the torso, so the
            // joint sits at the wheel's centre; CollideConnected false stops the wheel from
            // colliding with the torso.
            Motor = new RevoluteJoint(MotorWheel, Character.CharPhysx.Torso, Vector2.Zero, this.Offset);
            Motor.CollideConnected = false;
            Motor.MotorEnabled = true;
            // Caps the torque the motor may use to reach MotorSpeed.
            Motor.MaxMotorTorque = 1000;
            Motor.MotorSpeed = 0;

            this.Character.game.PhysicsWorld.AddJoint(Motor);
            World = Matrix.CreateScale(this.R * 2) * Matrix.CreateTranslation(this.Offset.X, this.Offset.Y, 0);
        }

        public bool MotorSphereOnCollision(Fixture f1, Fixture f2, Contact contact)
        {
            // A fixture with user data counts only if that data is "head". Otherwise, a body whose
            // user data is not the string "respawn" counts, including non-string data such as
            // another character, because the cast then gives null. With no user data on either,
            // the contact always counts.
            if (f2.UserData != null)
            {
                if (f2.UserData as string == "head")
                {
                    Character.contacts.Add(contact);
                    Contacts.Add(contact);
                }
            }
            else if(f2.Body.UserData != null)
            {
                if (f2.Body.UserData as string != "respawn")
                {
                    Character.contacts.Add(contact);
                    Contacts.Add(contact);
                }
            }
            else
            {
                Character.contacts.Add(contact);
                Contacts.Add(contact);
            }
            return true;
        }

        public void MotorSphereOnSeparation(Fixture f1, Fixture f2)
        {
            // Each list loses at most one matching contact, and the break keeps the loop from
            // going on after the list has changed.
            foreach (Contact c in Character.contacts)
            {
                if ((c.FixtureA == f1 && c.FixtureB == f2) || (c.FixtureA == f2 && c.FixtureB == f1))
                {
                    Character.contacts.Remove(c);
                    break;
                }
            }

            foreach (Contact c in Contacts)
            {
                if ((c.FixtureA == f1 && c.FixtureB == f2) || (c.FixtureA == f2 && c.FixtureB == f1))
                {
                    Contacts.Remove(c);
                    break;
                }
            }
        }

        public void Draw()
        {
            // The wheel's own rotation comes first, so the sphere spins about its centre before
            // being offset; the torso's rotation is not applied.
            Matrix worldMatrix = Matrix.CreateRotationZ(MotorWheel.Rotation)  * World * Matrix.CreateTranslation(new Vector3(Character.Position, 0));
            foreach (ModelMesh mesh in Character.CharPhysx.SphereModel.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.DiffuseColor = new Vector3(1f, 1f, 0f);
                    effect.EnableDefaultLighting();
                    effect.PreferPerPixelLighting = true;
                    effect.World = worldMatrix;
                    effect.View = Character.game.ViewMatrix;
                    effect.Projection = Character.game.ProjectionMatrix;
                }
                mesh.Draw();
            }
        }
    }
}
