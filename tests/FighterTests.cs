/*
 * Exercises a fighter through the shared game fixture. One test drives the animation player on its
 * own, and one checks the sound player's mute. Two tests start a local two-fighter match, replace
 * each fighter's controller with a TestPlayer whose buttons are set directly, and step frames
 * until a condition holds or a frame budget runs out. Each match test calls BackToMenus in a
 * finally block, so the next test in the Game collection starts from the main menu even when an
 * assertion fails.
 */
using System;
using System.Linq;
using BrariTro.Episode1;
using BrariTro.Episode1.Components;
using BrariTro.Episode1.Controller;
using BrariTro.Episode1.Levels;
using BrariTro.TextureMenu;
using ExternalClasses;
using ExternalClasses.Animations;
using Microsoft.Xna.Framework;
using Xunit;

namespace BrariTro.Tests
{
    /// <summary>
    /// The fighter: its takes, a punch from its controller reaching the fighter in front, pop-ups, sounds.
    /// </summary>
    [Collection("Game")]
    public class FighterTests
    {
        readonly GameFixture fixture;
        readonly GameBrariTro game;

        /// <summary>
        /// A player whose buttons the test presses.
        /// </summary>
        class TestPlayer : APlayer
        {
            public TestPlayer() : base("test") { }

            /// <summary>
            /// Sets one button's held state through APlayer.SetState. The button is one of the
            /// ControllerState constants, such as ControllerState.ATTACK, and the ActionsController
            /// that Start builds around this player acts on it.
            /// </summary>
            public void Press(int button, bool down)
            {
                SetState(down, button);
            }

            /// <summary>
            /// Left empty because the test player has nothing to release.
            /// </summary>
            public override void Dispose() { }
        }

        public FighterTests(GameFixture fixture)
        {
            this.fixture = fixture;
            game = fixture.Game;
        }

        /// <summary>
        /// Starts a local match of two fighters and gives each a test player, once both stand in the level.
        /// </summary>
        PlayableCharacter[] Start(out TestPlayer[] players)
        {
            fixture.StartMatch("Frag limit");
            // Waits up to 300 frames while any fighter's statistics still report it dead, so both
            // fighters stand in the level before their controllers are replaced.
            for (int i = 0; i < 300 && game.GameManager.Statistics.Any(s => s.Dead); i++)
            {
                fixture.Step(1);
            }
            // StartMatch names the two fighters "Fighter 0" and "Fighter 1", so both keys exist
            // after it.
            PlayableCharacter[] fighters = { game.characters["Fighter 0"], game.characters["Fighter 1"] };
            players = new TestPlayer[2];
            for (int i = 0; i < 2; i++)
            {
                players[i] = new TestPlayer();
                // The new controller is fed by the test player, so the fighter acts only on the
                // buttons the test presses, not on the keys StartMatch assigned.
                fighters[i].Actions = new ActionsController(fighters[i], players[i]);
            }
            return fighters;
        }

        [Fact]
        public void TakesOverlapAndThoseStartedOnceEndWithProgressToOne()
        {
            // A fresh player over the game's shared animation data, so this test needs no fighter
            // and no match.
            MultiAnimationPlayer player = new MultiAnimationPlayer(game.AnimData);
            int hand = game.AnimData.skinningData.BoneIndices["Hand_R_0"];
            player.StartTake("Idle");
            player.Update(TimeSpan.FromSeconds(0.1));
            // The hand's position after 0.1 s of Idle alone, used as the reference for the punch's
            // reach.
            Vector3 idleHand = player.GetWorldTransforms()[hand].Translation;

            // The second argument makes Punch run once, which is what lets it stop with its
            // progress at 1 further down.
            player.StartTake("Punch", true);
            Assert.Equal(0f, player.GetTakeProgress("Punch"));
            player.Update(TimeSpan.FromSeconds(0.2));
            Assert.True(player.IsTakeRunning("Idle"));
            // After 0.2 s the progress is near 0.25, so Punch lasts about 0.8 s, and Idle keeps
            // running beside it.
            Assert.InRange(player.GetTakeProgress("Punch"), 0.24f, 0.26f);
            // the upper body take moves the fist out in front, over the idle
            Assert.True(player.GetWorldTransforms()[hand].Translation.X > idleHand.X + 0.3f);

            // Starting Idle again does not cut Punch short; the next 0.7 s takes Punch to 0.9 s,
            // past its end.
            player.StartTake("Idle");
            Assert.True(player.IsTakeRunning("Punch"));
            player.Update(TimeSpan.FromSeconds(0.7));
            Assert.False(player.IsTakeRunning("Punch"));
            Assert.Equal(1f, player.GetTakeProgress("Punch"));
            Assert.True(player.IsTakeRunning("Idle"));

            // a looping take runs on until a take moving all its bones replaces it
            player.StartTake("Jump_in");
            player.Update(TimeSpan.FromSeconds(3));
            Assert.True(player.IsTakeRunning("Jump_in"));
            Assert.False(player.IsTakeRunning("Idle"));
            // Jump_end replaces Jump_in as soon as it is started, before any Update.
            player.StartTake("Jump_end", true);
            Assert.False(player.IsTakeRunning("Jump_in"));
        }

