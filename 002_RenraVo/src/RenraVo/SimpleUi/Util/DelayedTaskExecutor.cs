/*
 * Coalesces tasks per key: a task added under a key waits delayInMs and then runs on a background
 * thread; tasks added under the same key while it is still waiting are dropped, since it does their work.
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
        private readonly HashSet<string> pendingKeys = new HashSet<string>();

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
            lock (pendingKeys) {
                if (!pendingKeys.Add(key)) {
                    return; // the waiting task for this key does the work
                }
            }
            Task.Delay(Math.Max(0, delayInMs)).ContinueWith(_ => {
                lock (pendingKeys) {
                    pendingKeys.Remove(key);
                }
                try {
                    task();
                } catch (Exception e) {
                    Log.e("Delayed task for key " + key + " failed", e);
                }
            }, TaskContinuationOptions.LongRunning);
        }
    }
}
