using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework.Graphics;
namespace BrariTro.Episode1.Components.Physics
{
    public class CharacterPhysics
    {
        #region Public fields
        /// <summary>
        /// The player that his Physics is controlled by this Class.
        /// </summary>
        public PlayableCharacter Player;

        /// <summary>
        /// The main body that represent Character Movemnet
        /// </summary>
        public Body Torso;

        /// <summary>
        /// The Sensor in Character's right hand
        /// </summary>
        public CharacterSensor RFist;

        /// <summary>
        /// The Sensor in Character's left hand
        /// </summary>
        public CharacterSensor LFist;

        /// <summary>
        /// The Spheres that characterize Character
        /// </summary>
        public BoundingSphere[] BoundingSpheres;

        /// <summary>
        /// The Wheel that supports Character
        /// </summary>
        public MotorSphere Motor;

        /// <summary>
        /// The Model of a Bounding Sphere
        /// </summary>
        public Model SphereModel;

        /// <summary>
        /// DrawOffset
        /// </summary>
        public Matrix DrawOffset;

        #endregion

        #region Public Get/Set properties
        /// <summary>
        /// Scale of Character
        /// </summary>
        public float Scale = 1.0f;

        /// <summary>
        /// Current motor speed
        /// </summary>
        public float MotorSpeed = 6f;

        /// <summary>
        /// Normal motor speed
        /// </summary>
        public float NormalMotorSpeed = 6f;

        /// <summary>
        /// Slow motor speed
        /// </summary>
        public float SlowMotorSpeed = 3f;

        /// <summary>
        /// Fast motor speed
        /// </summary>
        public float FastMotorSpeed = 12f;

        /// <summary>
        /// Maximum air strafe speed
        /// </summary>
        public float MaximumAirStrafeSpeed = 0.5f;

        /// <summary>
        /// Air Strafe speed
        /// </summary>
        public float AirStrafeSpeed = 0.2f;
        #endregion

        #region Public methods

        /// <summary>
        /// Constructor of CharacterPhysics. Links with the character he information it will need
        /// </summary>
        /// <param name="Player">Character that owns these information</param>
        public CharacterPhysics(PlayableCharacter Player)
        {
            this.Player = Player;

            // Uses Scale as it is at construction, 1.0. Changing Scale later does not move this
            // offset.
            DrawOffset = Matrix.CreateTranslation(0, -0.1f * Scale, 0);
            // Only the torso exists after construction; the spheres, motor and fists exist only
            // after Init. Duck, Move, Update, Draw and the ref SetPosition all need Init first.
            Torso = new Body(Player.game.PhysicsWorld);
            Torso.BodyType = BodyType.Dynamic;
            Torso.Position = new Vector2(0, 0);
            // Fixed rotation keeps the torso upright. UserData lets contact handling get from a
            // body back to its character.
            Torso.FixedRotation = true;
            Torso.UserData = Player;
        }

        /// <summary>
        /// Initializes all variables with a body interact with the world.
        /// This method does the connections bettwen all body components of Character
        /// </summary>
        public void Init()
        {
            BoundingSpheres = new BoundingSphere[2];
            // Head at +0.28 with radius 0.1, body at 0 with radius 0.18, wheel at -0.3 with radius
            // 0.19. The shape spans from +0.38 down to -0.49.
            BoundingSpheres[0] = new BoundingSphere(Player, new Vector2(0f, 0.28f), 0.1f, 1.0f, "head");
            BoundingSpheres[1] = new BoundingSphere(Player, new Vector2(0f, 0f), 0.18f, 1.0f, null);

            Motor = new MotorSphere(Player, new Vector2(0f, -0.3f), 0.19f, 1.0f);

            RFist = new CharacterSensor(this, "Hand_R_0");
            LFist = new CharacterSensor(this, "Hand_L_0");
        }

        /// <summary>
        /// Duck rules. Bring down the character by replacing Wheel and Torso in Y axis.
        /// </summary>
        public void Duck()
        {
            // Raises the wheel anchor from -0.3 to -0.11. The offset, the joint anchor and the
            // draw matrix must change together.
            Motor.Offset = new Vector2(0f, -0.11f);
            Motor.Motor.LocalAnchorB = Motor.Offset;
            Motor.World = Matrix.CreateScale(Motor.R * 2f) * Matrix.CreateTranslation(Motor.Offset.X, Motor.Offset.Y, 0);
            // Both bodies are woken so the moved anchor takes effect at once, even if they were
            // asleep.
            Motor.MotorWheel.Awake = true;
            Torso.Awake = true;
        }

        /// <summary>
        /// Stand Up rules.Bring up the character at its "normal" position.
        /// </summary>
        public void StandUp()
        {
            // Must match the wheel offset used in Init.
            Motor.Offset = new Vector2(0f, -0.3f);
            Motor.Motor.LocalAnchorB = Motor.Offset;
            Motor.World = Matrix.CreateScale(Motor.R * 2f) * Matrix.CreateTranslation(Motor.Offset.X, Motor.Offset.Y, 0);
            Motor.MotorWheel.Awake = true;
            Torso.Awake = true;
        }

        /// <summary>
        /// Apply little vertical impulse
        /// </summary>
        public void TinyJump()
        {
            // Clears vertical speed on both bodies first, so the hop is the same whether the
            // character is rising or falling. Jump and SuperJump add to the current speed instead.
            Torso.LinearVelocity = new Vector2(Torso.LinearVelocity.X, 0);
            Motor.MotorWheel.LinearVelocity = new Vector2(Motor.MotorWheel.LinearVelocity.X, 0);
            Torso.ApplyLinearImpulse(new Vector2(0f, 0.45f));
        }

