/*
 * Attaches a small circular physics sensor, created with the user data "fist", to one bone of a
 * character's animated skeleton and turns its contacts into punches. Update moves the sensor to
 * the bone's world X and Y each frame, and Draw shows a red sphere there. The collision handler
 * chooses between a blocked punch and a full hit; a full hit knocks the target back, stuns it and
 * resets its state. The sensor starts disabled and disables itself after any character contact it
 * does not ignore, so each punch needs it enabled again from outside.
 */
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;
using BrariTro.Episode1.Primitives3D;
using BrariTro.Episode1.Controller;
using BrariTro.Episode1.Levels;

namespace BrariTro.Episode1.Components.Physics
{
    public class CharacterSensor
    {
        public Body Sensor;
        /// <summary>
        /// Used only when the body is created; changing it later does not resize the sensor.
        /// </summary>
        public float Radius = 0.05f;
        public int BoneIndex;
        public PlayableCharacter Character;
        public CharacterPhysics Physx;
        public Matrix World;

        public SpherePrimitive spherePrimitive;

        public CharacterSensor(CharacterPhysics physx, string bone)
        {
            Physx = physx;
            Character = Physx.Player;
            BoneIndex = Character.AnimPlayer.AnimData.skinningData.BoneIndices[bone];
            Sensor = FarseerPhysics.Factories
                .BodyFactory.CreateCircle(
                Character.game.PhysicsWorld, Radius, 1, "fist");

            Sensor.IsSensor = true;
            Sensor.OnCollision += SensorOnCollision;
            Sensor.OnSeparation += SensorOnSeparation;
            // The fist ignores its owner's torso and motor wheel so it cannot hit its own
            // character.
            Sensor.IgnoreCollisionWith(Physx.Torso);
            Sensor.IgnoreCollisionWith(Physx.Motor.MotorWheel);

            // The debug sphere has its own fixed size and does not follow Radius.
            spherePrimitive = new SpherePrimitive(Character.GraphicsDevice, 0.7f, 12);
            Sensor.Enabled = false;
        }

        public void Update()
        {
            // The bone's model-space transform times CharacterMatrix gives its world transform;
            // only X and Y go to the 2D physics world, with the angle fixed at 0.
            World = Character.AnimPlayer.GetWorldTransforms()[BoneIndex]
                * Character.CharacterMatrix;
            Vector3 translation = World.Translation;
            Sensor.SetTransform(new Vector2(translation.X, translation.Y), 0);

        }

        public void Draw()
        {
            spherePrimitive.Draw(World, Character.game.ViewMatrix,
                Character.game.ProjectionMatrix, Color.Red);
        }


