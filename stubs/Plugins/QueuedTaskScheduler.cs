// Stand-in for QueuedTaskScheduler (ParallelExtensionsExtras): a FIFO scheduler that runs at most N tasks at once,
// either on a target scheduler or on N dedicated threads of its own.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace System.Threading.Tasks.Schedulers
{
    public sealed class QueuedTaskScheduler : TaskScheduler
    {
        readonly LinkedList<Task> queue = new LinkedList<Task>();
        readonly TaskScheduler target;
        readonly int maxConcurrency;
        readonly BlockingCollection<Task> threadQueue;
        int running;

        [ThreadStatic] static QueuedTaskScheduler worker;

        public QueuedTaskScheduler(TaskScheduler targetScheduler, int maxConcurrencyLevel) {
            if (targetScheduler == null) throw new ArgumentNullException(nameof(targetScheduler));
            if (maxConcurrencyLevel < 0) throw new ArgumentOutOfRangeException(nameof(maxConcurrencyLevel));
            target = targetScheduler;
            maxConcurrency = maxConcurrencyLevel == 0 ? Environment.ProcessorCount : maxConcurrencyLevel;
        }

        public QueuedTaskScheduler(int threadCount) {
            if (threadCount < 0) throw new ArgumentOutOfRangeException(nameof(threadCount));
            maxConcurrency = threadCount == 0 ? Environment.ProcessorCount : threadCount;
            threadQueue = new BlockingCollection<Task>();
            for (int i = 0; i < maxConcurrency; i++) {
                new Thread(threadLoop) { IsBackground = true, Name = "QueuedTaskScheduler Thread " + i }.Start();
            }
        }

        public override int MaximumConcurrencyLevel { get { return maxConcurrency; } }

        void threadLoop() {
            worker = this;
            foreach (var t in threadQueue.GetConsumingEnumerable()) TryExecuteTask(t);
        }

        protected override void QueueTask(Task task) {
            if (threadQueue != null) { threadQueue.Add(task); return; }
            lock (queue) {
                queue.AddLast(task);
                if (running >= maxConcurrency) return;
                running++;
            }
            Task.Factory.StartNew(drain, CancellationToken.None, TaskCreationOptions.None, target);
        }

        // One drainer per concurrency slot; it runs queued tasks in FIFO order until the queue is empty.
        void drain() {
            worker = this;
            try {
                while (true) {
                    Task next;
                    lock (queue) {
                        if (queue.Count == 0) { running--; return; }
                        next = queue.First.Value;
                        queue.RemoveFirst();
                    }
                    TryExecuteTask(next);
                }
            } finally { worker = null; }
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) {
            // Inlining would bypass the cap, so only a worker of this scheduler may run a not-yet-queued task at once.
            return worker == this && !taskWasPreviouslyQueued && TryExecuteTask(task);
        }

        protected override bool TryDequeue(Task task) {
            if (threadQueue != null) return false;
            lock (queue) return queue.Remove(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks() {
            if (threadQueue != null) return threadQueue.ToArray();
            lock (queue) return queue.ToArray();
        }
    }
}
