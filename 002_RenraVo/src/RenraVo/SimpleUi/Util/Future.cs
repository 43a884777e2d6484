/*
 * Runs one task on its own worker thread. OnSuccess gets the result, OnError the future with its
 * error, OnComplete the future in both cases. Callbacks registered after the task finished fire at
 * once. With callbacksOnMainThread they go through MainThread.InvokeAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVo.SimpleUi.Util
{
    public class Future<T> : IFuture<T>
    {
        private Func<T> task;
        private readonly List<Action<T>> successCallbacks = new List<Action<T>>();
        private readonly List<FutureCallback<T>> errorCallbacks = new List<FutureCallback<T>>();
        private readonly List<FutureCallback<T>> completeCallbacks = new List<FutureCallback<T>>();
        private bool callbacksOnMainThread;

        public FutureState state { get; private set; } = FutureState.Pending;
        public T result { get; private set; }
        public Exception error { get; private set; }

        public Future() { }

        public Future<T> setTask(Func<T> task)
        {
            this.task = task;
            return this;
        }

        public Future<T> Process(Func<T> task)
        {
            setTask(task);
            startTask();
            return this;
        }

        public Future<T> OnSuccess(Action<T> onResult)
        {
            lock (this) {
                if (state != FutureState.Success) {
                    successCallbacks.Add(onResult);
                    return this;
                }
            }
            dispatch(() => onResult(result));
            return this;
        }

        public Future<T> OnError(FutureCallback<T> onError)
        {
            lock (this) {
                if (state != FutureState.Error && state != FutureState.Aborted) {
                    errorCallbacks.Add(onError);
                    return this;
                }
            }
            dispatch(() => onError(this));
            return this;
        }

        public Future<T> OnComplete(FutureCallback<T> onDone)
        {
            lock (this) {
                if (!isDone()) {
                    completeCallbacks.Add(onDone);
                    return this;
                }
            }
            dispatch(() => onDone(this));
            return this;
        }

        private bool isDone()
        {
            return state == FutureState.Success || state == FutureState.Error || state == FutureState.Aborted;
        }

        public void startTask(int timeoutInMs = -1, bool callbacksOnMainThread = false)
        {
            lock (this) {
                if (state != FutureState.Pending) {
                    Log.e("Future was already started, state=" + state);
                    return;
                }
                if (task == null) {
                    throw Log.e("Future has no task, call setTask(..) first");
                }
                this.callbacksOnMainThread = callbacksOnMainThread;
                state = FutureState.Processing;
            }
            // on its own thread, not on the caller's scheduler (a one-thread queue waiting for this future would never run it)
            Task.Factory.StartNew(() => run(timeoutInMs), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private void run(int timeoutInMs)
        {
            T res = default(T);
            Exception err = null;
            try {
                if (timeoutInMs < 0) {
                    res = task();
                } else {
                    var worker = Task.Factory.StartNew(task, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                    if (!worker.Wait(timeoutInMs)) {
                        throw new TimeoutException("Future task took longer than " + timeoutInMs + " ms");
                    }
                    res = worker.Result;
                }
            } catch (AggregateException e) {
                err = e.InnerException ?? e;
            } catch (Exception e) {
                err = e;
            }
            finish(res, err);
        }

        private void finish(T res, Exception err)
        {
            List<Action<T>> onSucc;
            List<FutureCallback<T>> onErr, onDone;
            lock (this) {
                result = res;
                error = err;
                state = err == null ? FutureState.Success : (err is TimeoutException ? FutureState.Aborted : FutureState.Error);
                onSucc = new List<Action<T>>(successCallbacks);
                onErr = new List<FutureCallback<T>>(errorCallbacks);
                onDone = new List<FutureCallback<T>>(completeCallbacks);
                successCallbacks.Clear();
                errorCallbacks.Clear();
                completeCallbacks.Clear();
            }
            dispatch(() => {
                if (err == null) {
                    onSucc.ForEach(cb => cb(res));
                } else if (onErr.Count == 0) {
                    Log.e(err);
                } else {
                    onErr.ForEach(cb => cb(this));
                }
                onDone.ForEach(cb => cb(this));
            });
        }

        private void dispatch(Action a)
        {
            Action safe = () => {
                try {
                    a();
                } catch (Exception e) {
                    Log.e(e);
                }
            };
            if (callbacksOnMainThread) {
                MainThread.InvokeAsync(safe);
            } else {
                safe();
            }
        }
    }
}
