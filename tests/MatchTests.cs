/*
 * Plays whole matches on the shared game through GameFixture: StartMatch opens a match of the
 * given type, GameStateManager.Kill stages each fall at once, and Step runs frames until the match
 * sees its own end and the EndGame menu shows. Limits such as kills, lives and minutes are read
 * from the menu lists' selected values, so the tests follow whatever those lists hold. The outcome
 * is checked where a player sees it: the two cup icons on the end screen, the status text and the
 * HUD. Each test ends with BackToMenus, so the next test in the "Game" collection starts from the
 * menus.
 */
using System;
using System.IO;
using System.Linq;
using BrariTro.Episode1;
using BrariTro.Episode1.Components;
using BrariTro.TextureMenu;
using ExternalClasses.Sounds;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SocialNetwork;
using Xunit;

namespace BrariTro.Tests
{
    /// <summary>
    /// The rules of a match (GameStateManager): each game type's end, the end game's winner, kill streaks.
    /// </summary>
    [Collection("Game")]
    public class MatchTests
    {
        readonly GameFixture fixture;
        readonly GameBrariTro game;

        public MatchTests(GameFixture fixture)
        {
            this.fixture = fixture;
            game = fixture.Game;
        }

        /// <summary>
        /// Runs one frame at a time, for at most 300 frames, because the end is found during an
        /// update and not inside Kill. It then fails unless GameOver is set and EndGame is the
        /// current menu.
        /// </summary>
        void StepUntilOver(GameStateManager match)
        {
            for (int i = 0; i < 300 && !match.GameOver; i++)
            {
                fixture.Step(1);
            }
            Assert.True(match.GameOver);
            Assert.Equal("EndGame", MenuManager.Current.ActualMenu);
        }

        /// <summary>
        /// Gives the visibility of the first two end-game icons in Statistics order, so {true,
        /// false} means the first fighter got the cup and {false, true} the second.
        /// </summary>
        bool[] Cups()
        {
            return game.EndGameMenu.IconsImages.Take(2).Select(c => c.Visible).ToArray();
        }

        [Fact]
        public void FragLimitEndsAtTheLimitAndTheWinnerShares()
        {
            GameStateManager match = fixture.StartMatch("Frag limit");
            // The limit is not a fixed number: MaxKills must equal the kills list's selected
            // value.
            Assert.Equal(int.Parse(game.ListKillsCount.SelectedValue), match.MaxKills);
            PlayerStats winner = match.Statistics[0], loser = match.Statistics[1];
            // MaxKills - 1 kills leave the winner one short, for example four kills with a limit
            // of 5. The two frames stepped next let updates run before the check that the match is
            // still going.
            for (int i = 0; i < match.MaxKills - 1; i++)
            {
                match.Kill(loser, winner.Character);
            }
            fixture.Step(2);
            Assert.False(match.GameOver);
            // This kill reaches MaxKills, and the match must end within the following frames.
            match.Kill(loser, winner.Character);
            StepUntilOver(match);

            Assert.Equal(match.MaxKills, winner.Kills);
            Assert.Equal(new[] { true, false }, Cups());
            // A win by the first fighter produces a "You won" status, the share button shows, and
            // ShareAchievements must put that exact status last in StatusShare.Shared.
            Assert.StartsWith("You won BrariTro's Frag limit", game.PlayerAchievementsStatus);
            Assert.True(MenuManager.Current.Displayables["buttonShare"].Visible);
            game.ShareAchievements();
            Assert.Equal(game.PlayerAchievementsStatus, StatusShare.Shared.Last());
            fixture.BackToMenus();
        }

        [Fact]
        public void TimeLimitCountsDownToZeroAndTiesGoToFewerDeaths()
        {
            GameStateManager match = fixture.StartMatch("Time limit");
            // The first two characters of the time list's value are read as minutes. The start may
            // already have used up to 30 seconds of that time.
            int minutes = int.Parse(game.ListLevelTime.SelectedValue.Substring(0, 2));
            Assert.InRange(match.RemainingTime, TimeSpan.FromMinutes(minutes) - TimeSpan.FromSeconds(30), TimeSpan.FromMinutes(minutes));
            TimeSpan was = match.RemainingTime;
            fixture.Step(3);
            Assert.True(match.RemainingTime < was);

            PlayerStats first = match.Statistics[0], second = match.Statistics[1];
            // first kills second and second kills first, so the kills stand at 1 to 1.
            match.Kill(second, first.Character);
            match.Kill(first, second.Character);
            // A null killer counts the death but credits no kill: first now has 2 deaths against
            // second's 1, with kills still level, so the cup goes to second.
            match.Kill(first, null);
            // With 1.5 seconds left, one frame later the HUD must read "01." and a single digit,
            // seconds with tenths, before the clock reaches zero.
            match.RemainingTime = TimeSpan.FromSeconds(1.5);
            fixture.Step(1);
            Assert.Matches(@"^01\.\d$", game.Hud.Time);
            StepUntilOver(match);

            Assert.Equal(first.Kills, second.Kills);
            Assert.Equal(new[] { false, true }, Cups());
            Assert.StartsWith("Fighter 0's BrariTro Time limit", game.PlayerAchievementsStatus);
            fixture.BackToMenus();
        }

