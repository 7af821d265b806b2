using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using BrariTro.Episode1;
using BrariTro.TextureMenu;
using Xunit;

namespace BrariTro.Tests
{
    /// <summary>
    /// The one game of the test process (../shared/MACHINE.md: one Game a process), stepped frame by frame
    /// from the tests, started as Program.Main starts it and waited for until its main menu shows.
    /// </summary>
    public class GameFixture : IDisposable
    {
        static readonly Type threading = typeof(Microsoft.Xna.Framework.Game).Assembly.GetType("Microsoft.Xna.Framework.Threading");
        static readonly MethodInfo runQueued = threading.GetMethod("Run", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        static readonly ICollection queued = (ICollection)threading.GetField("_queuedActions", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        public GameBrariTro Game { get; private set; }

        public GameFixture()
        {
            Game = new GameBrariTro();
            Stopwatch watch = Stopwatch.StartNew();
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

        public void Dispose()
        {
            Game.Exit();
            Game.Dispose();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
