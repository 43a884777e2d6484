/*
 * Debounces tasks per key: a task added under a key waits delayInMs and then runs on a background
 * thread, unless a newer task came in under the same key in the meantime, which replaces it and
 * starts the wait again.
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
        private readonly Dictionary<string, long> latestRequestPerKey = new Dictionary<string, long>();
        private long requestCounter;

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
            long requestNr;
            lock (latestRequestPerKey) {
                requestNr = ++requestCounter;
                latestRequestPerKey[key] = requestNr;
            }
            Task.Delay(Math.Max(0, delayInMs)).ContinueWith(_ => {
                lock (latestRequestPerKey) {
                    if (latestRequestPerKey[key] != requestNr) {
                        return; // a newer task for this key replaced this one
                    }
                    latestRequestPerKey.Remove(key);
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
