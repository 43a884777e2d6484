/*
 * A contract for HTTP calls whose results arrive through callbacks rather than return values. The
 * set* methods each return a RestResultFactory<T>, so the success, progress, error and timeout
 * handlers can be chained before a request is made. get and delete deliver a T, download delivers
 * a FileX, and head delivers the response headers. post and put take no callback of their own, and
 * getOnCancelAction hands out an Action.
 */
using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;

namespace JalmeRia
{
    public interface RestResultFactory<T>
    {
        void get(string url, Action<T> onResult);
        void download(string url, FileX targetFile, Action<FileX> onResult);
        void post(string url, string jsonBody);
        void post(string url, Dictionary<string, string> formData);
        void put(string url, string jsonBody);
        void delete(string url, Action<T> onResult);
        void head(string url, Action<UnityEngine.Networking.Headers> onResult);
        RestResultFactory<T> setOnSuccess(Action<T> onResult);
        RestResultFactory<T> setOnProgress(Action<float> progessCallback);
        RestResultFactory<T> setOnError(Action<Exception> onErrorCallback);
        RestResultFactory<T> setTimeoutInMs(int timeoutInMs);
        Action getOnCancelAction();
    }
}
