/*
 * Attaches a circle fixture to a character's torso body, sized and offset by the character's
 * scale. Its collision handlers keep the character's shared contact list in step with what the
 * circle touches. Draw renders a magenta sphere model at the circle's place, following the torso's
 * rotation and the character's position.
 */
using Microsoft.Xna.Framework;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.Episode1.Components.Physics
{
    public class BoundingSphere
    {
        public float R;
        public Vector2 Offset;
        public Matrix World;
        public PlayableCharacter Character;
        public Fixture Fix;

        /// <summary>
        /// Offset and R are given unscaled, e.g. R 0.5 with Scale 2 gives a radius of 1; data
        /// becomes the fixture's user data.
        /// </summary>
        public BoundingSphere(PlayableCharacter Player, Vector2 Offset, float R, float Density, object data)
        {
            Character = Player;
            this.Offset = Offset * Player.CharPhysx.Scale;
            this.R = R * Player.CharPhysx.Scale;
            Fix = FixtureFactory.AttachCircle(this.R, Density, Player.CharPhysx.Torso, this.Offset, data);
            Fix.Friction = 0.1f;
            Fix.OnCollision += new OnCollisionEventHandler(BoundingSphereOnCollision);
            Fix.OnSeparation += new OnSeparationEventHandler(BoundingSphereOnSeparation);
            // Scales the sphere model to the diameter 2R and moves it to the offset, in
            // torso-local space.
            World = Matrix.CreateScale(this.R * 2) * Matrix.CreateTranslation(this.Offset.X, this.Offset.Y, 0);
        }

        public bool BoundingSphereOnCollision(Fixture f1, Fixture f2, Contact contact)
        {
            // A fixture with user data counts only when that data is the string "head"; a fixture
            // without user data always counts. Returning true lets the contact go ahead.
            if (f2.UserData != null)
            {
                if (f2.UserData as string == "head")
                {
                    Character.contacts.Add(contact);
                }
            }
            else
            {
                Character.contacts.Add(contact);
            }
            return true;
        }

        public void BoundingSphereOnSeparation(Fixture f1, Fixture f2)
        {
            // Removes the first contact that pairs the two fixtures in either order; the break is
            // needed because the list must not change while it is still being enumerated.
            foreach (Contact c in Character.contacts)
            {
                if ((c.FixtureA == f1 && c.FixtureB == f2) || (c.FixtureA == f2 && c.FixtureB == f1))
                {
                    Character.contacts.Remove(c);
                    break;
                }
            }
        }

        public void Draw()
        {
            // Applied in this order, the offset turns with the torso about the character position.
            Matrix worldMatrix = World * Matrix.CreateRotationZ(Character.CharPhysx.Torso.Rotation) * Matrix.CreateTranslation(new Vector3(Character.Position, 0));
            foreach (ModelMesh mesh in Character.CharPhysx.SphereModel.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.DiffuseColor = new Vector3(1f, 0f, 1f);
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
