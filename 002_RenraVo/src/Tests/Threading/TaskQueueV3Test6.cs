/*
 * Tests cancelling one queue from another, plus two thread-pool runs. In TaskQueueV3Test6, queue1
 * gets sleeping tasks and a gated task whose body throws. queueN's first task sleeps twice and
 * then calls queue1.AbortAndCancelAllTasks. The logged texts mark queue1's finish callback and
 * gated task as not expected to run. ThreadPoolTest1 hands sleeping actions to
 * SimpleThreadPool.runTasks. ThreadPoolTest2 fills a ThreadQueue with 2 × nrOfTasks tasks that
 * each wait on a Future and count completions.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace Tests.Threading
{
    public class TaskQueueV3Test6 : MonoBehaviour
    {
        /// <summary>
        /// Passed to each QueuedTaskScheduler as its concurrency level. If tasks run one at a time,
        /// queue1's five tasks need 100 to 500 ms in total. The canceller sleeps two 20 to 100 ms
        /// durations first, so cancellation usually lands while queue1 is still busy.
        /// </summary>
        public int nrOfParallelTasks = 1;
        public int nrOfTasks = 5;
        public int minMs = 20;
        public int maxMs = 100;

        void OnEnable()
        {
            var queue1 = new TaskQueueV3<bool>(new QueuedTaskScheduler(nrOfParallelTasks));
            queue1.OnFinishedLastTask = () =>
            {
                Log.e("Should never reach the OnFinishedLastTask of the first queue");
            };
            var addedTasks1 = new List<Task<bool>>();
            for (int i = 0; i < nrOfTasks; i++)
            {
                addedTasks1.Add(queue1.addTask(() =>
                {
                    Thread.Sleep(calcRndDuration());
                    return true;
                }));
            }
            // Gated on all tasks in addedTasks1; its body throws, so running it is an error path
            // for this test.
            queue1.addTaskWhenAllTasksDone(addedTasks1, () =>
            {
                //it can still happen that this task is called, syncron with the queue1.AbortAndCancelAndAllTasks -.-
                    throw Log.e("Should never reach the addTaskWhenAllTasksDone of the first queue");
            });

            //create a parallel queue(N) and add a task that stops the CancelQueue 
            var queueN = new TaskQueueV3<bool>(new QueuedTaskScheduler(nrOfParallelTasks));
            // Added first on queueN. Its two sleeps (for example 60 + 80 = 140 ms) set when queue1
            // gets cancelled.
            queueN.addTask(() =>
            {
                Thread.Sleep(calcRndDuration());
                Thread.Sleep(calcRndDuration());
                queue1.AbortAndCancelAllTasks();
                return true;
            });
            queueN.OnFinishedLastTask = () =>
            {
            };
            // queueN gets its own batch and a gated task, so it keeps working after the cancel.
            var addedCTasks = new List<Task<bool>>();
            for (int i = 0; i < nrOfTasks; i++)
            {
                addedCTasks.Add(queueN.addTask(() =>
                {
                    Thread.Sleep(calcRndDuration());
                    return true;
                }));
            }
            queueN.addTaskWhenAllTasksDone(addedCTasks, () =>
            {
                return true;
            });
        }

        private int calcRndDuration()
        {
            // Returns a value in [minMs, maxMs), seeded from the low 32 bits of the current ticks.
            return new System.Random((int)DateTime.Now.Ticks).Next(minMs, maxMs);
        }

    }


    public class ThreadPoolTest1 : MonoBehaviour
    {
        public int minMs = 20;
        public int maxMs = 400;
        public int nrOfTodos = 100;
        public int maxParallelTasks = 5;

        public void OnEnable()
        {
            var actions = new List<Action>();
            var r = new System.Random();
            for (int i = 0; i < nrOfTodos; i++)
            {
                int nr = i;
                actions.Add(() =>
                {
                    // All actions share one System.Random and may run in parallel. System.Random
                    // is not thread-safe, so each draw is made under lock(r).
                    int d; lock (r) { d = r.Next(minMs, maxMs); }
                    System.Threading.Thread.Sleep(d);
                });
            }

            // Receives the action list, the parallel limit, and a callback that logs once all
            // actions are reported done.
            SimpleThreadPool.runTasks(
                actions, 
                maxParallelTasks, 
                () =>
                {
                    Debug.LogError("All tasks done");
                });
        }

    }

    public class ThreadPoolTest2 : MonoBehaviour
    {
        [ReadOnly]
        public int finishedTasksCounter = 0;

        public int nrOfParallelTasks = 5;
        public int nrOfTasks = 100;
        public int minMs = 200;
        public int maxMs = 2500;

        void OnEnable()
        {
            MainThread.getInstance();

            finishedTasksCounter = 0;

            // ThreadQueue is built with the parallel limit; tasks are added with a null second
            // argument.
            var queue = new ThreadQueue(nrOfParallelTasks);
            queue.newTaskStarted = () =>
            {
                Log.libThreading("new task started");
            };
            for (int i = 0; i < nrOfTasks; i++)
            {
                int nr = i + 1;
                queue.addTask(() =>
                {
                    this.executeTask(nr);
                }, null);
            }
            {
                // The second batch continues numbering from nrOfTasks + 1, so with 100 tasks the
                // numbers run from 1 to 200.
                for (int i = nrOfTasks; i < 2 * nrOfTasks; i++)
                {
                    int nr = i + 1;
                    queue.addTask(() =>
                    {
                        this.executeTask(nr);
                    }, null);
                }
            }

            // Assigned three times after all tasks are queued; the first two messages mark
            // callbacks expected to be replaced.
            queue.OnFinishedLastTask = () =>
            {
                Debug.LogError("This should never be called");
            };

            queue.OnFinishedLastTask = () =>
                {
                    Debug.LogError("This should never be called");
                };

            queue.OnFinishedLastTask = () =>
            {
                RenraVo.SimpleUi.UI.Toast.show("OnFinishedLastTask with finishedTasksCounter=" + finishedTasksCounter);
                // Incremented after the toast reads it. If all 200 tasks counted, the toast shows
                // 200 and the field becomes 201.
                finishedTasksCounter++;

            };
        }

        private bool executeTask(int nr)
        {
            // Captured by the Future's task, which sets it after its sleep; the loop below polls
            // it every 10 ms.
            bool isFinished = false;
            var result = MainThread.InvokeAsync(() =>
            {
                var newTask = new Future<bool>();
                newTask.setTask(() =>
                {
                    var d1 = new System.Random((int)DateTime.Now.Ticks).Next(minMs, maxMs);
                    Thread.Sleep(d1);
                    isFinished = true;
                    return true;
                }).startTask(-1, true);
                return;
            });

            {
                while (!isFinished)
                {
                    Thread.Sleep(10);
                }
            }
            // Counted only after the flag is set, that is, after the Future's sleep ended.
            Interlocked.Increment(ref finishedTasksCounter);
            return true;
        }

    }


}//end ns
