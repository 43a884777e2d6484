/*
 * RestResultFactory over UnityWebRequest: builds the request (with the cookies the CookieJar has
 * for its URL), sends it through sendRequest with SendV2 and hands the response to the set
 * callbacks - get, delete, post and put parse the response into T. The set* handlers may also be
 * set right after a call, the request only finishes in a later frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HTTP;
using JalmeRia;
using RenraVo.SimpleUi.Util;

namespace UnityEngine.Networking
{
    public class UnityWebRequestFactory<T> : RestResultFactory<T>
    {
        protected int timeoutInMs;
        private Action<T> onSuccess;
        private Action<float> onProgress;
        private Action<Exception> onError;
        private Action<UnityWebRequest> onResponse;
        private UnityWebRequest currentRequest;

        public UnityWebRequestFactory(int timeoutInMs)
        {
            this.timeoutInMs = timeoutInMs;
        }

        public virtual void get(string url, Action<T> onResult)
        {
            setOnSuccess(onResult);
            send(UnityWebRequest.Get(url), deliverResult);
        }

        public void download(string url, FileX targetFile, Action<FileX> onResult)
        {
            send(UnityWebRequest.Get(url), r => {
                try {
                    targetFile.parentDir.createDir();
                    File.WriteAllBytes(targetFile.path, r.downloadHandler.data);
                } catch (Exception e) {
                    reportError(e);
                    return;
                }
                onResult(targetFile);
            });
        }

        public void post(string url, string jsonBody)
        {
            var request = new UnityWebRequest(url, "POST");
            request.downloadHandler = new DownloadHandlerBuffer();
            request.setJsonBody(jsonBody);
            send(request, deliverResult);
        }

        public void post(string url, Dictionary<string, string> formData)
        {
            var form = new WWWForm();
            foreach (var field in formData) {
                form.AddField(field.Key, field.Value);
            }
            send(UnityWebRequest.Post(url, form), deliverResult);
        }

        public void put(string url, string jsonBody)
        {
            var request = UnityWebRequest.Put(url, jsonBody ?? "");
            request.SetRequestHeader("Content-Type", "application/json");
            send(request, deliverResult);
        }

        public void delete(string url, Action<T> onResult)
        {
            setOnSuccess(onResult);
            var request = UnityWebRequest.Delete(url);
            request.downloadHandler = new DownloadHandlerBuffer();
            send(request, deliverResult);
        }

        public void head(string url, Action<Headers> onResult)
        {
            send(UnityWebRequest.Head(url), r => onResult(new Headers(r.GetResponseHeaders())));
        }

        public RestResultFactory<T> setOnSuccess(Action<T> onResult)
        {
            onSuccess = onResult;
            return this;
        }

        public RestResultFactory<T> setOnProgress(Action<float> progessCallback)
        {
            onProgress = progessCallback;
            return this;
        }

        public RestResultFactory<T> setOnError(Action<Exception> onErrorCallback)
        {
            onError = onErrorCallback;
            return this;
        }

        public RestResultFactory<T> setTimeoutInMs(int timeoutInMs)
        {
            this.timeoutInMs = timeoutInMs;
            return this;
        }

        public Action getOnCancelAction()
        {
            return () => currentRequest?.Abort();
        }

        private void send(UnityWebRequest request, Action<UnityWebRequest> onResponse)
        {
            this.onResponse = onResponse;
            var uri = new Uri(request.url);
            var cookies = CookieJar.Instance.GetCookies(new CookieAccessInfo(uri.Host, uri.AbsolutePath, uri.Scheme == "https", false));
            if (cookies.Count > 0) {
                request.SetRequestHeader("Cookie", string.Join("; ", cookies.Select(c => c.ToString())));
            }
            sendRequest(request);
        }

        protected virtual void sendRequest(UnityWebRequest request)
        {
            currentRequest = request;
            var response = request.SendV2(timeoutInMs);
            response.onProgress = p => onProgress?.Invoke(p);
            response.onError = reportError;
            var handler = onResponse;
            response.onSuccess(r => handler(r));
        }

        private void reportError(Exception e)
        {
            if (onError != null) onError(e);
            else Log.e(e);
        }

        private void deliverResult(UnityWebRequest r)
        {
            T result;
            try {
                result = UnityWebResponse.parse<T>(r);
            } catch (Exception e) {
                reportError(e);
                return;
            }
            onSuccess?.Invoke(result);
        }
    }
}
