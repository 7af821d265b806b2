using System.Collections.Generic;
using BrariTro.Episode1;
using BrariTro.Episode1.Components;
using BrariTro.TextureMenu;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Xunit;

namespace BrariTro.Tests
{
    /// <summary>
    /// The Farseer stand-in (stubs/FarseerPhysics) in the shapes the game builds: platforms, spheres and
    /// sensors, at the game's 30 steps a second (its TargetElapsedTime).
    /// </summary>
    public class PhysicsTests
    {
        readonly World world = new World(new Vector2(0, -10f));
        readonly List<string> events = new List<string>();

        void Run(float seconds)
        {
            for (int i = 0; i < seconds * 30; i++)
            {
                world.Step(1 / 30f);
            }
        }

        void Log(Body body, string name)
        {
            body.UserData = name;
            body.OnCollision += (self, other, c) => { events.Add("begin " + self.Body.UserData + " " + other.Body.UserData); return true; };
            body.OnSeparation += (self, other) => events.Add("end " + self.Body.UserData + " " + other.Body.UserData);
        }

        Fixture Ball(Vector2 position)
        {
            Body ball = new Body(world);
            ball.BodyType = BodyType.Dynamic;
            ball.Position = position;
            Fixture f = FixtureFactory.AttachCircle(0.2f, 1, ball, Vector2.Zero);
            Log(ball, "ball");
            return f;
        }

        Body Platform(Vector2 position, float angle)
        {
            Body platform = BodyFactory.CreateRectangle(world, 4, 0.5f, 1, position);
            platform.SetTransform(position, angle);
            platform.IsStatic = true;
            Log(platform, "platform");
            return platform;
        }

        [Fact]
        public void BallRestsOnRotatedPlatformWithItsFaceNormalAndLeavesIt()
        {
            Platform(Vector2.Zero, 0.3f);
            Fixture fixture = Ball(new Vector2(0, 2));
            Body ball = fixture.Body;
            ball.FixedRotation = true;
            fixture.Friction = 1;
            Contact contact = null;
            fixture.OnCollision += (self, other, c) => { contact = c; return true; };

            Run(2);

            Assert.Equal(new[] { "begin platform ball", "begin ball platform" }, events);
            Assert.Equal(0, ball.LinearVelocity.Length(), 2);
            // resting on the face: centre one radius over the rotated top
            Vector2 up = new Vector2(-(float)System.Math.Sin(0.3), (float)System.Math.Cos(0.3));
            Assert.Equal(0.25 + 0.2, Vector2.Dot(ball.Position, up), 0.01);
            Assert.Equal(0, contact.Manifold.LocalNormal.X, 3);
            Assert.Equal(1, contact.Manifold.LocalNormal.Y, 3);

            ball.ApplyLinearImpulse(new Vector2(0, 1));
            Run(0.2f);
            Assert.Equal(new[] { "end platform ball", "end ball platform" }, events.GetRange(2, 2));
        }

        [Fact]
        public void FastBallStopsOnAThinPlatformInsteadOfPassingThrough()
        {
            BodyFactory.CreateRectangle(world, 2, 0.25f, 1, Vector2.Zero).IsStatic = true;
            Body ball = Ball(new Vector2(0, 1)).Body;
            ball.LinearVelocity = new Vector2(0, -15);

            Run(0.5f);

            Assert.Equal(0.125 + 0.2, ball.Position.Y, 0.01);
        }

        [Theory]
        [InlineData("sensor")]
        [InlineData("ignored")]
        [InlineData("refused")]
        [InlineData("disabled")]
        public void NoPushFrom(string kind)
        {
            Body platform = Platform(Vector2.Zero, 0);
            Body ball = Ball(new Vector2(0, 1)).Body;
            if (kind == "sensor") platform.IsSensor = true;
            if (kind == "ignored") ball.IgnoreCollisionWith(platform);
            if (kind == "refused") ball.OnCollision += (self, other, c) => false;
            if (kind == "disabled") platform.Enabled = false;

            Run(1.5f);

            Assert.True(ball.Position.Y < -1);
            int expected = kind == "sensor" || kind == "refused" ? 4 : 0;
            Assert.Equal(expected, events.Count);
        }