        [Fact]
        public void PunchStunsAndKnocksBackTheFighterInFront()
        {
            TestPlayer[] players;
            PlayableCharacter[] fighters = Start(out players);
            try
            {
                // Fighter 0 punches fighter 1 with the attack button of its own test player.
                Punch(players[0], fighters[0], fighters[1]);
            }
            finally
            {
                fixture.BackToMenus();
            }
        }

        void Punch(TestPlayer player, PlayableCharacter hitter, PlayableCharacter hit)
        {
            // away from the level's power-ups
            hitter.Respawn(new Vector2(-2.2f, 0.1f));
            // The hit fighter stands 0.45 to the right of the hitter. After 30 frames of settling,
            // the hitter must face Direction -1, the facing its punch needs to reach that side.
            hit.Respawn(new Vector2(-1.75f, 0.1f));
            fixture.Step(30);
            Assert.Equal(-1, hitter.Direction);
            PlayableCharacter punchedBy = null;
            // GotPunch hands over the punching fighter, so the credit is checked apart from
            // LastContactWith.
            hit.GotPunch += (victim, by) => punchedBy = by;
            float before = hit.Position.X;

            // Holding attack is the only input; the loop allows up to 10 frames for the punch to
            // start and the fist to connect.
            player.Press(ControllerState.ATTACK, true);
            for (int i = 0; i < 10 && !hit.Actions.Status.Stunned; i++)
            {
                fixture.Step(1);
            }
            Assert.True(hit.Actions.Status.Stunned);
            Assert.Same(hitter, punchedBy);
            Assert.Same(hitter, hit.LastContactWith);
            Assert.True(hit.AnimPlayer.IsTakeRunning("Get_Hit_Bottom"));
            fixture.Step(5);
            // Five frames after the hit, the fighter must have moved more than 0.05 to the right,
            // away from the hitter.
            Assert.True(hit.Position.X > before + 0.05f);

            // the other hand follows while the first punch runs
            player.Press(ControllerState.ATTACK, false);
            fixture.Step(1);
            // Releasing for one frame and pressing again counts as a new press while Punch runs;
            // Double_Punch must be running one frame later.
            player.Press(ControllerState.ATTACK, true);
            fixture.Step(1);
            Assert.True(hitter.AnimPlayer.IsTakeRunning("Double_Punch"));
            player.Press(ControllerState.ATTACK, false);

            // standing up again 1.5 s after landing
            for (int i = 0; i < 150 && hit.Actions.Status.Stunned; i++)
            {
                fixture.Step(1);
            }
            // Up to 150 frames are allowed for the stun to end on its own, and the fighter must
            // then be back in Idle.
            Assert.False(hit.Actions.Status.Stunned);
            Assert.True(hit.AnimPlayer.IsTakeRunning("Idle"));
        }

        [Fact]
        public void PowerUpShowsItsPopUpForAWhileAndInvisibilityHidesIt()
        {
            TestPlayer[] players;
            PlayableCharacter fighter = Start(out players)[0];
            try
            {
                fighter.Respawn(new Vector2(2.2f, 0.1f));
                fixture.Step(10);
                // The power-up is granted straight through the controller, without any pickup in
                // the level.
                fighter.Actions.SetPowerUp(PowerUpType.SuperSpeed);
                fixture.Step(1);
                Assert.Equal("Super Speed", fighter.PopUp.Text);
                fixture.Step(70);
                // The pop-up names the power-up the frame after it is granted, and is empty again
                // 70 frames later.
                Assert.Equal(string.Empty, fighter.PopUp.Text);

                fighter.PopUp.SetText("DOUBLE KILL");
                // A pop-up text already showing must be cleared by Invisibility within 20 frames,
                // with FadeOut at 0 by then.
                fighter.Actions.SetPowerUp(PowerUpType.Invisibility);
                fixture.Step(20);
                Assert.Equal(string.Empty, fighter.PopUp.Text);
                Assert.Equal(0f, fighter.FadeOut);
            }
            finally
            {
                fixture.BackToMenus();
            }
        }

        [Fact]
        public void MutedSoundsDoNotPlay()
        {
            // PlaySoundEffect reports whether a sound played, so true means the Punch effect
            // exists and sound is on.
            Assert.True(game.SoundPlayer.PlaySoundEffect("Punch", Vector2.Zero));
            game.SoundPlayer.Muted = true;
            try
            {
                Assert.False(game.SoundPlayer.PlaySoundEffect("Punch", Vector2.Zero));
            }
            finally
            {
                // Restored in finally, because every later test shares this sound player.
                game.SoundPlayer.Muted = false;
            }
        }
    }
}
