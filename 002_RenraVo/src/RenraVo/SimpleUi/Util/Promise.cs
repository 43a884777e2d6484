/*
 * Wraps a callback that receives resolve and reject actions in a Future task. The task invokes the
 * callback, polls every 10 ms until one of the two has run, then throws the stored exception or
 * returns the result. Functions passed to then(Func) are applied in the order they were added,
 * inside resolve, so they only affect the result if they are added before resolve runs.
 * then(Action) adds a success handler and starts the Future, and catchErrors adds an error
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using JetBrains.Annotations;

namespace RenraVo.SimpleUi.Util
{
    [Obsolete("Not yet fully implemented")]
    public class Promise<T>
    {
        List<Func<T, T>> thenIntermediateCallbacks = new List<Func<T, T>>();

        Future<T> f;

        T finalResult;

        Exception error;

        Action<Action<T>, Action<Exception>> callback;

        public Promise([NotNull] Action<Action<T>, Action<Exception>> callback)
        {
            this.callback = callback;
            f = new Future<T>();
            f.setTask(() =>
            {
                // Set by whichever of resolve or reject the callback calls, possibly on another
                // thread; the loop below polls it.
                bool settled = false;
                Action<T> resolve = (result) =>
                {
                    // Each function receives the previous one's output; e.g. functions x+1 and
                    // then x*2 turn a resolved 3 into 8.
                    foreach (var t in thenIntermediateCallbacks)
                    {
                        result = t.Invoke(result);
                    }

                    finalResult = result;
                    settled = true;
                };
                Action<Exception> reject = (e) => { error = e; settled = true; };
                callback.Invoke(resolve, reject);
                // If the callback never calls resolve or reject, this loop keeps waiting.
                while (!settled)
                {
                    Thread.Sleep(10);
                }
                if (error != null)
                {
                    throw error;
                }
                return finalResult;
            });
        }

        public static Promise<T> resolve(T value)
        {
            return new Promise<T>((resolve, reject) => { resolve(value); });
        }
        public static Promise<T> resolve(Promise<T> originalPromise)
        {
            return new Promise<T>((resolve, reject) =>
            {
                // Passes the original promise's final value into this promise's resolve; calling
                // then also starts the original promise's Future.
                originalPromise.then(resolve);
            });
        }

        public Promise<T> then(Func<T, T> onResolved)
        {
            thenIntermediateCallbacks.Add(onResolved);
            return this;
        }

        public Promise<T> then(Action<T> onResolved)
        {
            f.OnSuccess((t) =>
                {
                    onResolved(t);
                }
            );
            f.startTask();

            return this;
        }

        public Promise<T> catchErrors(Action<Exception> errorHandler)
        {
            f.OnError((a) =>
              {
                  errorHandler(f.error);
              }
            );
            return this;
        }

    }
}
