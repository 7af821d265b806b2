/*
 * Holds the mutable per-character flags, countdowns and power-up state that ActionsController
 * reads and writes each frame, with helpers that restart the timers. It also declares
 * scoring-factor and game-type enums.
 */
using BrariTro.Episode1.Levels;

namespace BrariTro.Episode1.Components
{
    public enum PositionFactors { Kills, Lives };
    public enum GameType { Time, Frags, Lives };
}

namespace BrariTro.Episode1.Controller
{
    public class ActionsStatus
    {
        public bool Attacking, Moving;
        public bool AttackStarting, AttackEnding, AttackRightHand;

        public bool Blocking, Stunned;
        public bool Idle;

        public bool WaitingForJumpRelease,
                    WaitingForAttackRelease;

        public bool Flying, InBlock,
                    InCrouch, MiniJumping, Freefalling;

        public MovementStatus Movement;

        /// <summary>
        /// Countdowns in seconds, started by the Reset methods below and decremented by
        /// ActionsController.
        /// </summary>
        public double TimeToAttackWithOherHand, TimeToNextJump,
                      StunnedTime;

        public float AttackProgress;

        public int BlockReleaseDebaunce = 0;
        public PowerUpType PowerUpEffect;
        public double PowerUpTime;

        public int MovementReleaseDebounce = 0;

        public bool NewPowerUp;

        /// <summary>
        /// Starts still, not moving, with AttackRightHand set; all other flags and timers keep
        /// their default values.
        /// </summary>
        public ActionsStatus()
        {
            Movement = MovementStatus.Still;
            Moving = false;
            AttackRightHand = true;
        }

        public void ResetTimeToAttackWithOherHand()
        {
            TimeToAttackWithOherHand = 0.5;
        }

        public void ResetTimeToNextJump()
        {
            TimeToNextJump = 0.3;
        }

        public void ResetStunnedTime()
        {
            StunnedTime = 1.5;
        }
    }
}