        [Fact]
        public void DisablingABodyEndsItsContactsAtOnce()
        {
            Body platform = Platform(Vector2.Zero, 0);
            Ball(new Vector2(0, 0.5f));
            Run(0.5f);

            platform.Enabled = false;

            Assert.Equal(new[] { "end platform ball", "end ball platform" }, events.GetRange(2, 2));
        }

        [Fact]
        public void ImpulseAtAPointSpinsOnlyAFreeBody()
        {
            Body free = Ball(new Vector2(0, 10)).Body;
            Body fixedRotation = Ball(new Vector2(5, 10)).Body;
            fixedRotation.FixedRotation = true;

            free.ApplyLinearImpulse(new Vector2(0.1f, 0), new Vector2(0, 10.2f));
            fixedRotation.ApplyLinearImpulse(new Vector2(0.1f, 0), new Vector2(5, 10.2f));
            Run(0.1f);

            Assert.True(free.Rotation < -0.1f);
            Assert.Equal(0, fixedRotation.Rotation);
            Assert.Equal(free.LinearVelocity.X, fixedRotation.LinearVelocity.X, 3);
        }
    }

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
            PlayableCharacter a = game.GameManager.Statistics[0].Character, b = game.GameManager.Statistics[1].Character;

            // stands: ground under the wheel, at rest
            Assert.True(a.Actions.WithinJumpAngle());
            Assert.Equal(0, a.CharPhysx.Torso.LinearVelocity.Length(), 1);

            // runs left on its wheel at the motor's speed, then stops
            Vector2 start = a.Position;
            a.CharPhysx.MoveLeft();
            fixture.Step(15);
            Assert.Equal(-6 * 0.19f, a.CharPhysx.Torso.LinearVelocity.X, 1);
            a.CharPhysx.MotorStop();
            fixture.Step(15);
            Assert.Equal(0, a.CharPhysx.Torso.LinearVelocity.X, 1);
            Assert.InRange(a.Position.X - start.X, -0.9f, -0.4f);
            Assert.Equal(start.Y, a.Position.Y, 1);

            // ducks: the wheel's anchor moves up, the torso follows it down; stands up again
            a.CharPhysx.Duck();
            fixture.Step(15);
            Assert.Equal(start.Y - 0.19f, a.Position.Y, 1);
            a.CharPhysx.StandUp();
            fixture.Step(15);

            // jumps off the ground and lands again
            a.CharPhysx.Jump();
            fixture.Step(2);
            Assert.False(a.Actions.WithinJumpAngle());
            float top = a.Position.Y;
            for (int i = 0; i < 300 && !a.Actions.WithinJumpAngle(); i++)
            {
                fixture.Step(1);
                top = System.Math.Max(top, a.Position.Y);
            }
            Assert.True(a.Actions.WithinJumpAngle());
            Assert.InRange(top - start.Y, 1f, 2.5f);

            // a punches (as ActionsController.ProcessAttack starts it) b in front of it: b is stunned,
            // credited to a, and knocked away
            a.Direction = -1;
            b.CharPhysx.SetPosition(a.Position + new Vector2(0.5f, 0), 0);
            fixture.Step(10);
            a.AnimPlayer.StartTake("Punch", true);
            a.CharPhysx.RFist.Sensor.Enabled = true;
            for (int i = 0; i < 10 && !b.Actions.Status.Stunned; i++)
            {
                fixture.Step(1);
            }
            Assert.True(b.Actions.Status.Stunned);
            Assert.Same(a, b.LastContactWith);
            Assert.False(a.CharPhysx.RFist.Sensor.Enabled);
            fixture.Step(30);
            Assert.True(b.Position.X - a.Position.X > 0.7f);
        }
    }
}
