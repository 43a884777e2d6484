/*
 * Two MonoBehaviours exercise TaskQueueV3. TaskQueueV3Test runs simpleTest, and from its
 * OnFinishedLastTask it runs complexTest, so the second queue starts only after the first is
 * drained. complexTest reassigns OnFinishedLastTask between two batches of tasks. TaskQueueV3Test3
 * adds one batch and then ten tasks gated on it. In both classes, a queue task posts work through
 * MainThread.InvokeAsync, which starts a Task, and then polls a shared flag until that Task has
 * slept.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using static RenraVo.SimpleUi.Util.SimpleThreadPool;
using static RenraVo.SimpleUi.Util.TaskQueueV3<bool>;

namespace Tests.Threading
{
    public class TaskQueueV3Test : MonoBehaviour
    {
        /// <summary>
        /// Reset to 0 at the start of each test and updated from worker threads, so increments use
        /// Interlocked or a lock.
        /// </summary>
        [ReadOnly]
        public int finishedTasksCounter = 0;

        public int nrOfParallelTasks = 5;
        public int nrOfTasks = 10;
        public int minMs = 200;
        public int maxMs = 2500;

        void OnEnable()
        {
            MainThread.getInstance();

            simpleTest(() =>
            {
                complexTest();
            });
        }

        private void simpleTest(Action onDone)
        {
            var q = new TaskQueueV3<bool>(
                new QueuedTaskScheduler(nrOfParallelTasks)
            );
            // The callback is set before any task is added, so the first batch can trigger it.
            q.OnFinishedLastTask = () =>
            {
                onDone();
            };

            finishedTasksCounter = 0;
            for (int i = 0; i < nrOfTasks; i++)
            {
                // A copy made per iteration, because a C# for loop shares one i across all
                // closures; the values run from 1 to nrOfTasks.
                int nr = i + 1;
                q.addTask(() =>
                {
                    System.Threading.Thread.Sleep(calcRndDuration());
                    Interlocked.Increment(ref finishedTasksCounter);
                    return true;
                });
            }
        }

        private void complexTest()
        {
            var q = new TaskQueueV3<bool>(
                new QueuedTaskScheduler(nrOfParallelTasks)
            );

            // Logs each task start through the queue's hook.
            q.newTaskStarted = () =>
            {
                Log.libThreading("new task started");
            };

            finishedTasksCounter = 0;
            for (int i = 0; i < nrOfTasks; i++)
            {
                int nr = i + 1;
                q.addTask(() =>
                {
                    return executeTask(nr);
                });
            }

            // OnFinishedLastTask is assigned three times in a row; the messages in the first two
            // mark them as callbacks expected to be replaced before the queue finishes.
            q.OnFinishedLastTask = () =>
            {
                UnityEngine.Debug.LogError("This should never be called");
            };

            q.OnFinishedLastTask = () =>
            {
                UnityEngine.Debug.LogError("This should never be called");
            };

            q.OnFinishedLastTask = () =>
            {
                // Adds one to the same counter the tasks increment, so the final value is the
                // number of tasks plus one per finish callback.
                Interlocked.Increment(ref finishedTasksCounter);
            };

            // The second batch is added after the callback was reassigned, so the queue receives
            // more work after that point.
            for (int i = 0; i < nrOfTasks; i++)
            {
                int nr = i + 1;
                q.addTask(() =>
                {
                    return executeTask(nr);
                });
            }
        }

        private bool executeTask(int nr)
        {
            // Captured by both lambdas: the inner Task sets it, and this queue thread checks it
            // every 10 ms. That makes the queue task last as long as the inner Task's sleep.
            bool isFinished = false;
            var result = MainThread.InvokeAsync(() =>
            {
                var newTask = Task.Factory.StartNew(() =>
                {
                    var d1 = calcRndDuration();
                    // The counter is incremented when the inner Task starts, before its sleep.
                    Interlocked.Increment(ref finishedTasksCounter);
                    System.Threading.Thread.Sleep(d1);
                    isFinished = true;
                });
            });

            {
                while (!isFinished)
                {
                    System.Threading.Thread.Sleep(10);
                }
            }
            return true;
        }

        private int calcRndDuration()
        {
            // Seeded from the low 32 bits of DateTime.Now.Ticks. Next's upper bound is exclusive,
            // so durations fall in [minMs, maxMs), for example 200 to 2499 ms.
            return new System.Random((int)DateTime.Now.Ticks).Next(minMs, maxMs);
        }

        private static object lockObj = new object();
    }

    public class TaskQueueV3Test3 : MonoBehaviour
    {
        [ReadOnly]
        public int finishedTasksCounter = 0;

        public int nrOfParallelTasks = 5;
        public int nrOfTasks = 10;
        public int minMs = 200;
        public int maxMs = 2500;

        void OnEnable()
        {
            MainThread.getInstance();

            var q = new TaskQueueV3<bool>(
                newDefaultScheduler(nrOfParallelTasks)
            );

            // The returned list holds the first batch, so the follow-up tasks can wait on it.
            List<Task<bool>> t = complexTest(q);

            //optional: add more tasks after the complexTest()
            for (int i = 0; i < 10; i++)
            {
                // All ten tasks wait on the same list t, so they become runnable together once the
                // whole batch has completed.
                var t2 = q.addTaskWhenAllTasksDone(t, () =>
                {
                    return true;
                });
            }

            // The callback is assigned only after all tasks were added.
            q.OnFinishedLastTask = () =>
            {
                //do nothing
                //all tasks are finished
            };
        }


        private List<Task<bool>> complexTest(TaskQueueV3<bool> q)
        {
            var addedTasks = new List<Task<bool>>();
            q.newTaskStarted = () =>
            {
                Log.libThreading("new task started");
            };

            for (int i = 0; i < nrOfTasks; i++)
            {
                int nr = i + 1;
                addedTasks.Add(
                    q.addTask(() =>
                    {
                        return executeTask(nr);
                    })
                );
            }
            return addedTasks;
        }

        private bool executeTask(int nr)
        {
            bool isFinished = false;
            var result = MainThread.InvokeAsync(() =>
            {
                var newTask = Task.Factory.StartNew(() =>
                {
                    var d1 = calcRndDuration();
                    // TryEnter waits at most 1000 ms. If it fails, the increment is skipped and
                    // logged, but the task still sleeps and sets isFinished so the queue task can
                    // return.
                    if (Monitor.TryEnter(lockObj, 1000))
                    {
                        try
                        {
                            finishedTasksCounter++;
                        }
                        finally
                        {
                            Monitor.Exit(lockObj);
                        }
                    }
                    else
                    {
                        Log.e("ignoring task: " + nr + ", it's still locked");
                    }
                    Thread.Sleep(d1);
                    isFinished = true;
                });
                return;
            });

            {
                while (!isFinished)
                {
                    Thread.Sleep(10);
                }
            }
            return true;
        }

        private int calcRndDuration()
        {
            return new System.Random((int)DateTime.Now.Ticks).Next(minMs, maxMs);
        }

        /// <summary>
        /// Static, so all TaskQueueV3Test3 instances serialize their counter updates on the same
        /// lock.
        /// </summary>
        private static object lockObj = new object();
    }

}//end ns
