/*
 * Starts Func<T> work as tasks on a given TaskScheduler with one shared cancellation source. It
 * can run a callback on the main thread once all tasks added so far have completed. Each added
 * task rebuilds that completion continuation over the full task list and cancels the previous one,
 * so the callback follows the latest set. fallbackRemainingCounter counts unfinished tasks.
 * runTask lowers it when the work ends, and a continuation lowers it when a task is cancelled. The
 * completion continuation waits for it to reach zero and gives up after about 5 seconds.
 */
using System;
using System.Collections.Generic;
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
    [Obsolete("Use TaskQueueV3 instead!", true)]
    public class TaskQueue<T>
    {
        private TaskScheduler taskScheduler;

        private TaskWhenTaskListIsDone taskWhenTaskListIsDone;

        private CancellationTokenSource cancellationTokenSource;
        private List<Task> tasks = new List<Task>();

        public Action newTaskStarted;
        private int fallbackRemainingCounter;
        /// <summary>
        /// Static, so one lock is shared by every TaskQueue with the same T.
        /// </summary>
        private static readonly object lockObj = new object();

        [Obsolete("Use the other constructor in combination with TaskQueue.newDefaultScheduler()" )]
        public TaskQueue(int maxParallelTasks) : this(newDefaultScheduler(maxParallelTasks)) {}

        public TaskQueue(TaskScheduler scheduler)
        {
            cancellationTokenSource = new CancellationTokenSource();
            taskScheduler = scheduler;
        }
        
        public static QueuedTaskScheduler newDefaultScheduler(int maxParallelTasks)
        {
            return new QueuedTaskScheduler(TaskScheduler.Default, maxParallelTasks);
        }

        public Action OnFinishedLastTask
        {
            // If no task exists yet, nothing is scheduled; the callback is kept and the next
            // addTask schedules it.
            set { setCallbackWhenCurrentTasksAreDone(value); }
        }

        public CancellationTokenSource getCancellationTask()
        {
            return cancellationTokenSource;
        }

        private void setCallbackWhenCurrentTasksAreDone(Action callback)
        {
            var t = new TaskWhenTaskListIsDone(callback);

            if (tasks.isNullOrEmpty() == false)
            {
                t.task = Task.Factory.ContinueWhenAll(tasks.ToArray(), finishedTasks =>
                {
                    var startTime = DateTime.UtcNow;
                    // Polls every 100 ms; at the 5 second timeout the counter is forced to 0 so
                    // the callback still runs.
                    while (fallbackRemainingCounter > 0)
                    {
                        Log.e("remaining tasks: " + fallbackRemainingCounter);
                        Thread.Sleep(100);
                        if (DateTime.UtcNow.Subtract(startTime).TotalMilliseconds > 5000)
                        {
                            Log.e("time out setCallbackWhenCurrentTasksAreDone!");
                            fallbackRemainingCounter = 0; //time out
                        }
                    }
                    t.execute();
                }, t.cancellationTokenSource.Token);
            }

            if (taskWhenTaskListIsDone != null)
            {
                // Clearing the callback as well means an old continuation that is already running
                // ends up invoking nothing.
                taskWhenTaskListIsDone.callback = null;
                if (taskWhenTaskListIsDone.cancellationTokenSource != null)
                {
                    taskWhenTaskListIsDone.cancellationTokenSource.Cancel();
                }
            }

            taskWhenTaskListIsDone = t;
        }

        public int getTasksCount()
        {
            lock (lockObj)
            {
                return tasks.Filter(t => !t.IsCompleted).Count();
            }
        }

        public int getAllTasksCount()
        {
            lock (lockObj)
            {
                return tasks.Count();
            }
        }

        public double getPercentageOfTaskDone()
        {
            // Running tasks count as done; e.g. 4 tasks with 1 completed and 1 running report 50.
            double finishedTasks = tasks.Filter((t) => t.IsCompleted || t.Status == TaskStatus.Running).Count();
            return tasks.Count == 0 ? 100 : 100 * finishedTasks / tasks.Count;
        }

        [CanBeNull]
        public Task addTask(Func<T> task, Action<Exception> OnError = null)
        {
            lock (lockObj)
            {
                // Uses the queue's scheduler and shared token, so AbortAndCancelAllTasks stops
                // this task if it has not started.
                Task<T> t = Task.Factory.StartNew<T>(
                    () => { return runTask(task, OnError); },
                    cancellationTokenSource.Token, TaskCreationOptions.None, taskScheduler);
                return addTask(t);
            }
        }

        [CanBeNull]
        public Task addTaskWhenAllTasksDone(List<Task> allTasks, Func<T> task, Action<Exception> OnError = null)
        {
            lock (lockObj)
            {
                Task t = Task.Factory.ContinueWhenAll(allTasks.ToArray(), a => { return runTask(task, OnError); },
                    cancellationTokenSource.Token,
                    TaskContinuationOptions.None, taskScheduler);
                return addTask(t);
            }
        }

        private Task addTask(Task t)
        {
            // Lowered in runTask's finally once the work ends or, if the task is cancelled before
            // running, in the continuation below.
            fallbackRemainingCounter++;
            t.ContinueWith(c =>
            {
                lock (lockObj)
                {
                    fallbackRemainingCounter--;
                }
            }, CancellationToken.None, TaskContinuationOptions.OnlyOnCanceled, TaskScheduler.Default);

            tasks.Add(t);

            // Rebuilds the completion continuation so it also waits for the new task.
            if (taskWhenTaskListIsDone != null)
            {
                setCallbackWhenCurrentTasksAreDone(taskWhenTaskListIsDone.callback);
            }
            return t;
        }

        private class TaskWhenTaskListIsDone
        {
            public Task task;
            public Action callback;
            public CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

            public TaskWhenTaskListIsDone(Action callback)
            {
                this.callback = callback;
            }

            internal void execute()
            {
                // The callback runs on the main thread and is then cleared, so it runs at most
                // once per instance.
                MainThread.Invoke(() =>
                {
                    callback.InvokeIfNotNull();
                    callback = null;
                });
            }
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
                // The error goes to OnError on the main thread, or to the log if none was given;
                // the task itself completes with default(T) instead of faulting.
                MainThread.InvokeAsync(() =>
                {
                    OnError.InvokeIfNotNull(e);
                    if (OnError == null)
                    {
                        Log.e(e);
                    }
                });
            }
            finally
            {
                lock (lockObj)
                {
                    fallbackRemainingCounter--;
                }
            }
            return default(T);
        }

        public void AbortAndCancelAllTasks()
        {
            // Prevents tasks that have not started; runTask does not check the token, so running
            // work continues.
            cancellationTokenSource.Cancel();
        }
    }
}