        /// <summary>
        /// Apply normal vertical impulse
        /// </summary>
        public void Jump()
        {
            Torso.ApplyLinearImpulse(new Vector2(0f, 1.5f));
        }

        /// <summary>
        /// Apply big vertical impulse
        /// </summary>
        public void SuperJump()
        {
            Torso.ApplyLinearImpulse(new Vector2(0f, 2.5f));
        }

        /// <summary>
        /// Move left character
        /// </summary>
        public void MoveLeft()
        {
            // Any wheel contact counts as grounded and drives the motor; otherwise the character
            // steers in the air.
            if (Motor.Contacts.Count > 0)
            {
                // Direction is 1 when facing left and -1 when facing right.
                Player.Direction = 1;
                MotorMoveLeft();
            }
            else
                AirMovementLeft();
        }

        /// <summary>
        /// Move left Character (in the air)
        /// </summary>
        public void AirMovementLeft()
        {
            // Stops the wheel so it does not keep spinning in the air.
            MotorStop();
            Player.Direction = 1;
            // Adds an impulse, not a speed, and only while horizontal speed is under the cap.
            // Speed can therefore pass the cap by up to one push.
            if (Motor.Contacts.Count == 0 && Torso.LinearVelocity.X > -MaximumAirStrafeSpeed)
                Torso.ApplyLinearImpulse(new Vector2(-AirStrafeSpeed, 0f));
        }

        /// <summary>
        /// Move right character
        /// </summary>
        public void MoveRight()
        {
            if (Motor.Contacts.Count > 0)
            {
                Player.Direction = -1;
                MotorMoveRight();
            }
            else
                AirMovementRight();
        }

        /// <summary>
        /// Move right Character (in the air)
        /// </summary>
        public void AirMovementRight()
        {
            MotorStop();
            Player.Direction = -1;
            if (Motor.Contacts.Count == 0 && Torso.LinearVelocity.X < MaximumAirStrafeSpeed)
                Torso.ApplyLinearImpulse(new Vector2(AirStrafeSpeed, 0f));
        }

        /// <summary>
        /// Set character to normal motor speed
        /// </summary>
        public void SetNormalSpeed()
        {
            // Takes effect only at the next MotorMoveLeft or MotorMoveRight, which copy MotorSpeed
            // into the joint.
            MotorSpeed = NormalMotorSpeed;
        }

        /// <summary>
        /// Set character to slow motor speed
        /// </summary>
        public void SetSlowSpeed()
        {
            MotorSpeed = SlowMotorSpeed;
        }

        /// <summary>
        /// Set character to fast motor speed
        /// </summary>
        public void SetFastSpeed()
        {
            MotorSpeed = FastMotorSpeed;
        }

        /// <summary>
        /// Orientate motor to move left
        /// </summary>
        public void MotorMoveLeft()
        {
            // A negative joint speed moves the character left.
            Motor.Motor.MotorSpeed = -MotorSpeed;
        }

        /// <summary>
        /// Orientate motor to move right
        /// </summary>
        public void MotorMoveRight()
        {
            Motor.Motor.MotorSpeed = MotorSpeed;
        }

        /// <summary>
        /// Stop wheel
        /// </summary>
        public void MotorStop()
        {
            Motor.Motor.MotorSpeed = 0;
        }

        /// <summary>
        /// Update Fist's sensors
        /// </summary>
        public void Update()
        {
            RFist.Update();
            LFist.Update();
        }

        /// <summary>
        /// Set Character's position
        /// </summary>
        /// <param name="Position">Position of Character</param>
        /// <param name="Angle">Angle of rotation</param>
        public void SetPosition(Vector2 Position, float Angle)
        {
            // Teleports both bodies to the same point and clears rotation and velocity. Motor may
            // be null here, so this can run before Init.
            Torso.Rotation = 0;
            Torso.FixedRotation = true;
            Torso.ResetDynamics();
            Torso.SetTransformIgnoreContacts(ref Position, Angle);
            Torso.Awake = true;

            if (Motor != null)
            {
                Motor.MotorWheel.ResetDynamics();
                Motor.MotorWheel.SetTransformIgnoreContacts(ref Position, Angle);
                Motor.MotorWheel.Awake = true;
            }
        }

        /// <summary>
        /// Keeps velocity and rotation. Motor must exist, so Init has to have run.
        /// </summary>
        public void SetPosition(ref Vector2 position)
        {
            Torso.SetTransformIgnoreContacts(ref position, Torso.Rotation);
            Motor.MotorWheel.SetTransformIgnoreContacts(ref position, Torso.Rotation);
        }
        /// <summary>
        /// Get position of character
        /// </summary>
        /// <returns>Position of character</returns>
        public Vector2 GetPosition()
        {
            return Torso.Position;
        }

        /// <summary>
        /// Draw Character
        /// </summary>
        public void Draw()
        {
            // The spheres are drawn additively. Opaque blending and default depth are restored
            // before the fists are drawn.
            Player.game.GraphicsDevice.BlendState = BlendState.Additive;
            for (int i = 0; i < BoundingSpheres.Length; i++)
            {
                BoundingSpheres[i].Draw();
            }
            Motor.Draw();
            Player.game.GraphicsDevice.BlendState = BlendState.Opaque;
            Player.game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            RFist.Draw();
            LFist.Draw();
        }

        #endregion
    }
}
