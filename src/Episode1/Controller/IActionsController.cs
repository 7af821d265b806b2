/*
 * Contract for the handler of a fighter's actions. Each timed Process method takes the frame's
 * GameTime. The other methods take no time, and Update is the per-frame entry.
 */
namespace BrariTro.Episode1.Controller
{
    public interface IActionsController
    {
        /// <summary>
        /// Both readable and writable, so callers may change the remaining power-up time directly.
        /// </summary>
        double PowerUpTime { get; set; }

        ActionsStatus Status { get; }

        void ProcessAttack(Microsoft.Xna.Framework.GameTime time);

        void ProcessBlock(Microsoft.Xna.Framework.GameTime time);

        void ProcessControlSwitch();

        void ProcessDuck(Microsoft.Xna.Framework.GameTime time);

        void ProcessIdle(Microsoft.Xna.Framework.GameTime time);

        void ProcessInvisibility();

        void ProcessJump(Microsoft.Xna.Framework.GameTime time);

        void ProcessMovement(Microsoft.Xna.Framework.GameTime time);

        void ProcessSlowSpeed();

        void ProcessSuperJump();

        void ProcessSuperPunch();

        void ProcessSuperSpeed();

        void ResetEffects();

        void Update(Microsoft.Xna.Framework.GameTime time);

        bool WithinJumpAngle();

        /// <summary>
        /// Takes one of the level's PowerUpType values, where None is zero.
        /// </summary>
        void SetPowerUp(BrariTro.Episode1.Levels.PowerUpType type);
    }
}