        [Fact]
        public void LiveLimitEndsWithOneFighterLeft()
        {
            GameStateManager match = fixture.StartMatch("Live limit");
            PlayerStats winner = match.Statistics[0], loser = match.Statistics[1];
            int lives = int.Parse(game.ListLivesCount.SelectedValue);
            // Each fighter starts with the lives list's selected value.
            Assert.Equal(lives, loser.Lives);
            match.Kill(loser, winner.Character);
            fixture.Step(2);
            // One lost life must show on the HUD as the lives left, for example "2" out of 3,
            // under the label "Fighter 1".
            Assert.Equal((lives - 1).ToString(), game.Hud.ScorePlayers[1].Text);
            Assert.Equal("Fighter 1", game.Hud.LabelPlayers[1].Text);
            // Starting from 1, this loop takes the rest of the loser's lives, so the loser ends
            // with none.
            for (int i = 1; i < lives; i++)
            {
                match.Kill(loser, winner.Character);
            }
            StepUntilOver(match);

            Assert.True(loser.Eliminated);
            // Position 2 is last of the two fighters.
            Assert.Equal(2, loser.Position);
            Assert.Equal(new[] { true, false }, Cups());
            fixture.BackToMenus();
        }

        [Fact]
        public void LiveLimitEndsWhenTheLastTwoFallInOneUpdate()
        {
            GameStateManager match = fixture.StartMatch("Live limit");
            // Both fighters lose a life in every round, so both reach zero before any frame runs.
            // The match must still end even though no single survivor is left.
            for (int i = 0; i < int.Parse(game.ListLivesCount.SelectedValue); i++)
            {
                match.Kill(match.Statistics[0], null);
                match.Kill(match.Statistics[1], null);
            }
            StepUntilOver(match);
            fixture.BackToMenus();
        }

        [Fact]
        public void FirstFallIsFirstBloodAndStreaksInterruptTheMusicThenItGoesOn()
        {
            GameStateManager match = fixture.StartMatch("Time limit");
            fixture.Step(2);
            Assert.False(match.FirstBlood);
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
            Song music = MediaPlayer.Queue.ActiveSong;
            PlayerStats killer = match.Statistics[0], victim = match.Statistics[1];
            // Places the victim one unit off the fluid's Y position, then waits up to 30 frames
            // for it to die. The death comes from the level, so it counts as first blood and the
            // killer gets no kill.
            victim.Character.Respawn(new Vector2(0, game.ActualLevel.Fluid.Config.Position.Y - 1));
            for (int i = 0; i < 30 && !victim.Dead; i++)
            {
                fixture.Step(1);
            }
            Assert.True(match.FirstBlood);
            Assert.Equal(1, victim.Deaths);
            Assert.Equal(0, killer.Kills);

            // Only the second and third kills of the streak are checked against this table,
            // because the check runs only for i of 1 and 2.
            string[] popUps = { null, "DOUBLE KILL", "TRIPPLE KILL" };
            for (int i = 0; i < 8; i++)
            {
                match.Kill(victim, killer.Character);
                if (i > 0 && i < popUps.Length)
                {
                    Assert.Equal(popUps[i], killer.Character.PopUp.Text);
                }
                // The music is interrupted only on the eighth straight kill (i == 7). That same
                // kill shows "CHUCK NORRIS KILL" and changes the active song.
                Assert.Equal(i == 7, MusicPlayer.Interrupted);
            }
            Assert.Equal("CHUCK NORRIS KILL", killer.Character.PopUp.Text);
            Assert.Equal(8, killer.BestKillStreak);
            Assert.NotEqual(music, MediaPlayer.Queue.ActiveSong);

            // The killer's own fall resets KillStreak to 0, while BestKillStreak keeps 8.
            match.Kill(killer, null);
            Assert.Equal(0, killer.KillStreak);
            Assert.Equal(8, killer.BestKillStreak);
            // Steps up to 600 frames until the interruption ends. After that, the song that played
            // before must be active and playing again.
            for (int i = 0; i < 600 && MusicPlayer.Interrupted; i++)
            {
                fixture.Step(1);
            }
            Assert.Equal(music, MediaPlayer.Queue.ActiveSong);
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
            // Leaving by LeaveGame still reaches EndGame, but the share button stays hidden.
            game.LeaveGame();
            fixture.Step(1);
            Assert.Equal("EndGame", MenuManager.Current.ActualMenu);
            Assert.False(MenuManager.Current.Displayables["buttonShare"].Visible);
            fixture.BackToMenus();
        }

        [Fact]
        public void EscapePausesTheMatchSwitchToLevelResumesAndF4WritesThePicture()
        {
            GameStateManager match = fixture.StartMatch("Time limit");
            // Escape opens GamePaused, and ten frames later the remaining time has not moved.
            fixture.Press(Keys.Escape);
            Assert.Equal("GamePaused", MenuManager.Current.ActualMenu);
            TimeSpan paused = match.RemainingTime;
            fixture.Step(10);
            Assert.Equal(paused, match.RemainingTime);

            // SwitchToLevel goes back into the match, and the clock runs again.
            game.SwitchToLevel();
            fixture.Step(3);
            Assert.True(match.RemainingTime < paused);

            // Lists the screenshots taken before F4, so the single new file is the one F4 wrote.
            // More than two distinct colors rules out a blank capture, and the file is deleted
            // afterwards.
            string[] before = Directory.GetFiles(".", "screenshot_*.png");
            fixture.Press(Keys.F4);
            string shot = Assert.Single(Directory.GetFiles(".", "screenshot_*.png").Except(before));
            using (Texture2D picture = Texture2D.FromFile(game.GraphicsDevice, shot))
            {
                Color[] pixels = new Color[picture.Width * picture.Height];
                picture.GetData(pixels);
                Assert.True(pixels.Distinct().Count() > 2, "the screenshot is blank");
            }
            File.Delete(shot);

            game.LeaveGame();
            Assert.Equal("EndGame", MenuManager.Current.ActualMenu);
            fixture.BackToMenus();
        }
    }
}
