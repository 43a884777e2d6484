/*
 * FIFO of tasks of which at most maxParallelTasks run at the same time, each on its own worker
 * thread. Every task has its own result and error callback; OnFinishedLastTask fires whenever the
 * queue has run dry. Adding a task starts the queue, start() only kicks it again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVo.SimpleUi.Util
{
    public class FutureQueue<T>
    {
        private class QueuedTask
        {
            public Func<T> task;
            public Action<T> onResult;
            public Action<Exception> onError;
        }

        private readonly Queue<QueuedTask> openTasks = new Queue<QueuedTask>();
        private readonly int maxParallelTasks;
        private readonly bool forceMainThreadCallback;
        private readonly bool call_finishTaskCallback_onMainThread;
        private readonly int timeoutInMS;
        private readonly bool throwTimeoutError;
        private readonly bool abortOnCancellationException;
        private CancellationTokenSource cancellation = new CancellationTokenSource();
        private int runningTasks;

        public Action OnFinishedLastTask { get; set; }

        public FutureQueue(int maxParallelTasks, bool forceMainThreadCallback = false, bool call_finishTaskCallback_onMainThread = true,
            int timeoutInMS = -1, bool throwTimeoutError = false, bool abortOnCancellationException = false)
        {
            this.maxParallelTasks = Math.Max(1, maxParallelTasks);
            this.forceMainThreadCallback = forceMainThreadCallback;
            this.call_finishTaskCallback_onMainThread = call_finishTaskCallback_onMainThread;
            this.timeoutInMS = timeoutInMS;
            this.throwTimeoutError = throwTimeoutError;
            this.abortOnCancellationException = abortOnCancellationException;
        }

        public void addTask(Func<T> task, Action<T> onResult = null, Action<Exception> onError = null)
        {
            lock (openTasks) {
                openTasks.Enqueue(new QueuedTask { task = task, onResult = onResult, onError = onError });
            }
            start();
        }

        public void start()
        {
            lock (openTasks) {
                while (runningTasks < maxParallelTasks && openTasks.Count > 0 && !cancellation.IsCancellationRequested) {
                    var next = openTasks.Dequeue();
                    runningTasks++;
                    var token = cancellation.Token;
                    Task.Factory.StartNew(() => run(next, token), TaskCreationOptions.LongRunning);
                }
            }
        }

        private void run(QueuedTask t, CancellationToken token)
        {
            T result = default(T);
            Exception error = null;
            try {
                if (timeoutInMS < 0) {
                    result = t.task();
                } else {
                    var worker = Task.Factory.StartNew(t.task, TaskCreationOptions.LongRunning);
                    if (!worker.Wait(timeoutInMS, token)) {
                        error = new TimeoutException("Task in FutureQueue took longer than " + timeoutInMS + " ms");
                    } else {
                        result = worker.Result;
                    }
                }
            } catch (AggregateException e) {
                error = e.InnerException ?? e;
            } catch (Exception e) {
                error = e;
            }

            if (!token.IsCancellationRequested) {
                if (error is OperationCanceledException && abortOnCancellationException) {
                    AbortAndCancelAllTasks();
                } else if (error == null) {
                    callback(forceMainThreadCallback, () => t.onResult?.Invoke(result));
                } else if (!(error is TimeoutException) || throwTimeoutError) {
                    callback(forceMainThreadCallback, () => {
                        if (t.onError != null) t.onError(error);
                        else Log.e(error);
                    });
                }
            }
            taskDone(token);
        }

        private void taskDone(CancellationToken token)
        {
            bool queueIsEmpty;
            lock (openTasks) {
                runningTasks--;
                queueIsEmpty = runningTasks == 0 && openTasks.Count == 0;
            }
            if (token.IsCancellationRequested) {
                return;
            }
            if (queueIsEmpty) {
                var onFinished = OnFinishedLastTask;
                if (onFinished != null) {
                    callback(call_finishTaskCallback_onMainThread, onFinished);
                }
            } else {
                start();
            }
        }

        private static void callback(bool onMainThread, Action a)
        {
            Action safe = () => {
                try {
                    a();
                } catch (Exception e) {
                    Log.e(e);
                }
            };
            if (onMainThread) {
                MainThread.InvokeAsync(safe);
            } else {
                safe();
            }
        }

        public void AbortAndCancelAllTasks()
        {
            lock (openTasks) {
                openTasks.Clear();
                cancellation.Cancel();
                cancellation = new CancellationTokenSource();
            }
        }
    }
}
