/*
 * Handle of a request started with SendV2. The request runs in a coroutine on the main thread, so
 * callbacks can still be set right after SendV2 returns. onProgress gets the download progress
 * each frame. When a response arrives, onResult gets the request; then either the onSuccess
 * callbacks run (HTTP success) or onError gets the error - for an HTTP error only when no
 * onResult is set. No response (network error, timeout) always goes to onError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using JalmeRia;

namespace UnityEngine.Networking
{
    public class UnityWebResponse
    {
        public Action<float> onProgress;
        public Action<Exception> onError;
        public Action<UnityWebRequest> onResult;
        private readonly List<Action<UnityWebRequest>> successCallbacks = new List<Action<UnityWebRequest>>();
        private readonly UnityWebRequest request;

        public UnityWebResponse(UnityWebRequest request, int timeoutInMs)
        {
            this.request = request;
            if (MainThread.isReady && !MainThread.isMainThread) {
                MainThread.InvokeAsync(() => MainThread.startCoroutine(send(timeoutInMs)));
            } else {
                MainThread.startCoroutine(send(timeoutInMs));
            }
        }

        public UnityWebResponse onSuccess(Action<UnityWebRequest> onSuccess)
        {
            successCallbacks.Add(onSuccess);
            return this;
        }

        /// <summary> T = UnityWebRequest gives the request, string the text, byte[] the data, any other type the parsed JSON. </summary>
        public UnityWebResponse onSuccess<T>(Action<T> onSuccess)
        {
            return this.onSuccess((UnityWebRequest r) => {
                T parsed;
                try {
                    parsed = parse<T>(r);
                } catch (Exception e) {
                    fail(new Exception("Could not parse response of " + r.url + " as " + typeof(T).Name, e));
                    return;
                }
                onSuccess(parsed);
            });
        }

        public UnityWebResponse setOnError(Action<Exception> onError)
        {
            this.onError = onError;
            return this;
        }

        internal static T parse<T>(UnityWebRequest r)
        {
            if (typeof(T) == typeof(UnityWebRequest)) return (T)(object)r;
            if (typeof(T) == typeof(byte[])) return (T)(object)r.downloadHandler?.data;
            return Rest.castTo<T>(r.downloadHandler?.text);
        }

        private IEnumerator send(int timeoutInMs)
        {
            yield return null; // callers set their callbacks right after SendV2
            if (timeoutInMs > 0) {
                request.timeout = (timeoutInMs + 999) / 1000;
            }
            var watch = Stopwatch.StartNew();
            request.SendWebRequest();
            while (!request.isDone) {
                onProgress?.Invoke(request.downloadProgress);
                if (timeoutInMs > 0 && watch.ElapsedMilliseconds > timeoutInMs) {
                    request.Abort();
                    fail(new TimeoutException("Request to " + request.url + " timed out after " + timeoutInMs + " ms"));
                    yield break;
                }
                yield return null;
            }
            onProgress?.Invoke(1f);

            if (request.isNetworkError) {
                fail(new Exception("Request to " + request.url + " failed: " + request.error));
                yield break;
            }
            if (onResult != null) {
                invoke(() => onResult(request));
            }
            if (request.isHttpError) {
                if (onResult == null) {
                    fail(new Exception("Request to " + request.url + " failed with " + request.responseCode + ": " + request.error));
                }
                yield break;
            }
            foreach (var cb in successCallbacks) {
                invoke(() => cb(request));
            }
        }

        private void fail(Exception e)
        {
            if (onError != null) {
                invoke(() => onError(e));
            } else {
                Log.e(e);
            }
        }

        private static void invoke(Action a)
        {
            try {
                a();
            } catch (Exception e) {
                Log.e(e);
            }
        }
    }
}
