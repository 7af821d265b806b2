/*
 * Covers the level data and the logic built on it. A level file loaded without physics, then saved
 * and loaded again, must save to the same text. The waypoint graph's Dijkstra is checked against a
 * Bellman-Ford pass and against a small graph in which a queued node's distance drops.
 * PseudoRandom ranges must include both bounds, and power-ups are stepped by hand in quarter
 * seconds. A computer fighter in a full match must walk and punch. Tests that add components
 * remove them in finally, so the shared game is left as it was found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrariTro.Episode1.Components;
using BrariTro.Episode1.Controller.AI;
using BrariTro.Episode1.Levels;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

namespace BrariTro.Tests
{
    /// <summary>
    /// The level files, the level editor's read and write path, the computer players' waypoint graph and the power-up timing.
    /// </summary>
    [Collection("Game")]
    public class LevelTests
    {
        readonly GameFixture fixture;

        public LevelTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void LevelReadWithoutPhysicsSavedAndReadAgainIsTheSame()
        {
            // A snapshot of the components, so the level's parts can be told apart and removed
            // afterwards.
            List<IGameComponent> before = fixture.Game.Components.ToList();
            string saved = Path.Combine(Path.GetTempPath(), "LevelTests_Level2.xml");
            string savedAgain = Path.Combine(Path.GetTempPath(), "LevelTests_Level2_again.xml");
            try
            {
                // The final false loads the level without physics, which is why the platform tiles
                // counted below have no body.
                Level level = LevelConfig.LoadLevel(Path.Combine(AppContext.BaseDirectory, "Levels", "Level2.xml"), fixture.Game, false);

                // the level puts its parts into the game; the particles drawn with the characters are the game's to place
                List<IGameComponent> parts = fixture.Game.Components.Except(before).ToList();
                // Expects one tile, power-up and background item for each config entry, the fluid,
                // one background and one particle effect.
                Assert.Equal(level.Config.Platforms.Count, parts.OfType<PlatformTile>().Count(p => p.body == null));
                Assert.Equal(level.Config.PowerUpConfigs.Count, parts.OfType<PowerUp>().Count());
                Assert.Equal(level.Config.BackgroundItems.Count, parts.OfType<BackgroundItem>().Count());
                Assert.Contains(level.Fluid, parts);
                Assert.Single(parts.OfType<Background>());
                Assert.Equal(1, parts.Count(c => c.GetType().Name == "ParticleEffect"));
                Assert.True(level.Config.Respawns.Count >= 4);
                Assert.Equal(8, level.Config.Platforms[3].Transforms.Rotation.Z);

                // the level editor hands the game its own content manager
                ContentManager content = fixture.Game.Content;
                ContentManager editorContent = new ContentManager(fixture.Game.Services, "Content");
                // LoadComponents must make the editor's content manager the game's Content; the
                // original is handed back at once so later tests keep the game's own.
                fixture.Game.LoadComponents(editorContent, typeof(BackgroundItem));
                Assert.Same(editorContent, fixture.Game.Content);
                fixture.Game.LoadComponents(content, typeof(BackgroundItem));

                level.Config.SaveLevel(saved);
                Level again = LevelConfig.LoadLevel(saved, fixture.Game, false);
                again.Config.SaveLevel(savedAgain);

                // Two saves are compared rather than the original file, so the hand-written file's
                // formatting does not matter; from the first save on, loading and saving must
                // change nothing.
                Assert.Equal(File.ReadAllText(saved), File.ReadAllText(savedAgain));
                Assert.Equal(level.Config.Fluid.Position, again.Config.Fluid.Position);
                Assert.Equal(level.Config.HudTextColors, again.Config.HudTextColors);
                // Values derived on load, such as the camera's look-at and a particle setting read
                // through Deserialize, must survive the round trip too.
                Assert.Equal(level.Config.ViewConfig.CameraConfig.CameraLookAt(), again.Config.ViewConfig.CameraConfig.CameraLookAt());
                Assert.Equal(level.Config.Particles[1].Deserialize().MaxParticles, again.Config.Particles[1].Deserialize().MaxParticles);
            }
            finally
            {
                // Removed and disposed even after a failure, so the level does not update or draw
                // during later tests.
                foreach (IGameComponent added in fixture.Game.Components.Except(before).ToList())
                {
                    fixture.Game.Components.Remove(added);
                    (added as IDisposable)?.Dispose();
                }
                // File.Delete does not throw when the file was never written.
                File.Delete(saved);
                File.Delete(savedAgain);
            }
        }

        [Fact]
        public void DijkstraGivesTheShortestPathsOfTheLevelWaypoints()
        {
            Waypoints waypoints = new Waypoints("Levels\\Level1Waypoints.xml");
            WPNode first = waypoints.AllWaypoints.Values.First();

            // Runs from an arbitrary node; the check below does not depend on which one.
            waypoints.Dijkstra(first);

            // Bellman-Ford on the same graph
            Dictionary<WPNode, float> expected = waypoints.ToDictionary(n => n, n => n == first ? 0 : float.PositiveInfinity);
            // Relaxing every edge Count times is enough for Bellman-Ford, since a shortest path
            // has fewer edges than there are nodes; Siblings are the edges leaving a node,
            // weighted by Euclidean distance.
            for (int i = 0; i < expected.Count; i++)
            {
                foreach (WPNode u in waypoints)
                {
                    foreach (WPNode v in u.Siblings)
                    {
                        expected[v] = Math.Min(expected[v], expected[u] + Vector2.Distance(u.Position, v.Position));
                    }
                }
            }
            foreach (WPNode node in waypoints)
            {
                Assert.Equal(expected[node], node.Distance, 3);
                float length = 0;
                // Following DijkstraPredcessor back to the source must add up to the node's
                // Distance, so the predecessors form an actual shortest path.
                for (WPNode n = node; n != first; n = n.DijkstraPredcessor)
                {
                    length += Vector2.Distance(n.Position, n.DijkstraPredcessor.Position);
                }
                Assert.Equal(node.Distance, length, 3);
            }
        }

        [Fact]
        public void DijkstraTakesTheNodeWhoseDistanceDroppedAfterItWasQueued()
        {
            // queued in the order S, A, X, Z, B: X is first reached over the detour A, then over B
            Waypoints waypoints = new Waypoints();
            string[] names = { "S", "A", "X", "Z", "B" };
            Vector2[] positions = { new Vector2(0, 0), new Vector2(0, 5), new Vector2(2, 0), new Vector2(3, 0), new Vector2(1, 0) };
            for (int i = 0; i < names.Length; i++)
            {
                waypoints.AllWaypoints.Add(names[i], new WPNode { Name = names[i], Position = positions[i] });
            }
            Dictionary<string, WPNode> n = waypoints.AllWaypoints;
            n["S"].ConnectTo(n["A"]);
            n["A"].ConnectTo(n["X"]);
            n["S"].ConnectTo(n["B"]);
            n["B"].ConnectTo(n["X"]);
            n["X"].ConnectTo(n["Z"]);

            // Through A, X lies at 5 + 5.39 = 10.39; through B, at 1 + 1 = 2. So Z must end at 2 +
            // 1 = 3, with B as X's predecessor.
            waypoints.Dijkstra(n["S"]);

            Assert.Equal(3, n["Z"].Distance, 3);
            Assert.Same(n["B"], n["X"].DijkstraPredcessor);
        }

        [Fact]
        public void PseudoRandomInARangeStaysBetweenMinAndMax()
        {
            PseudoRandom random = new PseudoRandom();
            // 200 draws of GetInt32(3, 5) must produce exactly 3, 4 and 5, so both bounds can come
            // out.
            int[] values = Enumerable.Range(0, 200).Select(i => random.GetInt32(3, 5)).ToArray();
            Assert.Equal(new[] { 3, 4, 5 }, values.Distinct().OrderBy(v => v));
        }

        [Fact]
        public void PowerUpsShowAfterTheirWaitAtMostMaxOnScreenForShowTime()
        {
            PowerUpConfig config = PowerUpConfig.Default(Vector3.Zero);
            config.MinTimeBeforeShow = 1;
            config.MaxTimeBeforeShow = 2;
            config.ShowTime = 3;
            // Each wait is drawn between 1 and 2 s, each showing lasts 3 s, and at most one
            // power-up is shown at a time. Both power-ups get the same list they are added to.
            config.MaxPowerUpsOnScreen = 1;
            List<PowerUp> powerUps = new List<PowerUp>();
            powerUps.Add(new PowerUp(fixture.Game, config, 0, powerUps, false));
            powerUps.Add(new PowerUp(fixture.Game, config, 1, powerUps, false));
            Assert.All(powerUps, p => Assert.InRange(p.TimeToVisible, 1, 2));
            Assert.All(powerUps, p => Assert.NotEqual(PowerUpType.None, p.NextType));
            Assert.All(powerUps, p => Assert.False(p.Visible));

            // Each Update advances 0.25 s of elapsed game time, so the 60 steps cover 15 s.
            GameTime step = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.25));
            float[] shownAt = { -1, -1 };
            List<float> shownFor = new List<float>();
            for (int i = 1; i <= 60; i++)
            {
                float time = i * 0.25f;
                for (int p = 0; p < 2; p++)
                {
                    bool wasVisible = powerUps[p].Visible;
                    powerUps[p].Update(step);
                    // shownAt records the time a power-up turns visible, and shownFor the time
                    // until it hides. Each hiding must draw a new wait of 1 to 2 s.
                    if (!wasVisible && powerUps[p].Visible)
                    {
                        shownAt[p] = time;
                    }
                    else if (wasVisible && !powerUps[p].Visible)
                    {
                        shownFor.Add(time - shownAt[p]);
                        Assert.InRange(powerUps[p].TimeToVisible, 1, 2);
                    }
                }
                Assert.True(powerUps.Count(p => p.Visible) <= 1);
                // By 2 s at least one wait has run out, and the cap allows only one power-up on
                // screen.
                if (time == 2)
                {
                    Assert.Single(powerUps, p => p.Visible);
                }
            }
            // Over 15 s at least three showings must end, each exactly 3 s long, and both
            // power-ups must have shown at least once.
            Assert.True(shownFor.Count >= 3);
            Assert.All(shownFor, t => Assert.Equal(3, t, 3));
            Assert.All(shownAt, t => Assert.True(t > 0));
        }

        [Fact]
        public void ComputerPlayerWalksTheWaypointsAndPunchesWhoIsNear()
        {
            // true ticks the computer box for Fighter 1.
            fixture.StartMatch("Frag limit", true);
            try
            {
                Assert.IsType<AIPlayer>(fixture.Game.players["Fighter 1"]);
                PlayableCharacter computer = fixture.Game.characters["Fighter 1"];
                PlayableCharacter foe = fixture.Game.characters["Fighter 0"];
                int punches = 0;
                foe.GotPunch += (self, by) => punches += by == computer ? 1 : 0;
                Vector2 start = computer.Position;
                float walked = 0;
                // Runs up to 3600 frames and stops at the first punch. walked keeps the farthest
                // distance reached from the start, so a walk out and back still counts.
                for (int i = 0; i < 3600 && punches == 0; i++)
                {
                    fixture.Step(1);
                    walked = Math.Max(walked, Vector2.Distance(start, computer.Position));
                }
                Assert.True(walked > 0.5f, "the computer player stood still");
                Assert.True(punches > 0, "the computer player never punched its foe");
            }
            finally
            {
                fixture.BackToMenus();
            }
        }
    }
}
