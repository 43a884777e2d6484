/*
 * Starts each Func<T> as a task on a given scheduler, by default one allowing
 * Environment.ProcessorCount tasks at once, and keeps every task in a concurrent queue. It runs
 * OnFinishedLastTask once on the main thread after all tasks added so far have completed. Each
 * added task enqueues a continuation over the current snapshot of tasks on a one-thread scheduler.
 * The first continuation that finds every task complete and a callback set clears the callback and
 * posts it. Exceptions from work are reported on the main thread, and the task yields default(T).
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using JetBrains.Annotations;
using UnityEngine;

namespace RenraVo.SimpleUi.Util
{
    /**
     * works like an async producer-consumer queue
     */
    public class TaskQueueV3<T>
    {
        private TaskScheduler taskScheduler;

        private CancellationTokenSource cancellationTokenSource;
        private ConcurrentQueue<Task> tasks = new ConcurrentQueue<Task>();

        public Action newTaskStarted;
        
        /**
         * The scheduler with max p threads parallel
         */
        private QueuedTaskScheduler lastTaskFinishedScheduler;

        private Action _OnFinishedLastTask;
        /// <summary>
        /// Captured at construction so the assertion below can show where an unused queue was
        /// created.
        /// </summary>
        private readonly System.Diagnostics.StackTrace creationStackTrace;

        public TaskQueueV3(TaskScheduler scheduler)
        {
            cancellationTokenSource = new CancellationTokenSource();
            lastTaskFinishedScheduler = newDefaultScheduler(1);
            taskScheduler = scheduler;
            
            creationStackTrace = new System.Diagnostics.StackTrace();
        }

        [Obsolete("Use the other constructor in combination with TaskQueue.newDefaultScheduler()" )]
        public TaskQueueV3(int maxParallelTasks) : this(newDefaultScheduler(maxParallelTasks)) {}
        public TaskQueueV3() : this(newDefaultScheduler(Environment.ProcessorCount)) {}

        public Action OnFinishedLastTask
        {
            get { return _OnFinishedLastTask; }
            set { _OnFinishedLastTask = value; }
        }

        public static QueuedTaskScheduler newDefaultScheduler(int maxParallelTasks)
        {
            return new QueuedTaskScheduler(TaskScheduler.Default, maxParallelTasks);
        }

        public CancellationTokenSource getCancellationTask()
        {
            return cancellationTokenSource;
        }

        public int getTasksCount()
        {
            return tasks.Count(t => !t.IsCompleted);
        }

        public int getAllTasksCount()
        {
            return tasks.Count();
        }

        public double getPercentageOfTaskDone()
        {
            // Running tasks count as done; e.g. 5 tasks with 2 completed and 1 running give 60.
            double finishedTasks = tasks.Count(t => t.IsCompleted || IsRunning(t));
            return tasks.Count == 0 ? 100 : 100 * finishedTasks / tasks.Count;
        }

        private static bool IsRunning(Task self)
        {
            return self.Status == TaskStatus.Running;
        }

        [NotNull]
        public Task<T> addTask(Func<T> task, Action<Exception> OnError = null)
        {
            Task<T> t = Task.Factory.StartNew(
                () => { return runTask(task, OnError); },
                cancellationTokenSource.Token, TaskCreationOptions.None, taskScheduler);
            return addTask(t);
        }

        [NotNull]
        public Task<T> addTaskWhenAllTasksDone(System.Collections.Generic.List<Task<T>> allTasks, Func<T> task, Action<Exception> OnError = null)
        {
            // Starts only after every task in allTasks has finished, and then runs on the queue's
            // scheduler.
            Task<T> t = Task.Factory.ContinueWhenAll(allTasks.ToArray(), a => { return runTask(task, OnError); },
                cancellationTokenSource.Token,
                TaskContinuationOptions.None, taskScheduler);
            return addTask(t);
        }

        private Task<T> addTask(Task<T> t)
        {
            tasks.Enqueue(t);
            // The continuation waits only for the snapshot, but allTasksCompleted checks the whole
            // queue. An earlier continuation therefore does nothing while newer tasks run, and a
            // later one fires the callback.
            enqueTaskToFinallyCallOnFinishedLastTask();
            return t;
        }

        private Task enqueTaskToFinallyCallOnFinishedLastTask()
        {
            // Uses the shared token, so after AbortAndCancelAllTasks pending continuations are
            // cancelled and the callback is not posted by them.
            return Task.Factory.ContinueWhenAll(tasks.ToArray(),
                a =>
                {
                    // If the callback is set only after every continuation has already run, it is
                    // never called.
                    if (OnFinishedLastTask != null && allTasksCompleted())
                    {
                        var onFinishedLastTask = OnFinishedLastTask;
                        OnFinishedLastTask = null;
                        MainThread.InvokeAsync(onFinishedLastTask);
                    }
                }, cancellationTokenSource.Token,
                TaskContinuationOptions.None, lastTaskFinishedScheduler);
        }

        public bool allTasksCompleted()
        {
            // Also true for an empty queue.
            return tasks.FirstOrDefault(x => !x.IsCompleted) == null;
        }

        [CanBeNull]
        private T runTask(Func<T> task, Action<Exception> OnError)
        {
            newTaskStarted.InvokeIfNotNull();
            try
            {
                return task.Invoke();
            }
            catch (Exception e)
            {
                MainThread.InvokeAsync(() =>
                {
                    // Uses the handler when one is given; otherwise the exception is logged.
                    if (!OnError.InvokeIfNotNull(e))
                    {
                        Log.e(e);
                    }
                });
            }
            return default(T);
        }

        public void AbortAndCancelAllTasks()
        {
            // Stops tasks and continuations that have not started; runTask does not check the
            // token, so running work continues.
            cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Compiled in only when UNITY_ASSERTIONS is defined. One second after being called, it
        /// logs when a callback is set but no task was ever added.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_ASSERTIONS")]
        private void assertThatQueueHasAtLeastOneTaskAfterOneSecond()
        {
            MainThread.getInstance().execAfterXSec(1, () =>
            {
                if (OnFinishedLastTask != null && getAllTasksCount() == 0)
                {
                    Log.e("Never any tasks added, will NOT call OnFinishedLastTask! \n"+creationStackTrace);
                }
            });
        }
    }
}
