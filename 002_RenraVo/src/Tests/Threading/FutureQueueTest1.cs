/*
 * Fills a FutureQueue, built with nrOfParallelTasks, with nrOfTasks tasks. Each task blocks until
 * a thread-pool job sleeps for a random time and increments finishedTasksCounter. The inspector
 * shows that counter read-only, and OnFinishedLastTask also increments it.
 */
using RenraVo.SimpleUi.Util;
using UnityEngine;
using System;
using System.Threading;
using System.Threading.Tasks;
using RenraVo.Platform;
using RenraVo.SimpleUi.UI.Helper;

namespace Tests.Threading {
    [Obsolete("FutureQueue is obsolete")]
    public class FutureQueueTest1 : MonoBehaviour {


        public int nrOfParallelTasks = 5;
        public int nrOfTasks = 10;
        public int minMs = 200;
        public int maxMs = 2500;

        [ReadOnly]
        public int finishedTasksCounter;

        void OnEnable() {
            var q = new FutureQueue<bool>(nrOfParallelTasks);
            finishedTasksCounter = 0;
            q.OnFinishedLastTask = () => {
                finishedTasksCounter++;
            };

            for (int i = 0; i < nrOfTasks; i++) {
                var nr = i + 1;
                q.addTask(()=> { return this.executeTask(nr); });
            }
        }


        private bool executeTask(int nr) {
            bool isFinished = false;
            MainThread.InvokeAsync(() => {
                Task.Factory.StartNew(()=> {
                    // Seeded from clock ticks; with the defaults, Next(200, 2500) gives 200 to
                    // 2499 ms.
                    var ms = new System.Random((int)(DateTime.Now.Ticks)).Next(minMs, maxMs);
                    Thread.Sleep(ms);
                    Interlocked.Increment(ref finishedTasksCounter);
                    isFinished = true;
                });
            });

            // The calling thread checks every 10 ms until the pool job sets isFinished, so the
            // task keeps its place in the queue for the whole sleep.
            while (!isFinished)
            {
                Thread.Sleep(10);
            }

            return true;
        }

    }
}
