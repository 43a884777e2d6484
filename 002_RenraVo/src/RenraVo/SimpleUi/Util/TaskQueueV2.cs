/*
 * Implements a producer-consumer queue. addTask wraps each function so its exceptions are reported
 * on the main thread and stores it in a BlockingCollection. start launches consumer tasks that
 * take and run functions and return their results as lists. When every consumer task has
 * completed, the queue is marked ended and OnFinishedLastTask runs on the main thread; after that,
 * adding or starting throws. Cancelling cancelToken stops consumers between functions, and
 * AbortAndCancelAllTasks can report on the main thread once consumers finish.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using JetBrains.Annotations;

namespace RenraVo.SimpleUi.Util
{
    /**
     * works like an async producer-consumer queue
     */
    [Obsolete("Use TaskQueueV3 instead!")]
    public class TaskQueueV2<T>
    {

        /// <summary>
        /// Holds functions not yet taken by a consumer; its Count is the number still waiting.
        /// </summary>
        private readonly BlockingCollection<Func<T>> bc = new BlockingCollection<Func<T>>();
        private bool queueHasEnded;
        private readonly CancellationTokenSource cancelToken = new CancellationTokenSource();

        /// <summary>
        /// Holds consumer tasks and continuations and only grows; completed entries are filtered
        /// out when counting.
        /// </summary>
        private readonly ConcurrentQueue<Task> consumingTasks = new ConcurrentQueue<Task>();
        private Guid id = Guid.NewGuid();
        private static readonly object lockObj = new object();

        /// <summary>
        /// Counts every function accepted into bc and is never lowered, so it is the denominator of
        /// the progress figure.
        /// </summary>
        private int totalTaskCount;

        private TaskScheduler taskScheduler;

        public TaskQueueV2(TaskScheduler taskScheduler = null)
        {
            this.taskScheduler = taskScheduler;
        }
        public Action newTaskStarted { get; set; }
        public Action OnFinishedLastTask { get; set; }

        public static TaskScheduler newDefaultScheduler(int maxParallelTasks)
        {
            return new QueuedTaskScheduler(TaskScheduler.Default, maxParallelTasks);
        }

        public bool addTask(Func<T> task, Action<Exception> OnError = null)
        {
            return addTasks(newErrorCatchWrapper(task, OnError));
        }

        public bool addTasks(params Func<T>[] tasks)
        {
            if (queueHasEnded) throw Log.e("Can't add new tasks, because this queue has ended");
            if (bc.IsCompleted) throw Log.e("processing the queues tasks is already completed, a new queue has to be created");
            if (bc.IsAddingCompleted) throw Log.e("adding more tasks not allowed anymore");

            var allAdded = true;
            foreach (var task in tasks)
            {
                // A null or rejected entry makes the result false, but the rest are still added.
                if (task != null && bc.TryAdd(task))
                {
                    Interlocked.Increment(ref totalTaskCount);
                }
                else
                {
                    allAdded = false;
                }
            }
                
            if (!allAdded) Log.e("Could not add all " + tasks.Length + " tasks to queue=" + this);
            return allAdded;
        }
        public void disableAddingMoreTasks()
        {
            // After this, addTasks throws; consumers still run whatever is left in bc.
            bc.CompleteAdding();
        }

        private Func<T> newErrorCatchWrapper(Func<T> task, Action<Exception> onError)
        {
            if (task == null) throw Log.e("addTask(null) not allowed");
            return () =>
            {
                try
                {
                    return task.Invoke();
                }
                catch (Exception e)
                {
                    MainThread.InvokeAsync(() =>
                    {
                        // Uses the handler when one is given and otherwise logs; the consumer
                        // records default(T) for this function.
                        if (!onError.InvokeIfNotNull(e)) Log.e(e);
                    });
                    return default(T);
                }

            };
        }

        public List<Task<List<T>>> start(int maxParallelTasks)
        {
            var spawnedTasks = new List<Task<List<T>>>();
            for (var i = 0; i < maxParallelTasks; i++)
            {
                // Counts unfinished consumers from earlier calls too; e.g. start(4) with 3 still
                // running adds 1, then returns here, which skips registering the end-of-queue
                // continuation below.
                if (getUnfinishedConsumerTaskCount() >= maxParallelTasks)
                {
                    return spawnedTasks;
                }
                spawnedTasks.Add(startOneConsumerTask());
            }

            // Tied to cancelToken, so if the queue is cancelled before the consumers finish, this
            // may not run and OnFinishedLastTask is not called.
            execWhenAllConsumingTasksDone(cancelToken.Token, () =>
            {
                checkIfAllConsumerTasksAreDone();
            });
            return spawnedTasks;
        }

        private void checkIfAllConsumerTasksAreDone()
        {
            
            // Only logged; the queue is still marked ended.
            if (bc.Count > 0 && !cancelToken.IsCancellationRequested)
            {
                Log.e("No remaining consumer tasks but still functions in the queue to process! bc.Count="+bc.Count);
            }

            queueHasEnded = true;
            this.OnFinishedLastTask.InvokeIfNotNull();
            OnFinishedLastTask = null;
        }

        private Task<List<T>> startOneConsumerTask()
        {
            if (queueHasEnded) throw Log.e("Can't startOneConsumerTask, because this queue has ended");
            var task = startNewTask(dequeueAndConsumeTasks);
            consumingTasks.Enqueue(task);
            return task;
        }

        private Task<List<T>> startNewTask(Func<List<T>> task)
        {
            if (taskScheduler == null)
            {
                return Task.Factory.StartNew(task, cancelToken.Token);
            }
            return Task.Factory.StartNew(task, cancelToken.Token, TaskCreationOptions.None, taskScheduler);
        }

        private List<T> dequeueAndConsumeTasks()
        {
            var outputList = new List<T>();
            do
            {
                // Checked before each function, so cancellation takes effect between functions,
                // not during one.
                if (cancelToken.IsCancellationRequested)
                {
                    break;
                }

                Func<T> task;
                // A non-blocking take first. Only when it fails and no function has ever been
                // added does the consumer block until one arrives or the queue is cancelled.
                // Otherwise task stays null and the loop ends if bc is empty.
                if (!bc.TryTake(out task) && totalTaskCount == 0)
                {
                    try
                    {
                        bc.TryTake(out task, Timeout.Infinite, cancelToken.Token); //waits for a value to appear (to add another Task)
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                }

                if (task != null)
                {
                    newTaskStarted.InvokeIfNotNull();

                    outputList.Add(task.Invoke());
                }
            } while (bc.Count > 0);

            return outputList;
        }

        public int getTasksCount()
        {
            return bc.Count;
        }

        public int getAllTasksCount()
        {
            return totalTaskCount;
        }

        public int getUnfinishedConsumerTaskCount()
        {
            return consumingTasks.Count(t => !t.IsCompleted);
        }

        public double getPercentageOfTaskDone()
        {
            var allTasksCount = getAllTasksCount();
            // e.g. 10 functions added and 4 still in bc gives 60; functions taken but still
            // running count as done.
            return allTasksCount == 0 ? 100 : 100 * (1 - getTasksCount() / (double) allTasksCount);
        }

        public void AbortAndCancelAllTasks(Action onQueueNowCanceled = null)
        {
            lock (lockObj)
            {
                if (!cancelToken.IsCancellationRequested)
                {
                    cancelToken.Cancel();

                    if (onQueueNowCanceled != null)
                    {
                        // A new token that nobody cancels, so this continuation survives the
                        // cancellation just made.
                        execWhenAllConsumingTasksDone(new CancellationTokenSource().Token, () => { onQueueNowCanceled(); });
                    }
                }
            }
        }

        public void addTaskWhenAllTasksDone(Func<T> task, Action<Exception> OnError = null)
        {
            if (queueHasEnded) throw Log.e("Can't addTaskWhenAllTasksDone, because this queue has ended");
            lock (lockObj)
            {
                // Waits for all current consumers, then adds the function and drains the queue
                // inside the continuation. The continuation is enqueued so the end-of-queue check
                // also waits for it.
                var nextTask = ContinueWhenAll(consumingTasks.ToArray(), cancelToken.Token, a =>
                {
                    addTask(task, OnError);
                    dequeueAndConsumeTasks();
                });
                consumingTasks.Enqueue(nextTask);
            }
        }

        private void execWhenAllConsumingTasksDone(CancellationToken cancellationToken, Action onAllConsumingTasksDone)
        {
            ContinueWhenAll(consumingTasks.ToArray(), cancellationToken, a =>
            {
                // Consumers added after the snapshot may still run, so it waits again over a new
                // snapshot; only when none is unfinished does it post to the main thread.
                if (consumingTasks.Count(x => !x.IsCompleted) > 0)
                {
                    execWhenAllConsumingTasksDone(cancellationToken, onAllConsumingTasksDone);
                }
                else
                {
                    MainThread.InvokeAsync(onAllConsumingTasksDone);
                }
            });
        }

        private Task ContinueWhenAll(Task[] tasksToWaitFor, CancellationToken cancellationToken, Action<Task[]> continueTask)
        {
            if (taskScheduler == null)
            {
                return Task.Factory.ContinueWhenAll(tasksToWaitFor
                    , continueTask
                    , cancellationToken);
            }
            return Task.Factory.ContinueWhenAll(tasksToWaitFor
                , continueTask
                , cancellationToken
                , TaskContinuationOptions.None, taskScheduler);
        }

        public override string ToString()
        {
            return "TaskQueueV2 " + id.ToString().firstXChars(8, "...") + " [tasks:" + bc.Count +", consumers:" + getUnfinishedConsumerTaskCount() + "]";
        }
    }
}
