/*
 * Deferred call with three stored arguments. Perform invokes Callback with them and, when a Pool
 * queue is set, puts this instance back into it under a lock so it can be reused.
 */
using System;
using System.Collections.Generic;

namespace BrariTro.Episode1.Components
{
    public class WorkItem3<T1, T2, T3> : IWorkItem
    {
        public T1 Arg1 { get; set; }
        public T2 Arg2 { get; set; }
        public T3 Arg3 { get; set; }
        public Queue<WorkItem3<T1, T2, T3>> Pool { get; set; }
        public Action<T1, T2, T3> Callback { get; set; }

        #region IWorkItem Members

        public void Perform()
        {
            Callback(Arg1, Arg2, Arg3);

            if (Pool != null)
            {
                lock (Pool)
                    Pool.Enqueue(this);
            }
        }

        #endregion
    }
}
