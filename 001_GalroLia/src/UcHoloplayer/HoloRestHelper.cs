/*
 * Static helpers carry the Unity client's REST traffic with the holo player backend: file and
 * project uploads, project lookup and version downloads, login, and user, company and trial
 * queries. Most calls build a URL from Constants.holoplayerApiBasepath, send it through a
 * JalmeRia.Rest request or a UnityWebRequest, and report only through callbacks, often with null
 * or false on failure. Coroutine work goes through startCoroutine, which moves to the main thread
 * and runs it on the instance from getInstance. The legacy file upload retries by starting a fresh
 * coroutine with a higher counter, sharing the static retry limit and delay. Login clears cookies,
 * stores the new session id, then fetches the logged-in user, which also starts a trial check.
 */
using static HoloUpload;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UcHoloplayer.DataModel;
using UnityEngine;
using UnityEngine.Networking;
using JalmeRia;
using UcHttp;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UiUtil;
using UcHoloplayer.UI;

namespace UcHoloplayer
{
    /// <summary>
    /// Being a MonoBehaviour lets this class host coroutines; all public work is static and reaches
    /// a component through getInstance only when a coroutine has to be started.
    /// </summary>
    public class HoloRestHelper : MonoBehaviour
    {

        /// <summary>
        /// Content type strings that callers can pass as the contentType argument of uploadFileV2.
        /// </summary>
        public const string CONTENT_TYPE_JSON = "application/json";
        public const string CONTENT_TYPE_JPEG = "image/jpeg";
        public const string CONTENT_TYPE_ZIP = "application/zip";

        public const string AUTHENTICATION_ERR = "authentication_error";
        public const string NOT_FOUND_ERR = "not_found_error";

        void Start()
        {
        }

        [Obsolete("use uploadFileV2, only use this for onPremise and EU version", true)]
        public static void uploadFile(FileX fileToUpload,
            UnityEngine.Events.UnityAction<ServerAsset> callback,
            UnityEngine.Events.UnityAction<string> callbackErr)
        {
            // A missing file never starts a request: the error text goes to callbackErr if one is
            // given, otherwise only to the log.
            if (fileToUpload.isNotNullAndExists())
            {
                // The retry counter starts at 0, so together with maxUploadRetry of 10 the
                // coroutine makes at most 11 attempts before giving up.
                startCoroutine(FileUpload(fileToUpload, callback, callbackErr, 0, Constants.holoplayerApiBasepath));
            }
            else
            {
                var errMsg = "Cant upload non-existing file=" + fileToUpload;
                if(callbackErr != null)
                {
                    callbackErr(errMsg);
                }else
                {
                    Log.e(errMsg);
                }                
            }
        }

        /// <summary>
        /// Every coroutine in this class is started through here, including each retry of
        /// FileUpload, so they all run on the same component.
        /// </summary>
        public static void startCoroutine(IEnumerator coroutineToStart)
        {
            //we need go to the main-thread to start the coroutine
            MainThread.InvokeAsync(() => {
                getInstance().StartCoroutine(coroutineToStart);
            });
        }

        /// <summary>
        /// Unlike uploadFile, callbackErr is called directly when the file is missing, so callers
        /// must pass a non-null error callback.
        /// </summary>
        public static void uploadFileV2(FileX fileToUpload,
            string contentType,
            UnityEngine.Events.UnityAction<string, string> callback,
            UnityEngine.Events.UnityAction<string> callbackErr,
            int uploadRetry = -1)
        {
            if (fileToUpload.isNotNullAndExists())
            {
                // Any retry count of 0 or below falls back to maxUploadRetry: with the default of
                // -1 the signed-URL upload gets 10 retries, while a caller passing 3 gets 3.
                UploadViaSignedUrl.upload(fileToUpload, contentType, callback, callbackErr, uploadRetry > 0 ? uploadRetry : maxUploadRetry);
            }
            else
            {
                callbackErr("Cant upload non-existing file=" + fileToUpload);
            }
        }

        public static HoloRestHelper getInstance(bool createIfNull = true)
        {
            // createIfNull is passed on unchanged; with the default true this is how
            // startCoroutine obtains a component to run coroutines on.
            return Singleton.instance<HoloRestHelper>(createIfNull);
        }

