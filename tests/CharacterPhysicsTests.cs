using BrariTro.Episode1;
using BrariTro.Episode1.Components;
using Microsoft.Xna.Framework;
using Xunit;

namespace BrariTro.Tests
{
    /// <summary>
    /// The first commit's character physics (CharacterPhysics, MotorSphere, CharSensor, ActionsController)
    /// on the stand-in, in a local match.
    /// </summary>
    [Collection("Game")]
    public class CharacterPhysicsTests
    {
        readonly GameFixture fixture;
        readonly GameBrariTro game;

        public CharacterPhysicsTests(GameFixture fixture)
        {
            this.fixture = fixture;
            game = fixture.Game;
        }

        [Fact]
        public void FighterStandsRunsDucksJumpsAndAPunchKnocksItsFoeBack()
        {
            // one physics step (1/30 s) a frame
            game.IsFixedTimeStep = false;
            try
            {
                Play();
            }
            finally
            {
                game.IsFixedTimeStep = true;
                fixture.BackToMenus();
            }
        }

        void Play()
        {
            fixture.StartMatch("Frag limit");
            fixture.Step(90);
            // Statistics 0 and 1 are the two fighters that StartMatch sets up.
            PlayableCharacter a = game.GameManager.Statistics[0].Character, b = game.GameManager.Statistics[1].Character;

            // stands: ground under the wheel, at rest
            Assert.True(a.Actions.WithinJumpAngle());
            // A precision of 1 rounds both sides to one decimal place, so any speed under 0.05
            // passes as at rest.
            Assert.Equal(0, a.CharPhysx.Torso.LinearVelocity.Length(), 1);

            // runs left on its wheel at the motor's speed, then stops
            Vector2 start = a.Position;
            a.CharPhysx.MoveLeft();
            fixture.Step(15);
            // -6 * 0.19 = -1.14, so after 15 frames (0.5 s) any speed that rounds to -1.1 passes.
            Assert.Equal(-6 * 0.19f, a.CharPhysx.Torso.LinearVelocity.X, 1);
            a.CharPhysx.MotorStop();
            fixture.Step(15);
            Assert.Equal(0, a.CharPhysx.Torso.LinearVelocity.X, 1);
            // Half a second at about 1.14 a second is 0.57. The range leaves room for the motor
            // spinning up and the body coasting after MotorStop.
            Assert.InRange(a.Position.X - start.X, -0.9f, -0.4f);
            Assert.Equal(start.Y, a.Position.Y, 1);

            // ducks: the wheel's anchor moves up, the torso follows it down; stands up again
            a.CharPhysx.Duck();
            fixture.Step(15);
            // Ducking lowers the position by 0.19, checked to one decimal place.
            Assert.Equal(start.Y - 0.19f, a.Position.Y, 1);
            a.CharPhysx.StandUp();
            fixture.Step(15);

            // jumps off the ground and lands again
            a.CharPhysx.Jump();
            // The fighter is given two frames to leave the ground before the test checks that it
            // is off it.
            fixture.Step(2);
            Assert.False(a.Actions.WithinJumpAngle());
            float top = a.Position.Y;
            // 300 frames bound the wait, so a fighter that never lands fails the next assertion
            // instead of hanging the run.
            for (int i = 0; i < 300 && !a.Actions.WithinJumpAngle(); i++)
            {
                fixture.Step(1);
                top = System.Math.Max(top, a.Position.Y);
            }
            Assert.True(a.Actions.WithinJumpAngle());
            // The highest point of the jump must be 1 to 2.5 above where the fighter stood.
            Assert.InRange(top - start.Y, 1f, 2.5f);

            // a punches (as ActionsController.ProcessAttack starts it) b in front of it: b is stunned,
            // credited to a, and knocked away
            a.Direction = -1;
            // b is put 0.5 to the right of a. With Direction -1 the test takes b to be in front of
            // a.
            b.CharPhysx.SetPosition(a.Position + new Vector2(0.5f, 0), 0);
            // These frames let b settle at its new place before the punch starts.
            fixture.Step(10);
            a.AnimPlayer.StartTake("Punch", true);
            a.CharPhysx.RFist.Sensor.Enabled = true;
            for (int i = 0; i < 10 && !b.Actions.Status.Stunned; i++)
            {
                fixture.Step(1);
            }
            Assert.True(b.Actions.Status.Stunned);
            Assert.Same(a, b.LastContactWith);
            // Once the fist has hit, its sensor is expected to be off again.
            Assert.False(a.CharPhysx.RFist.Sensor.Enabled);
            fixture.Step(30);
            Assert.True(b.Position.X - a.Position.X > 0.7f);

            // at another scale, spheres and wheel collide and are drawn at their scaled radius and offset
            a.CharPhysx.Scale = 2;
            var head = new Episode1.Components.Physics.BoundingSphere(a, new Vector2(0f, 0.28f), 0.1f, 1.0f, "head");
            var wheel = new Episode1.Components.Physics.MotorSphere(a, new Vector2(0f, -0.3f), 0.19f, 1.0f);
            Assert.Equal(0.2f, head.Fix.Shape.Radius, 4);
            Assert.Equal(0.38f, wheel.Fix.Shape.Radius, 4);
            Assert.Equal(0.56f, head.World.Translation.Y, 4);
            Assert.Equal(-0.6f, wheel.World.Translation.Y, 4);
        }
    }
}
