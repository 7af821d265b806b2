/*
 * Raises Tick on the game loop each time Interval of game time has passed while running. Start
 * resets the count and schedules AddToGame, so the component is added to the game's components by
 * the scheduled callback. Stop only clears the flag; the component stays in the list.
 */
using System;
using Microsoft.Xna.Framework;
using BrariTro.Episode1.Components;

namespace CyviTia.Phone.Net
{
    /// <summary>
    /// A timer that ticks on the game loop: a game component that the game thread adds once started.
    /// </summary>
    public class XNATimer : GameComponent
    {
        TimeSpan elapsed;
        volatile bool running;

        public XNATimer(Game game)
            : base(game)
        {
        }

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            elapsed = TimeSpan.Zero;
            running = true;
            WorkItemScheduler.Current.Schedule(new WorkItem() { Callback = AddToGame }, 0);
        }

        public void Stop()
        {
            running = false;
        }

        void AddToGame()
        {
            if (!Game.Components.Contains(this))
                Game.Components.Add(this);
        }

        public override void Update(GameTime gameTime)
        {
            if (!running)
                return;

            elapsed += gameTime.ElapsedGameTime;
            if (elapsed >= Interval)
            {
                // Resetting to zero drops any overshoot: with 16 ms frames and a 40 ms interval,
                // Tick comes every 48 ms.
                elapsed = TimeSpan.Zero;
                if (Tick != null)
                    Tick(this, EventArgs.Empty);
            }
        }
    }
}