        /// <summary>
        /// Shared by all upload attempts: the retry ceiling, and the delay in seconds that
        /// FileUpload waits before each retry.
        /// </summary>
        static int maxUploadRetry = 10;
        static float maxWaitingTimeForRetry = 5f;


        [Obsolete("use FileUploadV2, only use this for OnPremises")]
        public static IEnumerator FileUpload(
            FileX fileToUpload, UnityEngine.Events.UnityAction<ServerAsset> callback, UnityEngine.Events.UnityAction<string> callbackErr = null, int uploadretry = 0, string secureUrl = Constants.holoplayerApiBasepath)
        {
            // Both upload steps are timed with realtimeSinceStartup, so the measured durations are
            // not affected by Time.timeScale.
            var startTimeUploadUr = Time.realtimeSinceStartup;
            var request = UnityWebRequest.Get(secureUrl + "/v1/file/generateUploadURL");
            // Step one asks the server for an upload URL; the file bytes are only read and sent
            // once that request has succeeded.
            yield return request.Send();

            if (request.isNetworkError || request.isHttpError)
            {
                Log.e("Upload-Retry nr: " + uploadretry + " (file " + fileToUpload.getFileName() + ") will retry in " + maxWaitingTimeForRetry + " s");
                // Each failed attempt waits 5 seconds and starts a new coroutine with the counter
                // raised by one; the current coroutine then runs on to dispose its request and
                // end. With the counter at 10 no more retries are made and callbackErr receives
                // the request error.
                if (uploadretry < maxUploadRetry)
                {
                    yield return new WaitForSeconds(maxWaitingTimeForRetry);
                    startCoroutine(FileUpload(fileToUpload, callback, callbackErr, ++uploadretry, secureUrl));
                }
                else
                {
                    Log.e("maximal retry (=" + maxUploadRetry + ") is reached, skip uploading (file " + fileToUpload.getFileName() + ")");
                    if (callbackErr != null)
                    {
                        callbackErr(request.error);
                    }
                }
            }
            else
            {
                // logTiming has an empty body, so this call records nothing.
                logTiming("generateUploadURL duration: ", startTimeUploadUr);

                //relative or absolute url
                string jsonResp = request.downloadHandler.text;
                var jsonReader = RenraVo.SimpleUi.Util.IO.newDefaultJsonReader();
                var resp = jsonReader.Read<GenerateUploadURLResponse>(jsonResp);
                // Example: for a response uploadUrl of "/files/abc" the relative path is joined to
                // secureUrl, giving secureUrl + "/files/abc"; an absolute URL is used as it is.
                var uploadUrl = resp.data.uploadUrl;
                if (RestHelper.isAbsoluteUrl(uploadUrl) == false)
                {
                    uploadUrl = secureUrl + uploadUrl;
                }

                // Upload
                var formData = new WWWForm();
                // The whole file is read into memory and sent as one multipart field named
                // "myFile", with the file's own name as the part file name.
                formData.AddBinaryData(
                    "myFile",
                    fileToUpload.readAllBytes(), 
                    fileToUpload.getFileName()          
                );               

                UnityWebRequest www = UnityWebRequest.Post(uploadUrl, formData);
                float startTimeUpload = Time.realtimeSinceStartup;
                yield return www.Send();
                // Only network errors count as a failure at this point; an HTTP error status falls
                // through to the response check below, which then fails and goes through the same
                // retry path.
                if (www.isNetworkError)
                {
                    Log.e("Retry nr: " + uploadretry + " :" + www.error + " (file " + fileToUpload.getFileName() + ") will retry in " + maxWaitingTimeForRetry + " s");
                    if (uploadretry < maxUploadRetry)
                    {
                        yield return new WaitForSeconds(maxWaitingTimeForRetry);
                        startCoroutine(FileUpload(fileToUpload, callback, callbackErr, ++uploadretry, secureUrl));
                    }
                    else
                    {
                        Log.e("maximal retry (=" + maxUploadRetry + ") is reached, skip uploading file " + www.error + " (file " + fileToUpload.getFileName() + ")");
                        if (callbackErr != null)
                        {
                            callbackErr(www.error);
                        }
                    }
                }
                else
                {
                    logTiming("file " + fileToUpload.getFileName() + " uploaded: ", startTimeUpload);

                    // The upload counts as done only if the server echoes the local file's MD5
                    // hash and returns a non-empty uploadUrl; a mismatch, an unreadable body or a
                    // missing data object leaves this false and leads to a retry.
                    bool doneUploading = false;
                    try
                    {
                        //due to a bug in unity, we need to read the download handler before
                        string response = www.downloadHandler.text;
                        UploadFileResponse respData = jsonReader.Read<UploadFileResponse>(response);
                        if (respData.data.md5hash.Equals(fileToUpload.getMd5HashString()) && !respData.data.uploadUrl.isNullOrEmpty())
                        {
                            // The flag is set before the callback runs, so an exception thrown by
                            // the callback is logged in the catch block but does not cause the
                            // file to be uploaded again.
                            doneUploading = true;

                            if(callback != null)
                            {
                                callback(respData.data);
                            }                            
                        }
                        else
                        {
                            Log.e("Failed to upload file" + fileToUpload);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Parse errors and exceptions thrown by the callback both end up here;
                        // they are logged, and they lead to a retry only if doneUploading is still
                        // false.
                        Exception ueEx = new Exception("Error in callback after upload done", ex);
                        Log.e(ueEx);
                    }

                    if (!doneUploading)
                    {
                        if (uploadretry < maxUploadRetry)
                        {
                            Log.e("Retry nr: " + uploadretry + " :" + www.error + " (file " + fileToUpload.getFileName() + ") will retry in " + maxWaitingTimeForRetry + " s");
                            yield return new WaitForSeconds(maxWaitingTimeForRetry);
                            startCoroutine(FileUpload(fileToUpload, callback, callbackErr, ++uploadretry, secureUrl));
                        }
                        else
                        {
                            Log.e("maximal retry (=" + maxUploadRetry + ") is reached, skip uploading file " + www.error + " (file " + fileToUpload.getFileName() + ")");
                            if (callbackErr != null)
                            {
                                callbackErr(www.error);
                            }
                        }
                    }
                }
                // The upload request is disposed after both of its branches, including the ones
                // that have already scheduled a retry coroutine, because each retry creates its
                // own requests.
                www.Dispose();
            }
            request.Dispose();
            // Reached on every path, so both the URL request and the upload request have been
            // disposed before the coroutine ends.
            yield return null;
        }

        static void logTiming(string text, float generateUploadURLTimestamp)
        {
        }

        public static void uploadHoloProject(ProjectUpload p, Action<HoloResponse> callback)
        {
            // Project metadata is posted as typed JSON to /v2/projects; the callback receives the
            // parsed HoloResponse, or null after any error, which is also logged.
            sendUploadPostRequest(p, callback);
        }

        private static void sendUploadPostRequest(ProjectUpload p, Action<HoloResponse> callback)
        {
            new JalmeRia.Rest(Constants.REST_TIMEOUT_DEFAULT, false)
                .post<ProjectUpload, HoloResponse>(Constants.holoplayerApiBasepath + "/v2/projects", p, callback)
                .setOnError(delegate (Exception e)
                {
                    Log.e(e);
                    callback(null);
                });
        }

        public static void uploadHoloProjectV2(ProjectUpload p, Action<string> callback)
        {
            // The V2 variant serialises the project itself and hands back the raw response text
            // instead of a parsed object.
            var jsonWriter = RenraVo.SimpleUi.Util.IO.newDefaultJsonWriter();
            string data = jsonWriter.Write(p);
            startCoroutine(uploadHoloProjectCoroutine(Constants.holoplayerApiBasepath + "/v2/projects", data, callback));
        }

        private static IEnumerator uploadHoloProjectCoroutine(string url, string data, Action<string> callback)
        {
            UnityWebRequest www = UnityWebRequest.Post(url, data);
            // The data string is set again as the JSON body, so the request body is sent as JSON
            // rather than as the form-encoded string that Post(url, string) produces.
            www.setJsonBody(data);
            yield return www.Send();
            // Only network errors are reported as errors; on an HTTP error status the body text is
            // passed on. Both cases arrive as a plain string, so the callback cannot tell them
            // apart by type.
            if (www.isNetworkError)
            {
                Log.e(www.error);
                callback(www.error);
            }
            else
            {
                callback(www.downloadHandler.text);
            }
            yield return null;
        }

        

        public static void downloadThumnailForProject(Downloader d, Project p, FileX projectCacheFolder, Action<FileX> onDownloaded)
        {
            // The thumbnail URL is completed first, and the target file name comes from the
            // project and the cache folder; whether a download is needed is left to the
            // Downloader.
            string url = p.thumbnailUrl.getCompleteUrl();
            FileX targetFile = p.getThumbnailFilename(projectCacheFolder);
            d.downloadToFileIfNeededAsync(url, targetFile, onDownloaded);
        }

        public static bool loadHoloFromUrl(string holoUrl, Action<Project> onProjectDetailsLoaded)
        {
            // Only ids above 0 start a request: a parse failure gives -1, and an id of 0 is also
            // rejected, so the method then returns false and the callback is never called.
            var projId = getProjectIdFor(holoUrl);
            if (projId > 0)
            {
                downloadProjectDetailsForId(projId, onProjectDetailsLoaded);
                return true;
            }
            return false;
        }

        /// <summary>
        /// holoUrl must not be null, because Contains is called on it before any check. The "id="
        /// form is tried first, so a URL holding both forms is parsed by its first "id=".
        /// </summary>
        public static long getProjectIdFor(string holoUrl)
        {
            if (holoUrl.Contains("id="))
            {
                // Example: "...?id=42&lang=en" gives "42&lang=en" after the 3-character "id=", is
                // cut at the first "&" to "42", and parses to 42; "...?id=abc" gives -1.
                int idIndexStart = holoUrl.IndexOf("id=") + 3;
                string idAsString = holoUrl.Substring(idIndexStart);
                if (idAsString.Contains("&"))
                {
                    idAsString = idAsString.Substring(0, idAsString.IndexOf("&"));
                }
                long parsedId;
                return long.TryParse(idAsString, out parsedId) ? parsedId : -1;
            }
            else if (holoUrl.Contains("#player/"))
            {
                // Example: "...#player/17/view" gives "17/view", is cut at the first "/" to "17",
                // and parses to 17; with nothing after "#player/" the parse fails and -1 is
                // returned.
                int idIndexStart = holoUrl.IndexOf("#player/") + "#player/".Length;
                string idAsString = holoUrl.Substring(idIndexStart);
                if (idAsString.Contains("/"))
                {
                    idAsString = idAsString.Substring(0, idAsString.IndexOf("/"));
                }
                long parsedId;
                return long.TryParse(idAsString, out parsedId) ? parsedId : -1;
            }
            else
            {
                Debug.LogWarning("Unknown holo-url: " + holoUrl);
                return -1;
            }
        }

        public static void downloadProjectDetailsForId(long id, Action<Project> result)
        {
            downloadProjectDetailsForIdV2(id.ToString(), result);
        }
        public static void downloadProjectDetailsForIdV2(string id, Action<Project> result)
        {
            // The raw id string is put into the path without checks or encoding;
            // downloadProjectDetailsForId gets here by turning its long id into a string.
            string url = Constants.holoplayerApiBasepath + "/v2/projects/" + id;

            new JalmeRia.Rest(Constants.REST_TIMEOUT_DEFAULT, false)
                .get<HoloProjectResponse>(
                    url.getCompleteUrl(),
                    delegate (HoloProjectResponse r)
                    {
                        // A missing response, a missing data object or an invalid project id is
                        // treated like a failed request: it is logged and result receives null, so
                        // callers must handle null.
                        if(r == null || r.data == null || !r.data.hasValidId())
                        {
                            Log.e("Could not load details for project " + id);
                            result(null);
                            return;
                        }                        
                        result(r.data);
                        return;
                    })
                .setOnError(delegate (Exception e)
                {
                    Log.e(e);
                    result(null);
                });
        }

        private static string getBaseAndCurrentVersionUrl(long id)
        {
            // Example: id 5 gives basepath + "/v2/projects/5/baseAndCurrentVersion"; these URL
            // builders differ only in their last path segment.
            return Constants.holoplayerApiBasepath + "/v2/projects/" + id + "/baseAndCurrentVersion";
        }

        private static string getProjectVersionsUrl(string id)
        {
            return Constants.holoplayerApiBasepath + "/v2/projects/" + id + "/versions";
        }

        private static string getUrlToArchiveProj(long id)
        {
            return Constants.holoplayerApiBasepath + "/v2/projects/" + id + "/archive";
        }

        private static string getUrlToRestoreArchivedProj(long id)
        {
            return Constants.holoplayerApiBasepath + "/v2/projects/" + id + "/restore";
        }

        private static string getUrlDownloadCompletedProj(string id)
        {
            return Constants.holoplayerApiBasepath + "/v2/projects/" + id + "/downloadCompleted";
        }

        public static void setProjToDownloadCompleted(Project proj, Action<Project> OnDone, Action<System.Exception> onErrCallback)
        {
            // A PUT with an empty string body marks the project as downloaded; OnDone receives the
            // project from the response, and failures go unchanged to onErrCallback.
            new JalmeRia.Rest(Constants.REST_TIMEOUT_DEFAULT, false).put<string, HoloProjectResponse>(getUrlDownloadCompletedProj(proj.id), string.Empty, response => OnDone.InvokeIfNotNull(response.data)).setOnError(onErrCallback);
        }

        public static void getArchivedProjects(Action<List<Project>> onSuccess, Action<string> onError)
        {
            new JalmeRia.Rest(Constants.REST_TIMEOUT_DEFAULT, false).get<HoloArchivedProjectResponse>(
                Constants.holoplayerApiBasepath + "/v2/projects/archived"
                , projectResponse =>
                {
                    // A null response is reported to onError as an empty-list message; a response
                    // whose data list is empty still goes to onSuccess.
                    if (projectResponse == null)
                    {
                        if (projectResponse == null)
                        {
                            Log.e("Response of " + Constants.holoplayerApiBasepath + "/v2/projects/archived is null");
                        }
                        else
                        {
                            Log.e(Constants.holoplayerApiBasepath + "/v2/projects/archived" + ",status=" + projectResponse.status + ",err=" + projectResponse.error_v2 + ",devMsg=" + projectResponse.devMessage);
                        }
                        onError.InvokeIfNotNull("List of archived projects was emtpy");
                    } else
                    {
                        onSuccess(projectResponse.data);                        
                    }
                } ).setOnError(e => onError(string.Empty + e)) ;
        }

        /// <summary>
        /// OnDownloaded receives null after a failed request, so callers must treat null as "not
        /// loaded".
        /// </summary>
        public static void downloadRemoteBaseAndCurrentSlideJson(long id, long timestamp, Action<HoloBaseVersionResponse> OnDownloaded)
        {
            var tsp = "?timestamp=" + timestamp;
            string baseUrl = getBaseAndCurrentVersionUrl(id);

            // Example: id 5 with timestamp 1234 requests
            // ".../v2/projects/5/baseAndCurrentVersion?timestamp=1234"; a new timestamp gives a
            // new URL each time.
            baseUrl += tsp; //avoid caching

            new JalmeRia.Rest(Constants.REST_TIMEOUT_DEFAULT, false).get(baseUrl.getCompleteUrl(), OnDownloaded).setOnError(e => { Log.e("Cant load holo from " + baseUrl, e); OnDownloaded(null); });
        }

        public static void downloadProjectHistory(string id, Action<HoloVersionListResponse> OnDownloaded)
        {
            string baseUrl = getProjectVersionsUrl(id);

            // Same error handling as the slide download: it is logged with the URL, and the
            // callback receives null.
            new JalmeRia.Rest(Constants.REST_TIMEOUT_DEFAULT, false).get(baseUrl.getCompleteUrl(), OnDownloaded).setOnError(e => { Log.e("Cant load holo from " + baseUrl, e); OnDownloaded(null); });
        }

        internal static void resetPassword(string email, Action<bool> onResult)
        {
            var postParams = new Dictionary<string, object>();
            // A null email is sent as an empty string rather than a JSON null.
            postParams.Add("resetpw_email", email ?? string.Empty);
            string data = (Rest.jsonWriter.Write(postParams));
            UnityWebRequest www = UnityWebRequest.Post(Constants.holoplayerApiBasepath + "/v1/auth/resetPw", data);
            www.setJsonBody(data);
            // onResult only says whether the request succeeded (true) or failed (false); the
            // response text is ignored.
            www.SendV2(Constants.REST_TIMEOUT_DEFAULT).onSuccess<string>(resp => onResult.InvokeIfNotNull(true)).onError = exception => onResult.InvokeIfNotNull(false);

        }

        internal static void loginWithEmailPw(string email, string pw, System.Action<bool, HoloUser> onLoginResponse)
        {
            var postParams = new Dictionary<string, string>();
            postParams.Add("userId", email);
            postParams.Add("password", pw);
            // Email and password are sent as form fields named userId and password; only the V3
            // flow is used.
            loginWithEmailPwV3(onLoginResponse, postParams);
        }

        [Obsolete("Use loginWithEmailPwV3, loginWithEmailPwV2 uses user data from response, user data is not correct")]
        static void loginWithEmailPwV2(Action<bool, HoloUser> onLoginResponse, Dictionary<string, string> formParams)
        {
            new JalmeRia.Rest(Constants.REST_TIMEOUT_DEFAULT, false)
                .post<HoloUserResponse>(Constants.holoplayerApiBasepath + "/v1/auth/basicLogin", formParams, delegate (HoloUserResponse resp)
                {
                    if (resp == null)
                    {
                        onLoginResponse(false, null);
                    }
                    else
                    {
                        // Success here requires a data object with a non-empty userId.
                        onLoginResponse(resp.data != null && !resp.data.userId.isNullOrEmpty(), resp.data);
                    }
                });
        }

        static void loginWithEmailPwV3(Action<bool, HoloUser> onLoginResponse, Dictionary<string, string> formParams)
        {
            // Cookies are cleared before the login request, so the session id stored below is the
            // only one in use for the calls that follow.
            iOSUtils.clearCookie();
            new JalmeRia.Rest(Constants.REST_TIMEOUT_DEFAULT, false)
                .post<UnityWebRequest>(Constants.holoplayerApiBasepath + "/v1/auth/basicLogin", formParams, delegate (UnityWebRequest www)
                {
                    // The session header value is split on '=' and the last part is kept:
                    // "JSESSIONID=abc" becomes "abc".
                    var sessionId = www.getResponseHeaders().getJsessionId().Split('=').Last();
                    UI.UserManager.addJsessionCookie(sessionId);

                    // Whether the login worked is decided by the getLoggedInUser check with the
                    // new session cookie, not by the body of the login response.
                    getLoggedInUser((isLoggedIn, userLoggedIn) => onLoginResponse(isLoggedIn, userLoggedIn));
                });
        }

        [Obsolete("Use loginWithEmailPwV3, user data is not used here")]
        static void loginWithEmailPwV1(Action<bool, HoloUser> onLoginResponse, Dictionary<string, string> formParams)
        {
            new JalmeRia.Rest(Constants.REST_TIMEOUT_DEFAULT, false)
                .post<UnityWebRequest>(Constants.holoplayerApiBasepath + "/v1/auth/basicLogin", formParams, delegate (UnityWebRequest www)
                {
                    // The response body is parsed directly, and resp is used without a null check;
                    // if the data has no userId, the user is fetched with getLoggedInUser instead.
                    var resp = RenraVo.SimpleUi.Util.IO.newDefaultJsonReader().Read<HoloUserResponse>(www.downloadHandler.text);
                    if (resp.data != null && !resp.data.userId.isNullOrEmpty())
                    {
                        var header = www.getResponseHeaders();
                        var cookieSetSuccesfully = HTTP.CookieJar.Instance.SetCookie(new HTTP.Cookie(header.getJsessionId() + "; path=/; domain=playerservice.example"));
                        cookieSetSuccesfully = HTTP.CookieJar.Instance.SetCookie(new HTTP.Cookie(header.getJsessionId() + "; path=/; domain=www.playerservice.example"));
                        onLoginResponse(true, resp.data);
                    }
                    else
                    {
                        getLoggedInUser((isLoggedIn, userLoggedIn) => onLoginResponse(isLoggedIn, userLoggedIn));
                    }
                });
        }

        [Obsolete("Use V2 instead!")]
        public static void getLoggedInUser(Action<bool, HoloUser> onUserResult)
        {
            new JalmeRia.Rest(Constants.REST_TIMEOUT_DEFAULT, false)
                .get<HoloUserResponse>(Constants.holoplayerApiBasepath + "/v1/users/getLoggedInUser", delegate (HoloUserResponse resp)
                {
                    // Success needs a response with data and a non-empty userId; on failure the
                    // callback still receives resp.data if a response arrived, which may be a user
                    // object without an id.
                    if (resp == null || resp.data == null || resp.data.userId.isNullOrEmpty())
                    {
                        onUserResult(false, resp == null ? null : resp.data);
                    }
                    else
                    {
                        onUserResult(true, resp.data);
                        // The trial check runs after the callback, so callers get the user first;
                        // any trial overlay appears later, once that request returns.
                        applyTrialIfPossible(resp.data);
                    }
                }).setOnError(err => { Log.e("HoloRestHelper.GetLoggedInUser caused an error", err); onUserResult(false, null); });
        }
        [Obsolete("Should normally use UserManager.getLoggedInUser instead")]
        public static void getLoggedInUserV2(Action<bool, HoloUserResponse> onUserResult)
        {
            new JalmeRia.Rest(Constants.REST_TIMEOUT_DEFAULT, false)
                .get<HoloUserResponse>(Constants.holoplayerApiBasepath + "/v1/users/getLoggedInUser", delegate (HoloUserResponse resp)
                {
                    if (resp == null || resp.data == null || resp.data.userId.isNullOrEmpty())
                    {
                        // Unlike getLoggedInUser, the whole response object is passed on, so
                        // callers can inspect its status and error fields; on request errors it is
                        // null.
                        onUserResult(false, resp);
                    }
                    else
                    {
                        onUserResult(true, resp);
                        applyTrialIfPossible(resp.data);
                    }
                }).setOnError(err => { Log.e("HoloRestHelper.GetLoggedInUser caused an error", err); onUserResult(false, null); });
        }

        public static void getUserCompanies(Action<bool, UserCompany[]> onCompaniesResult)
        {
            new JalmeRia.Rest(Constants.REST_TIMEOUT_DEFAULT, false)
                .get<UserCompanyResponse>(Constants.userDashboardCompany, delegate (UserCompanyResponse resp)
                {
                    // No companies and a failed request are both reported as false, but the first
                    // gives an empty array and the second gives null, so callers must check the
                    // array for null.
                    if (resp == null || resp.data.isNullOrEmpty())
                    {
                        onCompaniesResult.InvokeIfNotNull(false, new UserCompany[] { });
                    }
                    else
                    {
                        onCompaniesResult.InvokeIfNotNull(true, resp.data);
                    }
                }).setOnError(err => { Log.e("HoloRestHelper.getUserCompanies caused an error", err); onCompaniesResult.InvokeIfNotNull(false, null); });
        }

        public static void getGetCompanyAreaUsage(string companyID, Action<bool, CompanyUsageData> onUsageResult)
        {
            new JalmeRia.Rest(Constants.REST_TIMEOUT_DEFAULT, false)
                .get<CompanyUsageResponse>(Constants.userDashboardUsage(companyID), delegate (CompanyUsageResponse resp)
                {
                    // Usage data counts as valid only if it contains a user; otherwise the
                    // callback gets false and null.
                    if (resp?.data?.user == null)
                    {
                        onUsageResult.InvokeIfNotNull(false, null);
                    }
                    else
                    {
                        onUsageResult.InvokeIfNotNull(true, resp.data);
                    }
                }).setOnError(err => { Log.e("HoloRestHelper.getGetCompanyAreaUsage caused an error", err); onUsageResult.InvokeIfNotNull(false, null); });
        }

        private static void ShowFreeTrialOverlay()
        {
            // The overlay builder adds one text element stretched over the target; the three
            // trailing arguments go to TransparentOverlay.showOverlay as given.
            var oneLineDisplayTime = 200;
            TransparentOverlay.showOverlay(delegate (SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
            {
                var infotext = target.aEx_addChild(f.newText("You are now in the free trial period." +
                    "\n During your trial you can try out all features, including Time Travel and Multi Sheets."));
                f.initTransformStretchMiddle(infotext);
            }, true, true, oneLineDisplayTime);
        }

        private static void ShowMultiSheetTrialOverlay()
        {
            var oneLineDisplayTime = 200;
            TransparentOverlay.showOverlay(delegate (SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
            {
                var infotext = target.aEx_addChild(f.newText("You are now in the free Multi Sheet Trial." +
                    "\n During your trial you can create projects with multiple sheets."));
                f.initTransformStretchMiddle(infotext);
            }, true, true, oneLineDisplayTime);
        }

        /// <summary>
        /// The request is sent without waiting for its answer, so the method returns true right
        /// away, whatever the server later reports. The loggedInUser argument is not read; the
        /// outcome comes from the response alone.
        /// </summary>
        public static bool applyTrialIfPossible(HoloUser loggedInUser)
        {
            string url = Constants.holoplayerApiBasepath + "/v2/payments/applyTrial";

            new JalmeRia.Rest(Constants.REST_TIMEOUT_DEFAULT, false)
                .get(url, delegate (HoloUserResponse resp)
                {
                    // Both checks need status "success"; if both plan flags are set, only the
                    // free-trial overlay is shown. Request errors go to an empty handler, so a
                    // failure shows nothing.
                    if (resp.status.Equals("success") && resp.data.isTrialPlanJustActivated())
                    {
                        ShowFreeTrialOverlay();
                    }
                    else if (resp.status.Equals("success") && resp.data.isMultiSheetPlanJustActivated())
                    {
                        ShowMultiSheetTrialOverlay();
                    }
                })
                .setOnError(delegate (Exception a)
                {
                });

            return true;
        }

        internal static void uploadHoloProjectWithGroup(Project p, string userId, string groupId, string companyId, Action<HoloResponse> callback)
        {
            // The URL is built from Constants.companyDashboard, so the project is created under
            // the given company instead of under the holo player base path.
            string relative = Constants.companyDashboard + companyId + "/project";

            var postParams = new Dictionary<string, object>();
            postParams.Add("name", p.name);
            // A null clientName is sent as an empty string; the other fields, including groupId,
            // are sent as they are.
            postParams.Add("clientName", p.clientName == null ? string.Empty : p.clientName);
            postParams.Add("address", p.address);
            postParams.Add("projectManagerIdentity", userId);
            postParams.Add("archivingState", p.archivingState);
            postParams.Add("accessLevel", p.accessLevel);
            postParams.Add("groupId", groupId);
            postParams.Add("sqft", p.sqrftUse);

            string data = (Rest.jsonWriter.Write(postParams));
            UnityWebRequest www = UnityWebRequest.Post(relative, data);
            www.setJsonBody(data);

            // The callback receives the parsed HoloResponse on success and null on any error.
            www.SendV2(Constants.REST_TIMEOUT_DEFAULT).onSuccess<HoloResponse>(x => { callback(x); }).onError = exception => callback(null);
        }

        /// <summary>
        /// Marking it Obsolete with error set to true makes any call to this method a compile
        /// error.
        /// </summary>
        [Obsolete("Public holos not supported anymore", true)]
        public static bool loadPublicHolos(Action<HoloProjectListResponse> onPublicProjectsReceived, int offset = 0, int nrOfProjectsPerPage = 6, int explorePageOrderType = 2, int minViews = 0)
        {
            // Example with the defaults:
            // ".../v2/projects/gallery?begin=0&step=6&minviews=0&order=2".
            string url = Constants.holoplayerApiBasepath + "/v2/projects/gallery?begin=" + offset + "&step=" + nrOfProjectsPerPage + "&minviews=" + minViews + "&order=" + explorePageOrderType;

            new JalmeRia.Rest(Constants.REST_TIMEOUT_DEFAULT, false)
                .get<HoloProjectListResponse>(url, (resp) => onPublicProjectsReceived(resp));

            return true;
        }
    }
}
