/*
 * Runs queued actions on a fixed set of threads that all wait on the openTasks monitor. Idle
 * threads form a line in workerThreads. Only the thread at its head may take the next action, and
 * it rejoins at the tail after running it, so idle threads are served in turn. Dispose blocks new
 * tasks, waits until the queue is empty, then lets the threads exit and joins them. runTasks
 * relies on this inside a Future task to run a list and then report on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace RenraVo.SimpleUi.Util
{
    public sealed class SimpleThreadPool : IDisposable
    {
        private readonly LinkedList<Action> openTasks = new LinkedList<Action>();
        private readonly LinkedList<Thread> workerThreads;
        private readonly Thread[] allThreads; // workerThreads holds only the idle ones
        private bool blockAddingNewTasks;

        private bool isPoolDisposed;

        public SimpleThreadPool(int nrOfParallelTasks)
        {
            workerThreads = new LinkedList<Thread>();
            for (var i = 0; i < nrOfParallelTasks; i++)
            {
                var thread = new Thread(DoWork) { Name = "WorkerThread " + i };
                thread.Start();
                workerThreads.AddLast(thread);
            }
            // Snapshot taken while no task has been queued, so it holds every thread and Dispose
            // can also join threads that are busy.
            allThreads = new Thread[nrOfParallelTasks]; workerThreads.CopyTo(allThreads, 0);
        }

        public static void runTasks(List<Action> tasks, int maxParallelTasks, Action onAllTasksFinished)
        {
            MainThread.getInstance(); //make sure it's initialized on the main thread!
            new Future<bool>().setTask(() =>
            {
                // Leaving the using block calls Dispose, which returns only after every queued
                // task was taken and every worker has finished and exited, so onAllTasksFinished
                // is posted afterwards.
                using (var pool = new SimpleThreadPool(maxParallelTasks))
                {
                    foreach (var task in tasks)
                    {
                        pool.QueueTask(task);
                    }
                }
                MainThread.InvokeAsync(onAllTasksFinished);
                return true;
            }).startTask();
        }

        public int getOpenTasksCount()
        {
            lock (openTasks)
            {
                return openTasks.Count;
            }
        }

        public void QueueTask(Action task)
        {
            lock (openTasks)
            {
                if (blockAddingNewTasks) throw new InvalidOperationException("This Pool instance is in the process of being disposed, can't add anymore");
                if (isPoolDisposed) throw new ObjectDisposedException("This Pool instance has already been disposed");

                openTasks.AddLast(task);
                // Wakes every waiting worker; only the head of workerThreads takes the task, and
                // the others wait again. It also wakes a Dispose that is waiting for the queue to
                // empty.
                Monitor.PulseAll(openTasks);
            }
        }

        private void DoWork()
        {
            Action wi = null;
            while (true)
            {
                lock (openTasks)
                {
                    while (true)
                    {
                        if (isPoolDisposed)
                            return;

                        // With idle line [A, B] and one task, only A takes it; B keeps waiting
                        // until it becomes the head.
                        if (workerThreads.First != null && ReferenceEquals(Thread.CurrentThread, workerThreads.First.Value) && openTasks.Count > 0)
                        {
                            wi = openTasks.First.Value;
                            openTasks.RemoveFirst();
                            workerThreads.RemoveFirst();
                            // Lets the new head check for more tasks and lets Dispose see the
                            // queue shrink.
                            Monitor.PulseAll(openTasks);
                            break;
                        }

                        Monitor.Wait(openTasks);
                    }
                }
                // Runs outside the lock so QueueTask and other workers can proceed meanwhile.
                wi();
                lock (openTasks)
                {
                    workerThreads.AddLast(Thread.CurrentThread);
                }
                wi = null;
            }
        }

        public void Dispose()
        {
            var wasFirstDispose = false;
            lock (openTasks)
            {
                if (!isPoolDisposed)
                {
                    GC.SuppressFinalize(this);

                    blockAddingNewTasks = true;
                    while (openTasks.Count > 0) Monitor.Wait(openTasks);

                    // Workers return at their next check, including idle ones woken by the pulse;
                    // a busy worker finishes its action first.
                    isPoolDisposed = true;
                    Monitor.PulseAll(openTasks);
                    wasFirstDispose = true;
                }
            }

            if (wasFirstDispose)
            {
                foreach (var thread in allThreads)
                {
                    thread.Join();
                }
            }
        }

        public void AbortAndCancelAllTasks()
        {
            lock (openTasks)
            {
                // Only threads currently idle in workerThreads are aborted; threads running an
                // action are not in that list.
                foreach (var thread in workerThreads)
                {
                    thread.Abort();
                }
            }
        }
    }
}
