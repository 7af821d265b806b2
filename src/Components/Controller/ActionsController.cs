/*
 * Turns a player's per-frame button bits into character physics calls and animation takes, and
 * runs timed power-ups on the same character. VirtualGamepadState packs the buttons into one byte
 * through a BitArray. Each Update, ActionsController reads the player's current state and lets the
 * control-switch power-up swap directions in a private copy. It then runs power-ups, followed by
 * idle, duck, movement, jump, block and attack processing, in that order. Flags and timers live in
 * one shared ActionsStatus, so each step sees what earlier steps changed that frame. While
 * stunned, the input steps are skipped and only a recovery countdown runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using ExternalClasses;
using ExternalClasses.Animations;

using Microsoft.Xna.Framework.Input.Touch;
using FarseerPhysics.Collision.Shapes;
using Microsoft.Xna.Framework.Graphics;

using FarseerPhysics.Dynamics.Contacts;
using BrariTro.Episode1.Components;
using BrariTro.Episode1.Components.Particles.ParticleSystems;
using BrariTro.Episode1.Components.Particles;
using BrariTro.Episode1.Controller.Net;
using System.Collections;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework.Input;
using BrariTro.Episode1.Levels;


namespace BrariTro.Episode1.Controller
{
    /// <summary>
    /// Button set backed by a BitArray. The struct holds only a reference to the array, so a plain
    /// struct copy shares the same bits, and Copy is needed for independent storage.
    /// </summary>
    public struct VirtualGamepadState
    {
        private BitArray states;

        /// <summary>
        /// All buttons released: one zero byte gives eight false bits. A new BitArray is built on
        /// every get, so callers can change the result freely.
        /// </summary>
        public static VirtualGamepadState Default
        {
            get
            {
                byte[] bytes = new byte[1] { 0 };
                return new VirtualGamepadState(bytes);
            }
        }

        /// <summary>
        /// BitArray takes bits from each byte least-significant bit first, so a one-byte array
        /// yields indices 0 to 7, with index 0 being the lowest bit.
        /// </summary>
        public VirtualGamepadState(byte[] state)
        {
            states = new BitArray(state);
        }

        /// <summary>
        /// Inverse of the constructor: packs the bits back into a single byte, index 0 into the
        /// lowest bit. For example, bits 0 and 2 set give 5.
        /// </summary>
        public byte ConvertToByte()
        {
            byte[] buffer = new byte[1];
            states.CopyTo(buffer, 0);
            return buffer[0];
        }


        public VirtualGamepadState Copy()
        {
            VirtualGamepadState state = VirtualGamepadState.Default;
            // BitArray.Or changes the fresh default array in place and returns it, so the result
            // has this state's bits but shares no storage with it. Or needs both arrays to be the
            // same length, which holds for states built from a single byte.
            state.states = state.states.Or(states);
            return state;
        }

        /// <summary>
        /// Direct access to one button's bit; an index outside the array's length throws, as
        /// BitArray does.
        /// </summary>
        public bool this[int index]
        {
            get
            {
                return states[index];
            }
            set
            {
                states[index] = value;
            }
        }

        public ButtonState Up
        {
            get
            {
                return GetButtonSate(ControllerState.UP);
            }
        }

        public ButtonState Left
        {
            get
            {
                return GetButtonSate(ControllerState.LEFT);
            }
        }

        public ButtonState Down
        {
            get
            {
                return GetButtonSate(ControllerState.DOWN);
            }
        }

        public ButtonState Right
        {
            get
            {
                return GetButtonSate(ControllerState.RIGHT);
            }
        }

        public ButtonState Attack
        {
            get
            {
                return GetButtonSate(ControllerState.ATTACK);
            }
        }

        public ButtonState Defence
        {
            get
            {
                return GetButtonSate(ControllerState.DEFENCE);
            }
        }


        /// <summary>
        /// Maps a set bit to Pressed and a clear bit to Released, so callers can use XNA
        /// ButtonState comparisons.
        /// </summary>
        public ButtonState GetButtonSate(int button)
        {
            if (!states[button]) return ButtonState.Released;

            return ButtonState.Pressed;
        }

    }



    /// <summary>
    /// Controller for actions of character.
    /// It controls movement and animation.
    /// </summary>
    public class ActionsController : IActionsController
    {
        public PlayableCharacter Character;
        
        GameBrariTro game;
        MultiAnimationPlayer AnimationPlayer;

        APlayer player;
        /// <summary>
        /// Input used by the character processors this frame. It is normally the player's state as
        /// read, but it is replaced by a direction-swapped copy while ControlSwitch is active.
        /// </summary>
        VirtualGamepadState inputState;

        /// <summary>
        /// Shared state read and written by every Process method; partly reset on respawn.
        /// </summary>
        public ActionsStatus Status { get; private set; }

        /// <summary>
        /// Duration in seconds given to each newly applied power-up. Status.PowerUpTime is the
        /// running countdown that starts from it.
        /// </summary>
        public double PowerUpTime { get; set; }

        #region init

        public ActionsController(PlayableCharacter character, APlayer player)
        {
            Character = character;
            // Subscribing here ties the reset of stun and power-up state to every respawn of this
            // character.
            Character.Respawned += new Action<PlayableCharacter>(Character_Respawned);
            AnimationPlayer = Character.AnimPlayer;
            this.player = player;            
            this.game = character.game;
            Status = new ActionsStatus();

            // Default power-up length of 11 seconds.
            this.PowerUpTime = 11;
        }

        /// <summary>
        /// Brings the controller back to a neutral standing state on respawn. Effects are removed,
        /// stun is cancelled, the hit animation is swapped for Idle, and the current power-up type
        /// is cleared.
        /// </summary>
        void Character_Respawned(PlayableCharacter pChar)
        {
            ResetEffects();
            // reset stunned state
            Status.Stunned = false;
            Status.Movement = MovementStatus.Still;
            Status.StunnedTime = 0;
            pChar.AnimPlayer.StopTake("Get_Hit_Bottom");
            pChar.AnimPlayer.StartTake("Idle");
            Status.PowerUpEffect = PowerUpType.None;


        }
       

        #endregion

        #region general
        /// <summary>
        /// On each frame update state struct and call methods for processing
        /// inputs.
        /// </summary>
        /// <param name="time"></param>
        public void Update(GameTime time)
        {

            // Power-up countdown. At 60 frames per second each frame subtracts about 0.0167, so an
            // 11-second power-up ends after roughly 660 frames.
            if (Status.PowerUpTime > 0)
            {
                Status.PowerUpTime -= time.ElapsedGameTime.TotalSeconds;
            }

            // Only a strictly negative value ends the effect. ResetEffects sets the timer back to
            // 0, so this fires once per expiry.
            if (Status.PowerUpTime < 0)
            {
                ResetEffects();
                Status.PowerUpEffect = PowerUpType.None;

            }

            // Fresh snapshot each frame. ProcessControlSwitch may overwrite it, which is why that
            // method runs before the other processors.
            inputState = player.ControllerStateActual;

            ProcessControlSwitch();
            ProcessSuperSpeed();
            ProcessSlowSpeed();
            ProcessSuperJump();
            ProcessInvisibility();
            ProcessSuperPunch();

            // A power-up requested by SetPowerUp is consumed this frame, even if no processor
            // matched its type.
            Status.NewPowerUp = false;

            // if not stunned process as normal
            if (!Status.Stunned)
            {
                // Order matters here. Duck runs before movement, so a held DOWN sets Duck and
                // clears Moving; movement then only turns the character instead of starting or
                // continuing a run.
                ProcessIdle(time);
                ProcessDuck(time);
                ProcessMovement(time);
                ProcessJump(time);
                ProcessBlock(time);
                ProcessAttack(time);
            }
            else // otherwise run recovery from stunned state
            {
                // reset moving because during stunning it is not reset
                if (Status.Movement == MovementStatus.Normal ||
                    Status.Movement == MovementStatus.Fast ||
                    Status.Movement == MovementStatus.Slow)
                {
                    // Stun skips ProcessMovement, so the run and walk takes and the Moving flag
                    // are cleared here instead.
                    AnimationPlayer.StopTake("Run");
                    AnimationPlayer.StopTake("Walk");
                    Status.Moving = false;
                }
                Status.Movement = MovementStatus.Still;

                if (Status.StunnedTime > 0)
                {
                    // wait stunned state until it touches the zem
                    if (Character.contacts.Count > 0)
                    {
                        // The countdown only advances while the character touches something.
                        Status.StunnedTime -= time.ElapsedGameTime.TotalSeconds;
                    }
                    else
                    {
                        // Any frame without contacts restarts the full 1.5-second wait, so
                        // recovery needs 1.5 seconds of unbroken contact.
                        Status.ResetStunnedTime();
                    }
                }

                // end stunned state
                if (Status.StunnedTime < 0)
                {
                    // Recovery makes the torso upright and rotation-locked again, resets its
                    // motion, stands the body up and wakes it, and clears the last contact before
                    // the idle animation resumes.
                    Status.StunnedTime = 0;
                    Status.Stunned = false;
                    Character.CharPhysx.Torso.Rotation = 0;
                    Character.CharPhysx.Torso.FixedRotation = true;
                    Character.CharPhysx.Torso.ResetDynamics();
                    Character.CharPhysx.StandUp();
                    Character.LastContactWith = null;

                    Character.CharPhysx.Torso.Awake = true;
                    AnimationPlayer.StopTake("Get_Hit_Bottom");
                    AnimationPlayer.StartTake("Idle");
                }
            }

        }

        /// <summary>
        /// Returns physics and visuals to normal speed and no fade, and zeroes the countdown.
        /// Called before every new power-up, on expiry and on respawn.
        /// </summary>
        public void ResetEffects()
        {
            Status.PowerUpTime = 0;
            Character.CharPhysx.SetNormalSpeed();
            Character.Fade = false;

            if (Status.Moving)
            {
                // Re-issues the move in the facing direction, with Direction 1 going with left as
                // in the duck branch of ProcessMovement. It also switches a walk back to a run.
                if (Character.Direction > 0)
                    Character.CharPhysx.MoveLeft();
                else
                    Character.CharPhysx.MoveRight();
                AnimationPlayer.StopTake("Walk");
                AnimationPlayer.StartTake("Run");
            }

            // Only a moving character has its speed class set back to Normal.
            if (Status.Moving) Status.Movement = MovementStatus.Normal;
        }

        #endregion

        #region powerups processing
        /// <summary>
        /// Each power-up processor acts on the Update where NewPowerUp is still set. It clears the
        /// previous effect, restarts the countdown from PowerUpTime and shows its pop-up text.
        /// </summary>
        public void ProcessSuperSpeed()
        {
            if (Status.PowerUpEffect == PowerUpType.SuperSpeed && Status.NewPowerUp)
            {
                ResetEffects();
                Status.PowerUpTime = this.PowerUpTime;
                Status.NewPowerUp = false;

                Character.CharPhysx.SetFastSpeed();
                Character.PopUp.SetText("Super Speed", Color.Green);

                // A character already running switches to Fast at once. One standing still picks
                // Fast when ProcessMovement starts it moving.
                if (Status.Moving)
                {
                    Status.Movement = MovementStatus.Fast;
                    AnimationPlayer.StartTake("Run");
                }
            }
        }
        public void ProcessSlowSpeed()
        {
            if (Status.PowerUpEffect == PowerUpType.SlowSpeed && Status.NewPowerUp)
            {
                ResetEffects();
                Status.PowerUpTime = this.PowerUpTime;
                Status.NewPowerUp = false;
                
                Character.CharPhysx.SetSlowSpeed();
                Character.PopUp.SetText("Slow Speed", Color.Red);

                // Same as super speed, but with the Slow class and the Walk take.
                if (Status.Moving)
                {
                    Status.Movement = MovementStatus.Slow;
                    AnimationPlayer.StartTake("Walk");
                }
            }
        }

        /// <summary>
        /// Super jump only arms the countdown here; ProcessJump checks PowerUpEffect to choose
        /// SuperJump over Jump.
        /// </summary>
        public void ProcessSuperJump()
        {
            if (Status.PowerUpEffect == PowerUpType.SuperJump && Status.NewPowerUp)
            {
                ResetEffects();
                Status.PowerUpTime = this.PowerUpTime;
                Status.NewPowerUp = false;

                Character.PopUp.SetText("Super Jump", Color.Green);
            }
        }
        /// <summary>
        /// Unlike the other power-ups, this one also acts on every frame while it is active,
        /// rebuilding inputState from the player's raw state.
        /// </summary>
        public void ProcessControlSwitch()
        {
            if (Status.PowerUpEffect == PowerUpType.ControlSwitch)
            {
                if (Status.NewPowerUp)
                {
                    ResetEffects();
                    Status.PowerUpTime = this.PowerUpTime;
                    Status.NewPowerUp = false;

                    Character.PopUp.SetText("Control Switch", Color.Red);
                }

                // Copy gives separate bits, so the swaps below leave player.ControllerStateActual
                // unchanged.
                inputState = player.ControllerStateActual.Copy();

                // The tests read the raw state, while the writes go to the copy. For example, DOWN
                // alone becomes UP alone.
                if (player.ControllerStateActual[ControllerState.DOWN])
                {
                    inputState[ControllerState.UP] = true;
                    inputState[ControllerState.DOWN] = false;
                }
                if (player.ControllerStateActual[ControllerState.UP])
                {
                    inputState[ControllerState.DOWN] = true;
                    inputState[ControllerState.UP] = false;
                }
                if (player.ControllerStateActual[ControllerState.LEFT])
                {
                    inputState[ControllerState.RIGHT] = true;
                    inputState[ControllerState.LEFT] = false;
                }
                // If both LEFT and RIGHT are held, the LEFT swap sets RIGHT, and this swap then
                // sets LEFT and clears RIGHT, leaving only LEFT. UP plus DOWN likewise ends as
                // DOWN only.
                if (player.ControllerStateActual[ControllerState.RIGHT])
                {
                    inputState[ControllerState.LEFT] = true;
                    inputState[ControllerState.RIGHT] = false;
                }
            }
        }
        /// <summary>
        /// Invisibility sets Character.Fade, which ResetEffects turns off again.
        /// </summary>
        public void ProcessInvisibility()
        {
            if (Status.PowerUpEffect == PowerUpType.Invisibility && Status.NewPowerUp)
            {
                ResetEffects();
                Status.PowerUpTime = this.PowerUpTime;
                Status.NewPowerUp = false;
                Character.Fade = true;

                Character.PopUp.SetText("", Color.Black, 5);
            }
        }


        /// <summary>
        /// Like super jump, this only sets the countdown and the pop-up here.
        /// </summary>
        public void ProcessSuperPunch()
        {
            if (Status.PowerUpEffect == PowerUpType.SuperPunch && Status.NewPowerUp)
            {
                ResetEffects();
                Status.PowerUpTime = this.PowerUpTime;
                Status.NewPowerUp = false;

                Character.PopUp.SetText("Super Punch", Color.Green);
            }
        }
        #endregion

        #region character process

        /// <summary>
        /// Starts the Idle take on the first frame Status.Idle is false, then marks it so the take
        /// is not restarted each frame.
        /// </summary>
        public void ProcessIdle(GameTime time)
        {
            // from nothing to idle
            if (!Status.Idle)
            {
                AnimationPlayer.StartTake("Idle");
                Status.Idle = true;
            }
        }


        /// <summary>
        /// Process character's duck state.
        /// </summary>
        /// <param name="time"></param>
        public void ProcessDuck(GameTime time)
        {
            // start ducking
            if (inputState[ControllerState.DOWN])
            {
                // First frame of a held DOWN: switch to Duck, stop the motor and the running
                // takes, keep an upper-body idle unless blocking, and start the Crouch transition.
                if (Status.Movement != MovementStatus.Duck)
                {
                    Status.Movement = MovementStatus.Duck;
                    Status.Moving = false;
                    Character.CharPhysx.Duck();
                    Character.CharPhysx.MotorStop();


                    // stop moving
                    AnimationPlayer.StopTake("Run");
                    AnimationPlayer.StopTake("Walk");
                    AnimationPlayer.StopTake("Idle");

                    // start upper idle
                    if (!Status.InBlock && !Status.Blocking)
                    {
                        AnimationPlayer.StartTake("Idle_upper");
                    }

                    // start crouching
                    if (!AnimationPlayer.IsTakeRunning("Crouch"))
                    {
                        AnimationPlayer.StartTake("Crouch", true);
                    }
                }
                // start final crouching axis
                else if (Status.Movement == MovementStatus.Duck && !Status.InCrouch)
                {
                    // Later frames while DOWN is held: once the Crouch transition has finished,
                    // start the Crouch_in hold and mark InCrouch so this happens once.
                    if (!AnimationPlayer.IsTakeRunning("Crouch"))
                    {
                        Status.InCrouch = true;
                        AnimationPlayer.StartTake("Crouch_in");
                    }
                }
            }
            else if (Status.Movement == MovementStatus.Duck)
            {
                // DOWN released while ducking: stand up and play Crouch_end. A blocking character
                // gets only the lower-body idle, so the block stays on top.
                Status.Movement = MovementStatus.Still;
                Status.InCrouch = false;
                Character.CharPhysx.StandUp();
                AnimationPlayer.StopTake("Idle_upper");

                // idle state should be set? original char is just in block animation in state between block and freerun
                if (!Status.InBlock && !Status.Blocking)
                {
                    AnimationPlayer.StartTake("Idle");
                }
                else
                {
                    AnimationPlayer.StartTake("Idle_lower");
                }

                AnimationPlayer.StartTake("Crouch_end", true);
            }
        }


        /// <summary>
        /// Process character movement.
        /// </summary>
        /// <param name="time"></param>
        public void ProcessMovement(GameTime time)
        {
            // LEFT wins when both directions are held, in every branch below.
            if (inputState[ControllerState.LEFT] || inputState[ControllerState.RIGHT])
            {
                // change direction
                if (Status.Moving)
                {
                    // Already moving: the motor is re-applied each frame in the held direction,
                    // which also turns the character around.
                    if (inputState[ControllerState.LEFT])
                    {
                        Character.CharPhysx.MoveLeft();
                        return;
                    }
                    else
                    {
                        Character.CharPhysx.MoveRight();
                        return;
                    }
                }
                // move in air
                else if (Status.Movement == MovementStatus.Jump)
                {
                    // During a jump the motor is not used; air movement steers instead.
                    if (inputState[ControllerState.LEFT])
                    {
                        Character.CharPhysx.AirMovementLeft();
                        return;
                    }
                    else
                    {
                        Character.CharPhysx.AirMovementRight();
                        return;
                    }
                }
                // start moving
                else if (!Status.Moving && Status.Movement == MovementStatus.Still)
                {
                    // Movement starts only from Still, so a ducking or jumping character cannot
                    // begin to run here.
                    if (inputState[ControllerState.LEFT])
                    {
                        Character.CharPhysx.MoveLeft();
                    }
                    else
                    {
                        Character.CharPhysx.MoveRight();
                    }

                    // The speed class follows the active power-up; for example, with SlowSpeed the
                    // character walks instead of running.
                    if (Status.PowerUpEffect == PowerUpType.SlowSpeed) Status.Movement = MovementStatus.Slow;
                    else if (Status.PowerUpEffect == PowerUpType.SuperSpeed) Status.Movement = MovementStatus.Fast;
                    else Status.Movement = MovementStatus.Normal;
                    Status.Moving = true;

                    // animation
                    if (Status.Movement == MovementStatus.Normal) AnimationPlayer.StartTake("Run");
                    if (Status.Movement == MovementStatus.Fast) AnimationPlayer.StartTake("Run");
                    if (Status.Movement == MovementStatus.Slow) AnimationPlayer.StartTake("Walk");
                    return;
                }

                else if (Status.Movement == MovementStatus.Duck)
                {
                    // While ducking, the character only turns to face the pressed side, without
                    // moving.
                    if (inputState[ControllerState.LEFT])
                    {
                        Character.Direction = 1;
                        return;
                    }
                    else
                    {
                        Character.Direction = -1;
                        return;
                    }
                }
            }
            else
            {
                // stop moving
                if (Status.Moving)
                {
                    // Both directions released: stop the motor. Duck and Jump are left as they
                    // are, since only the ground speed classes fall back to Still.
                    Character.CharPhysx.MotorStop();
                    Status.Moving = false;

                    if (Status.Movement == MovementStatus.Normal ||
                        Status.Movement == MovementStatus.Fast ||
                        Status.Movement == MovementStatus.Slow) Status.Movement = MovementStatus.Still;

                    // animation
                    AnimationPlayer.StartTake("Idle");
                    AnimationPlayer.StopTake("Run");
                    AnimationPlayer.StopTake("Walk");
                }
            }
        }


        /// <summary>
        /// Process character jump.
        /// </summary>
        /// <param name="time"></param>
        public void ProcessJump(GameTime time)
        {
            // if jumping
            if (Status.Movement == MovementStatus.Jump)
            {
                // if character hit zem from jump
                if (WithinJumpAngle())
                {
                    // Landing from a jump: ground contact within the jump angle ends the jump with
                    // an impact sound, a small bounce and the Jump_end take.
                    Status.Movement = MovementStatus.Still;
                    Status.Flying = false;
                    Character.CharPhysx.StandUp();
                    game.SoundPlayer.PlaySoundEffect("Impact", Character.Position);
                    Character.CharPhysx.TinyJump();
                    AnimationPlayer.StartTake("Jump_end", true);
                }
                else
                {
                    // hold animation in its last frame while in air
                    if (!AnimationPlayer.IsTakeRunning("Jump") && !Status.Flying)
                    {
                        // Once the Jump take has ended in mid-air, switch to the crouched Jump_in
                        // pose; Flying makes this happen once per jump.
                        Status.Flying = true;
                        Character.CharPhysx.Duck();
                        AnimationPlayer.StartTake("Jump_in");
                    }
                }
            }
            // process mini jumps during fall if necessary
            else
            {
                // if the character is freefalling
                if (Character.CharPhysx.Motor.Contacts.Count == 0 && !Status.MiniJumping &&
                    Character.CharPhysx.Torso.LinearVelocity.Y < -3)
                {
                    // Freefall means no motor contacts and a vertical velocity below -3; slower
                    // falls do not count.
                    Status.Freefalling = true;
                }

                // hit the zem from freefall
                if (Status.Freefalling && !Status.MiniJumping &&
                    Character.CharPhysx.Motor.Contacts.Count > 0)
                {
                    // Landing after a freefall gives the same impact sound and bounce as a jump
                    // landing. Jump_end is skipped while DOWN is held, so the crouch is not
                    // replaced.
                    Status.Freefalling = false;
                    Status.MiniJumping = true;
                    game.SoundPlayer.PlaySoundEffect("Impact", Character.Position);
                    Character.CharPhysx.TinyJump();

                    if (!inputState[ControllerState.DOWN])
                    {
                        AnimationPlayer.StartTake("Jump_end", true);
                    }
                }
                // Any call with motor contacts clears both fall flags.
                if (Status.MiniJumping && Character.CharPhysx.Motor.Contacts.Count > 0)
                {
                    Status.Freefalling = false;
                    Status.MiniJumping = false;
                }


                // start jumping if debaunce time has passed
                if (Status.TimeToNextJump != 0)
                {
                    // Jump debounce: ResetTimeToNextJump sets 0.3 s, so at 60 frames per second
                    // about 18 frames pass before another jump. The value is clamped at 0 so the
                    // exact equality check below can succeed.
                    Status.TimeToNextJump -= time.ElapsedGameTime.TotalSeconds;
                    if (Status.TimeToNextJump < 0) Status.TimeToNextJump = 0;
                }

                // Releasing UP re-arms jumping, so holding UP after a jump never starts another
                // one.
                if (!inputState[ControllerState.UP])
                {
                    Status.WaitingForJumpRelease = false;
                    return;
                }

                // A jump needs UP pressed again, the debounce expired, and a contact inside the
                // jump angle.
                if (!Status.WaitingForJumpRelease && Status.TimeToNextJump == 0 && WithinJumpAngle())
                {
                    Status.WaitingForJumpRelease = true;
                    Status.Movement = MovementStatus.Jump;
                    Status.Flying = false;
                    Status.Moving = false;

                    Character.CharPhysx.Duck();

                    Status.ResetTimeToNextJump();

                    // animation
                    AnimationPlayer.StopTake("Run");
                    AnimationPlayer.StopTake("Walk");
                    AnimationPlayer.StartTake("Jump", true);


                    // With the SuperJump power-up, the normal jump impulse is swapped for the
                    // super jump.
                    if (Status.PowerUpEffect != PowerUpType.SuperJump) Character.CharPhysx.Jump();
                    else Character.CharPhysx.SuperJump();


                    // Empties the contact list that WithinJumpAngle scans, so take-off contacts
                    // cannot count as a landing on the next frame unless they are added again.
                    Character.CharPhysx.Motor.Contacts.Clear();
                }
            }
        }

        /// <summary>
        /// Process character block.
        /// </summary>
        /// <param name="time"></param>
        public void ProcessBlock(GameTime time)
        {
            // A held ATTACK keeps the block from beginning.
            if (inputState[ControllerState.DEFENCE])
            {
                if (!Status.Blocking && !Status.InBlock && !inputState[ControllerState.ATTACK])
                {
                    Status.Blocking = true;
                    // transition animation                  
                    AnimationPlayer.StopTake("Idle");
                    // The lower-body idle is used only when standing; a ducking character keeps
                    // its crouch.
                    if (Status.Movement != MovementStatus.Duck)
                    {
                        AnimationPlayer.StartTake("Idle_lower");
                    }
                    AnimationPlayer.StartTake("Block", true);

                }
                // in block animation
                if (!Status.InBlock && !inputState[ControllerState.ATTACK])
                {
                    // When the Block transition ends, start the Block_in hold once.
                    if (!AnimationPlayer.IsTakeRunning("Block"))
                    {
                        Status.InBlock = true;
                        AnimationPlayer.StartTake("Block_in");
                    }

                }
            }
            else
            {
                // Releasing DEFENCE ends both block stages. It restores the full idle, or only the
                // upper idle while ducking, and then plays Block_end.
                if (Status.Blocking)
                {
                    Status.Blocking = false;
                    Status.InBlock = false;

                    AnimationPlayer.StopTake("Idle_lower");
                    if (Status.Movement != MovementStatus.Duck)
                    {
                        AnimationPlayer.StartTake("Idle");
                    }
                    else
                    {
                        AnimationPlayer.StartTake("Idle_upper");
                    }
                    AnimationPlayer.StartTake("Block_end", true);
                }
            }
        }


        /// <summary>
        /// Process character attack.
        /// </summary>
        /// <param name="time"></param>
        public void ProcessAttack(GameTime time)
        {
            // A new punch needs both ATTACK and DEFENCE released first, so holding ATTACK never
            // repeats punches.
            if (!inputState[ControllerState.ATTACK] && !inputState[ControllerState.DEFENCE])
            {
                Status.WaitingForAttackRelease = false;
            }

            // Attack in progress: the progress of the current take decides when the fist sensors
            // turn off and the combo window starts counting.
            if (Status.Attacking)
            {
                float progress;
                if (!Status.AttackRightHand)
                {
                    progress = AnimationPlayer.GetTakeProgress("Punch");
                }
                else
                {
                    progress = AnimationPlayer.GetTakeProgress("Double_Punch");
                }
                // Past half of the punch take, both fist sensors go off and the 0.5 s combo timer
                // runs down. When it drops below zero, the attack ends and the next press starts a
                // fresh Punch.
                if (progress > 0.5f)
                {
                    Character.CharPhysx.RFist.Sensor.Enabled = false;
                    Character.CharPhysx.LFist.Sensor.Enabled = false;
                    Status.TimeToAttackWithOherHand -= time.ElapsedGameTime.TotalSeconds;
                    if (Status.TimeToAttackWithOherHand < 0)
                    {
                        Status.TimeToAttackWithOherHand = 0;
                        Status.AttackRightHand = true;
                        Status.Attacking = false;
                    }
                }


                // double punch or hold out?
                if (inputState[ControllerState.ATTACK] &&
                    !inputState[ControllerState.DEFENCE] &&
                    !Status.WaitingForAttackRelease &&
                    Status.TimeToAttackWithOherHand > 0)
                {
                    // Combo punches alternate between Punch with the right fist sensor and
                    // Double_Punch with the left, each restarting the 0.5 s window. For example, a
                    // second press turns the opening Punch into Double_Punch, and a third press
                    // goes back to Punch.
                    if (Status.AttackRightHand)
                    {
                        Status.AttackRightHand = false;
                        AnimationPlayer.StartTake("Punch", true);
                        Character.CharPhysx.RFist.Sensor.Enabled = true;
                    }

                    else
                    {
                        Status.AttackRightHand = true;
                        AnimationPlayer.StartTake("Double_Punch", true);
                        Character.CharPhysx.LFist.Sensor.Enabled = true;
                    }
                    Status.ResetTimeToAttackWithOherHand();

                    Status.Attacking = true;
                    Status.WaitingForAttackRelease = true;
                }
            }
            // start attack
            else
            {
                // A new attack always opens with Punch and the right fist sensor. AttackRightHand
                // false makes the next combo press use Double_Punch.
                if (inputState[ControllerState.ATTACK] &&
                    !inputState[ControllerState.DEFENCE] &&
                    !Status.WaitingForAttackRelease)
                {
                    Status.Attacking = true;
                    Status.AttackRightHand = false;
                    Status.WaitingForAttackRelease = true;
                    Status.ResetTimeToAttackWithOherHand();

                    // animation
                    AnimationPlayer.StartTake("Punch", true);
                    Character.CharPhysx.RFist.Sensor.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Process whether collision of feet had happend.
        /// </summary>
        /// <returns></returns>
        public bool WithinJumpAngle()
        {

            float result;

            // Returns true as soon as one motor contact faces the required direction; with no
            // contacts the result is false.
            foreach (Contact c in Character.CharPhysx.Motor.Contacts)
            {
                if (c.FixtureA != null && c.FixtureB != null)
                {

                    // Two circles: the direction is the unit vector from the character's body to
                    // the other body. If FixtureA is not the torso or motor wheel, FixtureB is
                    // taken as the character's.
                    if (c.FixtureA.Shape.ShapeType == ShapeType.Circle &&
                        c.FixtureB.Shape.ShapeType == ShapeType.Circle)
                    {
                        if (c.FixtureA.Body == Character.CharPhysx.Torso || c.FixtureA.Body == Character.CharPhysx.Motor.MotorWheel)
                        {
                            Vector2 vec = c.FixtureB.Body.Position - c.FixtureA.Body.Position;
                            vec.Normalize();
                            // Cosine of the angle between that direction and negative Y.
                            result = Vector2.Dot(vec, new Vector2(0, -1));
                        }
                        else
                        {
                            Vector2 vec = c.FixtureA.Body.Position - c.FixtureB.Body.Position;
                            vec.Normalize();
                            result = Vector2.Dot(vec, new Vector2(0, -1));
                        }
                    }
                    else
                    {
                        // Other shapes compare the manifold's local normal with positive Y
                        // instead.
                        result = Vector2.Dot(c.Manifold.LocalNormal, new Vector2(0, 1));
                    }
                    
                        // 0.8 is the cosine of about 36.9 degrees, so the contact must lie within
                        // that angle of the reference axis.
                        if (result <= 1 && result >= 0.8f)
                        {
                            return true;
                        }
                    
                }
            }

            return false;
        }

        /// <summary>
        /// Only records the request; the next Update applies it through the matching Process method
        /// and then clears NewPowerUp.
        /// </summary>
        public void SetPowerUp(PowerUpType type)
        {
            Status.PowerUpEffect = type;
            Status.NewPowerUp = true;

        }

        #endregion

    }
}