        /// <summary>
        /// Returning false makes Farseer ignore this contact; returning true accepts it.
        /// </summary>
        public bool SensorOnCollision(Fixture f1, Fixture f2, Contact contact)
        {
            PlayableCharacter hitted = f2.Body.UserData as PlayableCharacter;
            if (hitted != null)
            {
                // A grounded attacker that is neither ducking nor jumping passes over the head
                // fixture of a grounded, ducking target: the contact is ignored and the sensor
                // stays enabled.
                if (hitted.Actions.Status.Movement == MovementStatus.Duck && !hitted.Actions.Status.Flying
                    && f2.UserData != null && Character.Actions.Status.Movement != MovementStatus.Duck &&
                    Character.Actions.Status.Movement != MovementStatus.Jump && !Character.Actions.Status.Flying
                    && f2.UserData.ToString() == "head")
                {
                    return false;
                }
                // Disabled before reacting, so one swing counts as one hit.
                Sensor.Enabled = false;
                // A block holds only when the target is blocking, faces the opposite direction and
                // both fighters duck or neither does; e.g. a standing attacker against a ducking
                // blocker falls through to a full hit.
                if (hitted.Actions.Status.Blocking && hitted.Direction == -Character.Direction
                    && ((!(Character.Actions.Status.Movement == MovementStatus.Duck) &&
                        !(hitted.Actions.Status.Movement == MovementStatus.Duck))
                        || (Character.Actions.Status.Movement == MovementStatus.Duck &&
                        hitted.Actions.Status.Movement == MovementStatus.Duck)))
                {
                    // SuperPunch breaks the block with the same knock-down as a full hit but a
                    // smaller impulse (0.2 sideways, 0.15 up).
                    if (Character.Actions.Status.PowerUpEffect == PowerUpType.SuperPunch)
                    {
                        f2.Body.FixedRotation = false;
                        Character.CharPhysx.Torso.ResetDynamics();
                        hitted.CharPhysx.Motor.MotorWheel.FixedRotation = false;
                        hitted.Actions.Status.Stunned = true;
                        hitted.Actions.Status.ResetStunnedTime();
                        hitted.LastContactWith = Character;
                        // The impulse is applied at the fist's position, so it can also turn the
                        // body, whose rotation was unlocked just above.
                        f2.Body.ApplyLinearImpulse(new Vector2(Character.Direction * -0.2f, 0.15f)
                            , Sensor.Position);
                        hitted.contacts.Clear();
                        hitted.CharPhysx.RFist.Sensor.Enabled = false;
                        hitted.CharPhysx.LFist.Sensor.Enabled = false;
                        hitted.CharPhysx.MotorStop();
                        hitted.CharPhysx.StandUp();
                        hitted.Actions.Status.Movement = MovementStatus.Still;
                        hitted.AnimPlayer.StopAllTakes();
                        hitted.AnimPlayer.StartTake("Get_Hit_Bottom");
                        Character.game.SoundPlayer.PlaySoundEffect("Punch", Character.CharPhysx.GetPosition());



                    }
                    else
                    {
                        // An ordinary blocked punch only pushes the target (0.1 sideways, 0.15 up)
                        // without stunning it.
                        f2.Body.ApplyLinearImpulse(new Vector2(Character.Direction * -0.1f, 0.15f),
                        Sensor.Position);

                    }

                }
                else
                {
                    f2.Body.FixedRotation = false;
                    Character.CharPhysx.Torso.ResetDynamics();
                    hitted.CharPhysx.Motor.MotorWheel.FixedRotation = false;
                    hitted.Actions.Status.Stunned = true;
                    hitted.Actions.Status.ResetStunnedTime();
                    hitted.LastContactWith = Character;



                    // Full-hit impulse: 0.3 sideways with SuperPunch, 0.2 without, both 0.3 up,
                    // with the sideways sign taken from the attacker's Direction.
                    if (Character.Actions.Status.PowerUpEffect == PowerUpType.SuperPunch)
                    {
                        f2.Body.ApplyLinearImpulse(new Vector2(Character.Direction * -0.3f, 0.3f)
                            , Sensor.Position);
                    }
                    else
                    {
                        f2.Body.ApplyLinearImpulse(new Vector2(Character.Direction * -0.2f, 0.3f)
                            , Sensor.Position);
                    }

                    // Clearing contacts and disabling both fists stops a punch the target had
                    // under way from landing while it is stunned.
                    hitted.contacts.Clear();
                    hitted.Actions.Status.Movement = MovementStatus.Still;
                    hitted.CharPhysx.RFist.Sensor.Enabled = false;
                    hitted.CharPhysx.LFist.Sensor.Enabled = false;
                    hitted.CharPhysx.MotorStop();
                    hitted.CharPhysx.StandUp();
                    hitted.AnimPlayer.StopAllTakes();
                    hitted.AnimPlayer.StartTake("Get_Hit_Bottom");
                    Character.game.SoundPlayer.PlaySoundEffect("Punch", Character.CharPhysx.GetPosition());

                }

            }
            // FireGavePunch fires for every accepted contact, even when the other body is not a
            // character and hitted is null; only a character also gets FireGotPunch.
            Character.FireGavePunch(hitted);
            if (hitted != null)
                hitted.FireGotPunch(Character);
            return true;
        }


        public void SensorOnSeparation(Fixture f1, Fixture f2)
        {
        }
    }
}
