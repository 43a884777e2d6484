/*
 * Uploads a local file by first asking the API for a signed upload URL for the content type, then
 * PUTting the file's bytes to that URL in a coroutine. Failures at either step go through one
 * retry closure, which reschedules the whole upload after delayBeforeRetry until the count reaches
 * zero, then reports the error. A finished PUT counts as success only when the local MD5 matches
 * the hash taken from the request. The caller then gets the upload URL without its query string,
 * plus that hash.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JalmeRia;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace UcHoloplayer
{
    public static class UploadViaSignedUrl
    {
        private const float delayBeforeRetry = 5f;
        public static void upload(FileX fileToUpload, string contentType, UnityAction<string, string> callback, UnityAction<string> callbackErr, int uploadRetry)
        {
            //-----Retry callback, when no retry options left it will return the error message
            Action<string> retryOrReturnError = (error) =>
            {
                // Each retry restarts from the signed-URL request with the count lowered by one,
                // so uploadRetry 2 allows three attempts before callbackErr gets the last error.
                if (uploadRetry > 0)
                {
                    Log.e($"UploadError: retries left={uploadRetry}, error={error} -- file {fileToUpload.getFileName()}");
                    MainThread.getInstance().execOnNextFrame(() =>
                    {
                        upload(fileToUpload, contentType, callback, callbackErr, uploadRetry - 1);
                    }, 1, 1, delayBeforeRetry);
                }
                else
                {
                    callbackErr(error);
                }
            };

            getSignedUrl(contentType, (resp) =>
            {
                // A response that arrives but carries error text is retried like a transport
                // failure.
                if (resp != null && resp.error.isNullOrEmpty())
                    MainThread.startCoroutine(uploadToSignedUrl(fileToUpload, resp, callback, retryOrReturnError));
                else
                    retryOrReturnError(resp != null ? resp.error : "signedUrl response is null");
            }, retryOrReturnError);
        }

        private static void getSignedUrl(string contentType, Action<HoloUpload.SignedURLResponse> onSignedUrlRespSucc, Action<string> callbackErr)
        {
            string url = "https://app.service.example/v1/file/signedUrl";
            var parameter = new Dictionary<string, string>
            {
                ["contentType"] = contentType
            };


            var request = new Rest(61000, false).get<HoloUpload.SignedURLResponse>(url, parameter, onSignedUrlRespSucc);
            request.setOnError((e) => {
                // Logs only when no error callback took the message.
                if (!callbackErr.InvokeIfNotNull(e.Message))
                {
                    Log.e($"failed get signedUrl for url={url}");
                }
            });
        }

        private static IEnumerator uploadToSignedUrl(FileX fileToUpload, HoloUpload.SignedURLResponse resp, UnityAction<string, string> callback, Action<string> callbackErr)
        {
            //----------CREATE AND SEND WEB-REQUEST-----------------
            var startTimeUploadUr = Time.realtimeSinceStartup;
            var bytesToUpload = fileToUpload.readAllBytes();
            // An empty file is deleted and reported through callbackErr, which from upload is the
            // retry closure.
            if(bytesToUpload.isNullOrEmpty())
            {
                Log.e($"will delete an empty file={fileToUpload}");
                fileToUpload.aEx_delete();
                callbackErr.InvokeIfNotNull($"abort uploading: {fileToUpload}, bytes are empty or null");
                yield return null;
                yield break;
            }
            var www = UnityWebRequest.Put(resp.data.uploadUrl, bytesToUpload);
            
            // The content type comes from the signed-URL response, not the contentType argument;
            // the response's extra headers follow.
            www.SetRequestHeader("content-type", resp.data.type);
            foreach (var header in resp.data.headers)
            {
                www.SetRequestHeader(header.Key, header.Value);
            }
            var startTimeUpload = Time.realtimeSinceStartup;
            yield return www.Send();
            //----------CREATE AND SEND WEB-REQUEST-----------------

            if (www.isNetworkError || !www.error.isNullOrEmpty())
            {
                callbackErr.InvokeIfNotNull(www.error);
            }
            else
            {
                try
                {
                    // Accepted only when the local file's MD5 equals the hash read from the
                    // finished request; a mismatch goes to the error path.
                    if (fileToUpload.getMd5HashString() == www.getMD5HashV2())
                    {
                        string valueThatWantToSaveInDb = createUriSchemeFromUploadUrl(fileToUpload, resp, startTimeUpload);


                        if (valueThatWantToSaveInDb.isNullOrEmpty())
                        {
                            callbackErr.InvokeIfNotNull("uriScheme from upload url is null or empty! " + fileToUpload);
                        }
                        else
                        {
                            callback?.Invoke(valueThatWantToSaveInDb, www.getMD5HashV2());
                        }
                    }
                    else
                    {
                        callbackErr.InvokeIfNotNull("hash of upload did not mach local file " + fileToUpload);
                    }
                }
                catch(Exception e)
                {
                    // Exceptions while checking or building the stored value are logged and
                    // reported rather than escaping the coroutine.
                    Log.e(new Exception("Exception after upload done", e));
                    callbackErr.InvokeIfNotNull(string.Empty + e);
                }
            }
            // Reached on both the error and success paths, after their callbacks have run.
            www.Dispose();
            yield return null;
        }

        private static string createUriSchemeFromUploadUrl(FileX fileToUpload, HoloUpload.SignedURLResponse resp, float startTimeUpload)
        {
            Uri myUri;
            Uri.TryCreate(resp.data.uploadUrl, UriKind.Absolute, out myUri);

            string valueThatWantToSaveInDb = (myUri.Scheme + "://" + myUri.Host + myUri.AbsolutePath);

            //check if the new way (using uri scheme instead of query params) is working (the new way of having the url as reference in db)
            string oldWayValue = resp.data.uploadUrl.Split("?").First();
            // Only logged on mismatch, for example when the URL names a port; the Uri-based value
            // is returned either way.
            if(valueThatWantToSaveInDb != oldWayValue)
            {
                Log.e("wrong upload url: "+ oldWayValue + ", uri schema:" + valueThatWantToSaveInDb);
            }

            logTiming("file " + fileToUpload.getFileName() + " uploaded to url = " + valueThatWantToSaveInDb + "     duration=", startTimeUpload);
            return valueThatWantToSaveInDb;
        }

        private static void logTiming(string text,float generateUploadURLTimestamp)
        {
        }
    }
}
