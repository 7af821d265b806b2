using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using BrariTro.Episode1;
using BrariTro.Episode1.Components;
using BrariTro.TextureMenu;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BrariTro.Tests
{
    /// <summary>
    /// The one game of the test process (../shared/MACHINE.md: one Game a process), stepped frame by frame
    /// from the tests, started as Program.Main starts it and waited for until its main menu shows.
    /// </summary>
    public class GameFixture : IDisposable
    {
        /// <summary>
        /// MonoGame's internal Threading class holds the actions that loading threads post for the
        /// game thread. If these names are not found, the lookups give null and the first use
        /// throws.
        /// </summary>
        static readonly Type threading = typeof(Microsoft.Xna.Framework.Game).Assembly.GetType("Microsoft.Xna.Framework.Threading");
        static readonly MethodInfo runQueued = threading.GetMethod("Run", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        static readonly ICollection queued = (ICollection)threading.GetField("_queuedActions", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        public GameBrariTro Game { get; private set; }

        public GameFixture()
        {
            Game = new GameBrariTro();
            Stopwatch watch = Stopwatch.StartNew();
            // The game is stepped for up to 60 s until a menu shows. The 5 ms sleep gives the
            // loading threads time to post work.
            while (MenuManager.Current == null || MenuManager.Current.ActualMenu == null)
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(60))
                {
                    throw new TimeoutException("The game did not reach its main menu.");
                }
                Step(1);
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Runs frames of the game, and the work that loading threads hand to the game thread
        /// (as long as they keep handing it on, so that a load does not wait a frame a texture).
        /// </summary>
        public void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Game.RunOneFrame();
                bool loading = false;
                Stopwatch idle = Stopwatch.StartNew();
                // If nothing is queued right after the frame, the loop breaks at once. Once
                // anything has run, it keeps polling until 5 ms pass with nothing new queued, so a
                // load that posts every 3 ms is drained within the same step.
                while (idle.ElapsedMilliseconds < 5)
                {
                    if (queued.Count > 0)
                    {
                        runQueued.Invoke(null, null);
                        loading = true;
                        idle.Restart();
                    }
                    else if (!loading)
                    {
                        break;
                    }
                    Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// Starts a local match of two keyboard fighters, "Fighter 0" and "Fighter 1", on the first map with the
        /// lowest limits, as Choose player's Start does, and waits for the level; with computer, "Fighter 1"'s
        /// computer box is ticked.
        /// </summary>
        public GameStateManager StartMatch(string gameType, bool computer = false)
        {
            // StartGame replaces GameManager, so comparing against the old one shows when the
            // level has been created.
            GameStateManager before = Game.GameManager;
            Game.ListMaps.SelectedIndex = 0;
            Game.ListGameType.SelectedValue = gameType;
            Game.ListKillsCount.SelectedIndex = 0;
            Game.ListLivesCount.SelectedIndex = 0;
            Game.ListPlayerCount.SelectedValue = "2";
            for (int i = 0; i < 2; i++)
            {
                Game.PlayerNames[i].Text = "Fighter " + i;
                Game.ListCharacterModels[i].SelectedIndex = i;
                // Only "Fighter 1" can be a computer player.
                Game.AIStatuses[i].IsChecked = computer && i == 1;
            }
            Game.StartGame();
            // A new manager and a hidden mouse together mean the level runs. 3000 frames bound the
            // wait.
            for (int i = 0; i < 3000 && (Game.GameManager == before || Game.IsMouseVisible); i++)
            {
                Step(1);
            }
            Assert.False(Game.GameManager == before || Game.IsMouseVisible, "the level did not start");
            return Game.GameManager;
        }

        /// <summary>
        /// Presses keys one after another, each held for a frame (DesktopGL keeps the keys held down in a list;
        /// no real keyboard reaches Xvfb here).
        /// </summary>
        public void Press(params Keys[] keys)
        {
            // The cast and the lookup depend on DesktopGL's private key list.
            List<Keys> held = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            foreach (Keys key in keys)
            {
                // Each key is held for one frame and released for one frame, so the same key twice
                // in a row gives two presses.
                held.Add(key);
                Step(1);
                held.Remove(key);
                Step(1);
            }
        }

        /// <summary>
        /// Leaves the match, if one runs or is paused, and goes back to the main menu.
        /// </summary>
        public void BackToMenus()
        {
            // LeaveGame runs only while the manager is still a game component, that is while a
            // match runs or is paused.
            if (Game.Components.Contains(Game.GameManager))
            {
                Game.LeaveGame();
            }
            MenuManager.Current.SetMenu(MenuManager.Current.StartMenu, true);
            Step(2);
        }

        public void Dispose()
        {
            Game.Exit();
            Game.Dispose();
        }
    }

    /// <summary>
    /// Every class marked [Collection("Game")] gets this single GameFixture, built once for the
    /// whole run.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
