/*
 * Coalesces tasks per key: a task added under a key waits delayInMs and then runs on a background
 * thread; a task added under the same key while one is still waiting takes its place (the wait goes on),
 * so the latest task of a burst runs once, with the latest data (e.g. the slide container saved last).
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RenraVo.SimpleUi.Util
{
    public class DelayedTaskExecutor
    {
        private static DelayedTaskExecutor _instance;
        private static readonly object instanceLock = new object();
        private readonly Dictionary<string, Action> pendingTasks = new Dictionary<string, Action>();

        public static DelayedTaskExecutor instance(bool createIfNull = true)
        {
            lock (instanceLock) {
                if (_instance == null && createIfNull) {
                    _instance = new DelayedTaskExecutor();
                }
                return _instance;
            }
        }

        public void addDelayedTask(string key, int delayInMs, Action task)
        {
            lock (pendingTasks) {
                bool waiting = pendingTasks.ContainsKey(key);
                pendingTasks[key] = task;
                if (waiting) {
                    return; // the waiting one runs this task instead of its own
                }
            }
            Task.Delay(Math.Max(0, delayInMs)).ContinueWith(_ => {
                Action latest;
                lock (pendingTasks) {
                    latest = pendingTasks[key];
                    pendingTasks.Remove(key);
                }
                try {
                    latest();
                } catch (Exception e) {
                    Log.e("Delayed task for key " + key + " failed", e);
                }
            }, TaskContinuationOptions.LongRunning);
        }
    }
}
