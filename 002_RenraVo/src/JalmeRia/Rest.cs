/*
 * REST client over UnityWebRequestFactory: every call builds its own factory, sends the request
 * and returns the factory, so setOnError/setOnProgress can be chained after the call. Responses
 * are parsed from JSON into the requested type (or left as string / UnityWebRequest).
 */
using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using UnityEngine.Networking;

namespace JalmeRia
{
    public class Rest
    {
        public static JSONReader jsonReader = JsonHelper.newDefaultReader();
        public static JSONWriter jsonWriter = JsonHelper.newDefaultWriter();

        private readonly int timeoutInMs;
        private readonly bool enableLoggingForAllRequests;

        /// <summary> Despite its name, callers pass timeoutSec in milliseconds (61000), it goes to SendV2 as it is. </summary>
        public Rest(int timeoutSec = 61000, bool enableLoggingForAllRequests = false)
        {
            this.timeoutInMs = timeoutSec;
            this.enableLoggingForAllRequests = enableLoggingForAllRequests;
        }

        public static R castTo<R>(string responseString)
        {
            if (typeof(R) == typeof(string)) return (R)(object)responseString;
            return jsonReader.Read<R>(responseString);
        }

        private UnityWebRequestFactory<T> newFactory<T>(string method, string url)
        {
            if (enableLoggingForAllRequests) Log.d("Rest " + method + " " + url);
            return new UnityWebRequestFactory<T>(timeoutInMs);
        }

        private static string toBody<TBody>(TBody body)
        {
            return body is string ? (string)(object)body : jsonWriter.Write(body);
        }

        public RestResultFactory<T> get<T>(string url, Action<T> onResult)
        {
            var f = newFactory<T>("GET", url);
            f.get(url, onResult);
            return f;
        }

        public RestResultFactory<T> get<T>(string url, Dictionary<string, string> queryParams, Action<T> onResult)
        {
            return get(url + RestHelper.queryParamsToString(queryParams), onResult);
        }

        public RestResultFactory<T> post<T>(string url, Dictionary<string, string> formData, Action<T> onResult)
        {
            var f = newFactory<T>("POST", url);
            f.setOnSuccess(onResult);
            f.post(url, formData);
            return f;
        }

        public RestResultFactory<TResp> post<TBody, TResp>(string url, TBody body, Action<TResp> onResult)
        {
            var f = newFactory<TResp>("POST", url);
            f.setOnSuccess(onResult);
            f.post(url, toBody(body));
            return f;
        }

        public RestResultFactory<TResp> put<TBody, TResp>(string url, TBody body, Action<TResp> onResult)
        {
            var f = newFactory<TResp>("PUT", url);
            f.setOnSuccess(onResult);
            f.put(url, toBody(body));
            return f;
        }

        public RestResultFactory<Headers> head(string url, Action<Headers> onHeaders)
        {
            var f = newFactory<Headers>("HEAD", url);
            f.head(url, onHeaders);
            return f;
        }
    }
}
