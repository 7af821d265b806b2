using System.Collections.Generic;

namespace ExternalClasses.Util
{
    /// <summary>
    /// Priority queue whose items may change their keys while queued (Dijkstra lowers the distances):
    /// DequeueMin takes the smallest item at the time of the call.
    /// </summary>
    public class PriorityQueue<T>
    {
        private List<T> items;
        private IComparer<T> comparer;

        public PriorityQueue(int capacity, IComparer<T> comparer)
        {
            items = new List<T>(capacity);
            this.comparer = comparer;
        }

        public int Count { get { return items.Count; } }

        public void EnqueueRange(IEnumerable<T> range)
        {
            items.AddRange(range);
        }

        /// <summary>
        /// Removes and returns the smallest item.
        /// </summary>
        public T DequeueMin()
        {
            int min = 0;
            for (int i = 1; i < items.Count; i++)
            {
                if (comparer.Compare(items[i], items[min]) < 0)
                    min = i;
            }
            T result = items[min];
            items[min] = items[items.Count - 1];
            items.RemoveAt(items.Count - 1);
            return result;
        }
    }
}
