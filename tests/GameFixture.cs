using System;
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
        static readonly MethodInfo runQueued = typeof(Microsoft.Xna.Framework.Game).Assembly
            .GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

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
        /// Runs frames of the game, and the work that other threads handed to the game thread.
        /// </summary>
        public void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Game.RunOneFrame();
                runQueued.Invoke(null, null);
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
