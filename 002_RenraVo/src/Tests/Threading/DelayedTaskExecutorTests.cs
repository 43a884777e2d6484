/*
 * On enable, makes sure the MainThread instance exists and runs a coroutine that adds delayed
 * tasks under one shared key. It adds one task with 100, then ten tasks with 1000 from thread-pool
 * tasks, then one more with 1000, with half-second waits between the steps. The second actions log
 * their start and end times from a timer created when the coroutine starts.
 */
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.Helper;
using System.Threading.Tasks;
using System.Threading;
using System.Collections;


namespace Tests.Threading
{
    public class DelayedTaskExecutorTests : MonoBehaviour
    {
        string key = "DelayedTaskExecutorTests";

        public DelayedTaskExecutorTests() { }

        void OnEnable() {
            MainThread.getInstance();
            StartCoroutine(runTest());
        }

        private IEnumerator runTest() {
            var timer = new StopwatchV2("Timer");
            yield return new WaitForSeconds(2f);
            DelayedTaskExecutor.instance().addDelayedTask(key, 100, () => {
                Thread.Sleep(2000);
            });
            yield return new WaitForSeconds(0.5f);
            for (int i = 0; i < 10; i++) {
                // StartNew makes these ten additions on pool threads, so they run at about the
                // same time against the same key.
                Task.Factory.StartNew(() => {
                    DelayedTaskExecutor.instance().addDelayedTask(key, 1000, () => {
                        Log.e("starting second action at "+ timer.ElapsedMillisecondsString);
                        Thread.Sleep(2000);
                        Log.e("Executed second action at " + timer.ElapsedMillisecondsString);
                    });
                });
            }
            yield return new WaitForSeconds(0.5f);
            DelayedTaskExecutor.instance().addDelayedTask(key, 1000, () => {
                Thread.Sleep(2000);
            });
            yield return null;
        }


    }
}
