/*
 * Routes work items to one OneTimeWorker per priority level, all created with the game in the
 * constructor. The most recently constructed scheduler becomes the static Current, through which
 * other code schedules. ScheduleSynchronized routes the same way but under a spin lock.
 */
using Microsoft.Xna.Framework;
using BrariTro.Util;

namespace BrariTro.Episode1.Components
{
    public class WorkItemScheduler
    {
        public static WorkItemScheduler Current { get ; private set; }

        public OneTimeWorker[] Workers { get; private set; }
        /// <summary>
        /// This is the highest valid priority index. With 2 priorities it is 1, and a priority
        /// outside 0..MaxPriority throws from the array access.
        /// </summary>
        public int MaxPriority { get { return Workers.Length - 1; } }

        SpinLock spinlock;

        internal WorkItemScheduler(Game game, int priorities)
        {
            Workers = new OneTimeWorker[priorities];
            for (int c = 0; c < priorities; c++)
            {
                Workers[c] = new OneTimeWorker(game);
            }

            spinlock = new SpinLock(100);
            Current = this;
        }

        public void Schedule(IWorkItem wi, int priority)
        {
            Workers[priority].Schedule(wi);
        }

        public void ScheduleSynchronized(IWorkItem wi, int priority)
        {
            spinlock.Lock();
            Workers[priority].Schedule(wi);
            spinlock.Unlock();
        }
    }
}
