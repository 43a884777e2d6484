/*
 * Runs actions on a fixed number of dedicated background threads. newTaskStarted is called on the
 * worker before each task; OnFinishedLastTask is read when the last open task is done and then
 * called on the main thread, so setting it again replaces the earlier callback.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace RenraVo.SimpleUi.Util
{
    public class ThreadQueue
    {
        private readonly BlockingCollection<Pair<Action, Action<Exception>>> openTasks = new BlockingCollection<Pair<Action, Action<Exception>>>();
        private int unfinishedTasks;

        public Action newTaskStarted;
        public Action OnFinishedLastTask { get; set; }

        public ThreadQueue(int nrOfParallelTasks)
        {
            for (int i = 0; i < Math.Max(1, nrOfParallelTasks); i++) {
                new Thread(work) { Name = "ThreadQueue worker " + i, IsBackground = true }.Start();
            }
        }

        public void addTask(Action task, Action<Exception> onError)
        {
            Interlocked.Increment(ref unfinishedTasks);
            openTasks.Add(new Pair<Action, Action<Exception>>(task, onError));
        }

        private void work()
        {
            foreach (var t in openTasks.GetConsumingEnumerable()) {
                newTaskStarted?.Invoke();
                try {
                    t.first();
                } catch (Exception e) {
                    var onError = t.second;
                    MainThread.InvokeAsync(() => {
                        if (onError != null) onError(e);
                        else Log.e(e);
                    });
                }
                if (Interlocked.Decrement(ref unfinishedTasks) == 0) {
                    MainThread.InvokeAsync(() => {
                        if (unfinishedTasks == 0) OnFinishedLastTask?.Invoke();
                    });
                }
            }
        }
    }
}
