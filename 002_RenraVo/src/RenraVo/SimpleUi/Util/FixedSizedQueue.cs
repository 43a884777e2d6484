/*
 * Thread-safe queue that keeps only the newest limit items; older ones are dropped on Enqueue.
 */
using System.Collections.Concurrent;

namespace RenraVo.SimpleUi.Util
{
    public class FixedSizedQueue<T>
    {
        private readonly ConcurrentQueue<T> queue = new ConcurrentQueue<T>();
        private readonly int limit;

        public FixedSizedQueue(int limit)
        {
            this.limit = limit;
        }

        public void Enqueue(T item)
        {
            queue.Enqueue(item);
            T dropped;
            while (queue.Count > limit && queue.TryDequeue(out dropped)) { }
        }

        public T[] ToArray()
        {
            return queue.ToArray();
        }
    }
}
