/*
 * Defers callbacks so they run during the game's update pass. Any thread may Schedule work items
 * into a locked queue, and Update empties that queue each frame, running each item's Perform in
 * arrival order. The WorkItem classes wrap a callback with zero, one or two stored arguments. The
 * one-argument form can also put itself back into a pool queue after it runs.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace BrariTro.Episode1.Components
{
    public class OneTimeWorker : GameComponent
    {
        Queue<IWorkItem> workItems;
        public OneTimeWorker(Game game) : base(game)
        {
            // 32 is only the starting capacity; the queue grows as more items are scheduled.
            workItems = new Queue<IWorkItem>(32);
        }


        public void Schedule(IWorkItem wi)
        {
            lock (workItems)
                workItems.Enqueue(wi);
        }

        public override void Update(GameTime gameTime)
        {
            // Count is read outside the lock, so items scheduled while the loop runs are also run
            // in this same Update.
            while (workItems.Count > 0)
            {
                IWorkItem item;
                lock (workItems)
                    item = workItems.Dequeue();

                // Perform runs outside the lock, so a callback can Schedule further work without
                // waiting on it.
                item.Perform();
            }
        }
    }


    public class WorkItem : IWorkItem
    {
        public Action Callback { get; set; }

        public void Perform()
        {
            Callback.Invoke();
        }
    }

    public class WorkItem1<T1> :IWorkItem
    {
        public T1 Arg1 { get; set; }

        public Action<T1> Callback { get; set; }


        /// <summary>
        /// When set, Perform puts this item back into this queue after the callback, so the caller
        /// can take it out again instead of allocating a new item.
        /// </summary>
        public Queue<WorkItem1<T1>> Pool { get; set; }

        public void Perform()
        {
            Callback.Invoke(Arg1);

            //enqueue object to the pool again
            if (Pool != null)
                Pool.Enqueue(this);
        }
    }

    public class WorkItem2<T1, T2> : IWorkItem
    {
        public T1 Arg1 { get; set; }
        public T2 Arg2 { get; set; }
        public Action <T1, T2> Callback { get; set; }


        public void Perform()
        {
            Callback.Invoke(Arg1, Arg2);
        }
    }
}
