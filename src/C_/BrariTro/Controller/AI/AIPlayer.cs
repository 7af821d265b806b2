/*
 * Drives a character by writing virtual gamepad buttons each frame, walking along a waypoint
 * graph. After base.Update clears the buttons, the player either picks the nearest edge
 * (ResetState) or checks progress along the current edge toward its end node (DecideAndMove).
 * TryToPunch then runs and can override the directions when another fading-in character is within
 * PunchDist. The fields start and end hold the edge being walked; MaxCurrDist is the furthest the
 * character may be from end before the edge is searched again. The Killed handler clears the edge,
 * so the next visible frame searches again.
 */
using System;
using BrariTro.Episode1.Components;
using Microsoft.Xna.Framework;
using ExternalClasses;

namespace BrariTro.Episode1.Controller.AI
{
    public class AIPlayer : APlayer
    {
        private Waypoints waypoints;

        private PlayableCharacter character;
        private WPNode start, end;

        /// <summary>
        /// Horizontal tolerance, in world units, for counting the end node as reached.
        /// </summary>
        protected float MinDistX = 0.02687f;
        protected float PunchDist = 0.5f;

        protected PseudoRandom random;

        protected int punchCycles;

        protected float MaxCurrDist = 0f;

        public AIPlayer(string Name, Waypoints waypoints, PlayableCharacter character)
            : base(Name)
        {
            this.waypoints = waypoints;
            this.character = character;
            this.character.Killed += character_Killed;
            this.character.GotPunch += character_PlayerGotPunch;
            this.random = new PseudoRandom();
        }

        #region Events
        private void character_PlayerGotPunch(PlayableCharacter arg1, PlayableCharacter arg2)
        {
        }

        /// <summary>
        /// A null start makes the next Update call ResetState.
        /// </summary>
        private void character_Killed(PlayableCharacter obj)
        {
            this.start = null;
            this.end = null;
            this.punchCycles = 0;
        }
        #endregion

        #region APlayer
        public override void Update()
        {
            base.Update();


            Vector2 chPos = character.Position;

            // An invisible character gets no input this frame, since base.Update has already reset
            // the buttons.
            if (character.Visible)
            {
                if (start == null)
                {
                    ResetState(chPos);
                }
                else
                {

                    DecideAndMove(chPos);
                }

                // Runs after the movement step, so punching overwrites the movement directions set
                // this frame.
                try
                {
                    TryToPunch(chPos);
                }
                catch
                {
                    
                }
            }
        }
        #endregion

        private void TryToPunch(Vector2 chPos)
        {
            bool punch = false;
            // The first other character with positive FadeOut within PunchDist becomes the target,
            // and the loop stops there.
            foreach (var ch in character.game.characters.Values)
            {
                if (ch.FadeOut > 0f && ch.Name != character.Name)
                {
                    Vector2 pos = ch.Position;

                    float dist = Vector2.Distance(chPos, ch.Position);
                    if (dist <= this.PunchDist)
                    {
                        // Turns the character toward the target by pressing only the direction
                        // that points at it.
                        if (pos.X < chPos.X)
                        {
                            SetState(false, ControllerState.RIGHT);
                            SetState(true, ControllerState.LEFT);
                        }
                        else
                        {
                            SetState(true, ControllerState.RIGHT);
                            SetState(false, ControllerState.LEFT);
                        }
                        punch = true;
                        break;
                    }
                }
            }

            if (punch)
            {
                // Counts consecutive frames with a target. ATTACK is down when punchCycles % 20 >
                // 10, so frames 11-19 press it, 20-30 release it, 31-39 press it again.
                this.punchCycles++;

                this.SetState(punchCycles % 20 > 10, ControllerState.ATTACK);
                // From the second frame on, both directions are released, so the character faces
                // the target for one frame and then stands still.
                if (this.punchCycles >= 2)
                {
                    this.SetState(false, ControllerState.LEFT);
                    this.SetState(false, ControllerState.RIGHT);
                }

            }
            else if (punchCycles != 0)
            {
                // Once no target remains, attack is released, the counter is cleared and the
                // walking edge is chosen again from the current position.
                this.SetState(false, ControllerState.ATTACK);
                this.punchCycles = 0;
                ResetState(chPos);
            }
        }
        private void DecideAndMove(Vector2 chPos)
        {
            float distPosX = Math.Abs((chPos.X - this.end.Position.X));
            float dist = Vector2.Distance(chPos, end.Position);
            // Being farther from end than the edge length plus slack means the character has left
            // the edge, so a new edge is found.
            if (dist > MaxCurrDist)
            {
                ResetState(chPos);
                return;
            }
            else if (distPosX > MinDistX)
            {
                ControllerStateActual = ControllerStatePrevious;
                return;
            }

            WPNode next;

            // TurnBack sends the character back to the node it came from; otherwise a random
            // sibling is picked, which may also be the previous node.
            if (this.end.Behaviour == NodeBahaviour.TurnBack)
            {
                next = this.start;
            }
            else
            {
                int index = random.GetInt32(this.end.SiblingsCount);
                next = this.end.Siblings[index];

                // UP is pressed only when all four low bits of the behaviour value are set.
                if (((short)this.end.Behaviour & 15) == 15)
                {
                    this.SetState(true, ControllerState.UP);
                }
            }

            // The reached node becomes the start of the next edge.
            this.start = end;
            this.end = next;

            this.SetMaxCurrDist();

            // PassLeft and PassRight on the reached node force that direction instead of comparing
            // node positions.
            if (start.Behaviour == NodeBahaviour.PassLeft || start.Behaviour == NodeBahaviour.PassRight)
            {
                SetState(true, start.Behaviour == NodeBahaviour.PassLeft ? ControllerState.LEFT : ControllerState.RIGHT);
            }
            else
            {
                DecideDirection();
            }

        }

        protected void DecideDirection()
        {
            this.DecideDirection(this.start.Position, this.end.Position);
        }

        protected void DecideDirection(Vector2 startPoint, Vector2 endPoint)
        {
            // Only the X coordinates count; equal X chooses RIGHT.
            this.SetState(true, startPoint.X > endPoint.X ? ControllerState.LEFT : ControllerState.RIGHT);
        }

        private void ResetState(Vector2 chPos)
        {
            this.waypoints.Find(chPos, out start, out end);

            // No edge found: start stays null, so the search is retried next frame.
            if (this.start == null)
                return;
            // Swaps when start is the nearer node, so end is always the nearer endpoint, e.g.
            // distances 0.2 and 0.8 make the 0.2 node the target.
            if (Vector2.Distance(chPos, start.Position) < Vector2.Distance(chPos, end.Position))
            {
                WPNode t = this.start;
                this.start = this.end;
                this.end = t;
            }
            this.SetMaxCurrDist();

            // The direction is taken from the character's real position, which may lie off the
            // edge, instead of from the start node.
            this.DecideDirection(chPos, this.end.Position);
        }

        private void SetMaxCurrDist()
        {
            // Adds 0.03 of slack to the edge length so small overshoots do not force a new search.
            MaxCurrDist = Vector2.Distance(start.Position, end.Position) + 0.03f;


        }

        public override void Dispose()
        {
        }
    }
}
