/*
 * Wraps the file hosting service's HTTP API as a Unity component. Each public call builds headers
 * and a JSON argument, creates a BoxitRequest through _AddRequest and starts one of its
 * coroutines, passing in the caller's callbacks plus a log hook and RemoveRequest for cleanup. The
 * access token lives in PlayerPrefs and is read again for every request's Authorization header or
 * URL. Sync chains calls: it fetches remote metadata, compares times with the local file, then
 * uploads or downloads. Each pending sync is kept in a SyncMap that is found again by the id of
 * whichever request reports back.
 */
using System;
using System.Collections.Generic;
using Boxit2.Complex_Requests;
using Boxit2.Requests;
using Boxit2.Responses;
using RenraVo.SimpleUi.Util;
using UnityEngine;


namespace Boxit2
{
    /// <summary>
    /// Every request runs as a coroutine started on this component, so it must sit on an active
    /// GameObject for calls to progress. Deactivating or destroying that GameObject stops pending
    /// requests, and their callbacks never fire.
    /// </summary>
    public class BoxitClient : MonoBehaviour
    {
        public enum
            LogLevelEnum
        {
            WarningsAndErrors = 0,
            All = 1
        };

        /// <summary>
        /// Prefix of the PlayerPrefs key that holds the token, so clients with different ids keep
        /// separate sign-ins on one device. Changing it at runtime hides a stored token until it is
        /// set back.
        /// </summary>
        public string boxitClientId;
        public string appKey;
        public string appSecret;
        /// <summary>
        /// Written into the authorize URL as lowercase "true" or "false".
        /// </summary>
        public bool disableSignup;
        /// <summary>
        /// Checked by _Log; the field defaults to WarningsAndErrors because that member is 0.
        /// </summary>
        public LogLevelEnum logLevel;

        private const string REDIRECT_URI = "syromex://dropbox/path";


        /// <summary>
        /// The property reads PlayerPrefs each time, so every request picks up the token current
        /// when it is built; a later change does not affect a call already started. A missing key
        /// yields the empty string, which IsAuthorized treats as signed out. Example: boxitClientId
        /// "main" stores under "main_BoxitClient_Token".
        /// </summary>
        public string Token
        {
            get { return PlayerPrefs.GetString(string.Format("{0}_BoxitClient_Token", boxitClientId), string.Empty); }
            set { PlayerPrefs.SetString(string.Format("{0}_BoxitClient_Token", boxitClientId), value); }
        }

        //Documentation: https://www.dropbox.com/developers/documentation/http/documentation#users-get_current_account
        public void GetCurrentAccount(Action<long, AccountInfo> result, Action<long, string> onError)
        {
            var requestURL = "https://api.dropboxapi.com/2/users/get_current_account";

            var Parameters = new ParameterCollection();
            // Every JSON call sends the stored token as a Bearer header; with no stored token the
            // header carries an empty token.
            Parameters.AddHeader("Authorization", "Bearer " + Token);
            Parameters.AddHeader("Content-Type", "application/json");

            var request = _AddRequest();
            // The endpoint takes no argument, so the body is the literal JSON text null. An empty
            // string here would make Post send a form instead of a JSON body with these headers.
            string dataString = "null";
            StartCoroutine(request.Post<AccountInfo>(requestURL, Parameters,dataString, result, onError,
                (text) => _Log(text),
                (r) => RemoveRequest(r)));
        }

        /// <summary>
        /// Is there a successful authorization already stored locally
        /// </summary>
        public bool IsAuthorized
        {
            get { return !string.IsNullOrEmpty(Token); }
        }


        /// <summary>
        /// This will cause the device to open a Dropbox authentication page
        /// The user will be asked to log in, and then if successful, a code will be given
        /// Then, the app will need to call GetToken, passing that code in to finish the authorization process
        /// It might be desirable to disable signup if the app will always be running on the desktop
        /// </summary>
        public void Authorize()
        {
            // Builds the authorize URL from the app key, the signup flag and the fixed redirect
            // URI. A response_type of "token" asks, under the OAuth 2 implicit flow, for the token
            // itself to be returned to the redirect target.
            var authURL = string.Format("{0}?response_type={1}&client_id={2}&disable_signup={3}&redirect_uri={4}",
                "https://www.dropbox.com/oauth2/authorize", "token", appKey, disableSignup.ToString().ToLower(),
                REDIRECT_URI);
            _Log("Authorizing: " + authURL);
            // Hands the URL to UC_SimpleUi's ShareHelper to open; nothing here waits for or
            // receives the outcome.
            ShareHelper.openUrl(authURL, true);
        }


        /// <summary>
        /// Holds the caller's callback for the one token exchange in flight. A second GetToken
        /// before the first finishes replaces it, so both results go to the later caller.
        /// </summary>
        private Action<long, Token> _getTokenSuccess;

        //Documentation: https://www.dropbox.com/developers/documentation/http/documentation#oauth2-token
        public void GetToken(string code, Action<long, Token> success, Action<long, string> failure)
        {
            _getTokenSuccess = success;
            var requestURL = "https://api.dropboxapi.com/oauth2/token";

            var Parameters = new ParameterCollection();
            // These travel as form fields, because the JSON body passed to Post below is empty.
            // The code is the one the user obtained after Authorize.
            Parameters.AddField("code", code);
            Parameters.AddField("grant_type", "authorization_code");
            Parameters.AddField("client_id", appKey);
            Parameters.AddField("client_secret", appSecret);

            var request = _AddRequest();

            // Failure goes straight to the caller and leaves any stored token unchanged; success
            // is routed through _GetTokenSuccess.
            StartCoroutine(request.Post<Token>(requestURL, Parameters, string.Empty, _GetTokenSuccess, failure,
                (text) => _Log(text),
                (r) => RemoveRequest(r)));
        }

        private void _GetTokenSuccess(long requestId, Token token)
        {
            Token = token.access_token;
            // Called only after the token is stored, so IsAuthorized is already true inside the
            // caller's callback.
            _getTokenSuccess(requestId, token);
        }

        private Action<long> _revokeTokenSuccess;
        /// <summary>
        /// Clears the stored token and reports success at once, with -1 as the request id, since no
        /// request is made.
        /// </summary>
        public void RevokeToken(Action<long> success)
        {
            _revokeTokenSuccess = success;
            _RevokeTokenSuccess(-1);
   
        }

        private void _RevokeTokenSuccess(long requestId)
        {
            Token = string.Empty;
            _revokeTokenSuccess(requestId);
        }

        /// <summary>
        ///     Gets the meta data. Done.
        /// </summary>
        /// <returns>Returns an long. This is the unique request id, which can be used to cancel the task (if it were long-running, such as for large downloads)</returns>
        /// <param name="path">To get the root directory, pass empty string</param>
        public long GetMetaData(string path, bool includeMediaInfo, bool includeDeleted,
            bool includeHasExplicitSharedMembers, Action<long, Metadata> success, Action<long, string> failure)
        {
            var requestURL = "https://api.dropboxapi.com/2/files/get_metadata";
            //NOTE: The include_media_info parameter, when true, makes the call run more slowly, so only include when needed
            var Parameters = new ParameterCollection();
            Parameters.AddHeader("Authorization", "Bearer " + Token);
            Parameters.AddHeader("Content-Type", "application/json");
            // JsonUtility serializes by field name, so the field names of GetMetadataArg must
            // match the API's argument keys exactly.
            var getMDParam = new GetMetadataArg
            {
                path = path,
                include_media_info = includeMediaInfo,
                include_deleted = includeDeleted,
                include_has_explicit_shared_members = includeHasExplicitSharedMembers
            };

            var request = _AddRequest();

            StartCoroutine(request.Post(requestURL, Parameters, JsonUtility.ToJson(getMDParam), success, failure,
                (text) => _Log(text),
                (r) => RemoveRequest(r)));

            // The id is known before the coroutine finishes, so a caller can keep it and match it
            // against the id passed to its callbacks; Sync relies on this.
            return request.RequestId;
        }

        /// <summary>
        ///     Gets the list of contents of a directory. Done.
        /// </summary>
        /// <returns>Returns an long. This is the unique request id, which can be used to cancel the task (if it were long-running, such as for large downloads)</returns>
        /// <param name="path">To get the root directory, pass empty string</param>
        public long GetListFolder(string path, bool recurs, bool includeMediaInfo, bool includeDeleted,
            bool includeHasExplicitSharedMembers, Action<long, ListFolderResp> success, Action<long, string> failure)
        {
            var requestURL = "https://api.dropboxapi.com/2/files/list_folder";
            //NOTE: The include_media_info parameter, when true, makes the call run more slowly, so only include when needed
            var Parameters = new ParameterCollection();
            Parameters.AddHeader("Authorization", "Bearer " + Token);
            Parameters.AddHeader("Content-Type", "application/json");
            // recurs maps to the recursive key; the other flags behave as in GetMetaData.
            var getLFParam = new GetListFolderArg
            {
                path = path,
                recursive = recurs,
                include_media_info = includeMediaInfo,
                include_deleted = includeDeleted,
                include_has_explicit_shared_members = includeHasExplicitSharedMembers
            };

            var request = _AddRequest();

            StartCoroutine(request.Post(requestURL, Parameters, JsonUtility.ToJson(getLFParam), success, failure,
                (text) => _Log(text),
                (r) => RemoveRequest(r)));

            return request.RequestId;
        }

        /// <summary>
        /// Returns no request id, like the other void calls here, so results can only be matched
        /// through the callbacks.
        /// </summary>
        public void Copy(string fromPath, string toPath, Action<long, Metadata> success, Action<long, string> failure)
        {
            var requestURL = "https://api.dropboxapi.com/2/files/copy";

            var Parameters = new ParameterCollection();
            Parameters.AddHeader("Authorization", "Bearer " + Token);
            Parameters.AddHeader("Content-Type", "application/json");

            var relocArg = new RelocationArg
            {
                from_path = fromPath,
                to_path = toPath
            };
            var request = _AddRequest();
            StartCoroutine(request.Post(requestURL, Parameters, JsonUtility.ToJson(relocArg), success, failure,
                (text) => _Log(text),
                (r) => RemoveRequest(r)));
        }

        /// <summary>
        /// Asks for a reference to the file at path. SaveCopyReference takes such a reference
        /// together with a destination path, so the two calls are used in that order.
        /// </summary>
        public void GetCopyReference(string path, Action<long, GetCopyReferenceResult> success, Action<long, string> failure)
        {
            var requestURL = "https://api.dropboxapi.com/2/files/copy_reference/get";

            var Parameters = new ParameterCollection();
            Parameters.AddHeader("Authorization", "Bearer " + Token);
            Parameters.AddHeader("Content-Type", "application/json");

            var copyRefArg = new GetCopyReferenceArg
            {
                path = path,
            };
            var request = _AddRequest();
            StartCoroutine(request.Post(requestURL, Parameters, JsonUtility.ToJson(copyRefArg), success, failure,
                (text) => _Log(text),
                (r) => RemoveRequest(r)));
        }

        public void SaveCopyReference(string copyReference, string path, Action<long, SaveCopyReferenceResult> success, Action<long, string> failure)
        {
            var requestURL = "https://api.dropboxapi.com/2/files/copy_reference/save";

            var Parameters = new ParameterCollection();
            Parameters.AddHeader("Authorization", "Bearer " + Token);
            Parameters.AddHeader("Content-Type", "application/json");

            var saveCopyRefArg = new SaveCopyReferenceArg
            {
                copy_reference = copyReference,
                path = path,
            };
            var request = _AddRequest();
            StartCoroutine(request.Post(requestURL, Parameters, JsonUtility.ToJson(saveCopyRefArg), success, failure,
                (text) => _Log(text),
                (r) => RemoveRequest(r)));
        }


        /// <summary>
        /// Reports the new folder's Metadata, parsed from the reply like every other JSON call.
        /// </summary>
        public void CreateFolder(string path, Action<long, Metadata> success, Action<long, string> failure)
        {
            var requestURL = "https://api.dropboxapi.com/2/files/create_folder";

            var Parameters = new ParameterCollection();
            Parameters.AddHeader("Authorization", "Bearer " + Token);
            Parameters.AddHeader("Content-Type", "application/json");

            var createFolderArg = new CreateFolderArg
            {
                path = path,
            };
            var request = _AddRequest();
            StartCoroutine(request.Post(requestURL, Parameters, JsonUtility.ToJson(createFolderArg), success, failure,
                (text) => _Log(text),
                (r) => RemoveRequest(r)));
        }

        public void Delete(string path, Action<long, Metadata> success, Action<long, string> failure)
        {
            var requestURL = "https://api.dropboxapi.com/2/files/delete";

            var Parameters = new ParameterCollection();
            Parameters.AddHeader("Authorization", "Bearer " + Token);
            Parameters.AddHeader("Content-Type", "application/json");

            var deleteArg = new DeleteArg
            {
                path = path,
            };
            var request = _AddRequest();
            StartCoroutine(request.Post(requestURL, Parameters, JsonUtility.ToJson(deleteArg), success, failure,
                (text) => _Log(text),
                (r) => RemoveRequest(r)));
        }

        /// <summary>
        /// Download the specified remotePath. Done
        /// </summary>
        /// <param name="remotePath">Remote path.</param>
        /// <param name="localPath">Local path.</param>
        public long Download(string remotePath, string localPath, DownloadTypeEnum downloadType, bool overwriteLocal, bool getPreview,
                            Action<long, string> success, Action<long, float> progress, Action<long, string> warning, Action<long, string> failure)
        {
            // Turns the argument into the API's id or revision form by prefixing "id:" or "rev:";
            // Path leaves it as given. Example: Rev with "a1b2" sends "rev:a1b2".
            switch (downloadType)
            {
                case DownloadTypeEnum.Id:
                    remotePath = "id:" + remotePath;
                    break;
                case DownloadTypeEnum.Rev:
                    remotePath = "rev:" + remotePath;
                    break;
            }
            // This endpoint takes its JSON argument in the query string, percent-encoded:
            // %7B%22path%22%3A%22 … %22%7D reads as {"path":"…"}. The token also goes in the query
            // as authorization=Bearer%20<token>. getPreview selects get_preview instead of
            // download.
            var requestURL =
                $"https://content.dropboxapi.com/2/files/{(getPreview ? "get_preview" : "download")}?authorization=Bearer%20{Token}&arg=%7B%22path%22%3A%22{_UrlEncode(remotePath)}%22%7D";
            var request = _AddRequest();
            StartCoroutine(request.DownloadFile(requestURL, remotePath, localPath, overwriteLocal, success, progress, warning,
                failure, text => _Log(text),
                r => RemoveRequest(r)));
            // The id returned here is the one passed to every callback, and Sync keeps it as
            // syncRequestId.
            return request.RequestId;
        }

        /// <summary>
        /// The link arrives in the GetTemporaryLinkResult passed to success; nothing is returned to
        /// the caller.
        /// </summary>
        public void GetTemporaryLink(string path, Action<long, GetTemporaryLinkResult> success, Action<long, string> failure)
        {
            var requestURL = $"https://api.dropboxapi.com/2/files/get_temporary_link";
            var Parameters = new ParameterCollection();
                        Parameters.AddHeader("Authorization", "Bearer " + Token);
            Parameters.AddHeader("Content-Type", "application/json");

            var getTempLinkArg = new GetTemporaryLinkArg
            {
                path=path,
            };
            var request = _AddRequest();
            StartCoroutine(request.Post(requestURL, Parameters, JsonUtility.ToJson(getTempLinkArg), success, failure,
                (text) => _Log(text),
                (r) => RemoveRequest(r)));
        }

        public void DownloadThumbnail(string remotePath, DownloadTypeEnum downloadType, ThumbnailFormatEnum thumbnailFormat, ThumbnailSizeEnum thumbnailSize,
                            Action<long, Texture2D> success, Action<long, float> progress, Action<long, string> failure)
        {
            // Same id and revision prefixing as in Download.
            switch (downloadType)
            {
                case DownloadTypeEnum.Id:
                    remotePath = "id:" + remotePath;
                    break;
                case DownloadTypeEnum.Rev:
                    remotePath = "rev:" + remotePath;
                    break;
            }


            // The argument object carries path, format and size. The enum names are written as
            // they are, so the member names of ThumbnailFormatEnum and ThumbnailSizeEnum must be
            // the API's literal values, such as w64h64.
            var requestURL =
                $"https://content.dropboxapi.com/2/files/get_thumbnail?authorization=Bearer%20{Token}&arg=%7B%22path%22%3A%22{_UrlEncode(remotePath)}%22%2C%22format%22%3A%22{thumbnailFormat.ToString()}%22%2C%22size%22%3A%22{thumbnailSize.ToString()}%22%7D";
            int width = 0;
            int height = 0;
            // These values only size the placeholder texture, and any size not listed leaves 0×0.
            // Texture2D.LoadImage resizes the texture to the decoded image, so they do not limit
            // the result.
            switch (thumbnailSize)
            {
                case ThumbnailSizeEnum.w32h32:
                    width = 32;
                    height = 32;
                    break;
                case ThumbnailSizeEnum.w64h64:
                    width = 64;
                    height = 64;
                    break;
                case ThumbnailSizeEnum.w128h128:
                    width = 128;
                    height = 128;
                    break;
                case ThumbnailSizeEnum.w640h480:
                    width = 640;
                    height = 480;
                    break;
                case ThumbnailSizeEnum.w1024h768:
                    width = 1024;
                    height = 768;
                    break;
            }
            var request = _AddRequest();
            StartCoroutine(request.DownloadThumbnail(requestURL, remotePath, width, height, success, progress, failure, 
                text => _Log(text),
                r => RemoveRequest(r)));
        }

        /// <summary>
        ///     Upload the specified remotePath. Done.
        ///     NOTE: Only some options of the upload method are currently optioned using this function
        /// </summary>
        /// <returns>Returns an long. This is the unique request id, which can be used to cancel the task (if it were long-running, such as for large downloads)</returns>
        /// <param name="localPath">Local path.</param>
        /// <param name="remotePath">Remote path.</param>
        public long Upload(string localPath, string remotePath, UploadModeEnum mode, string updateRev, bool autoRename,  string clientModified, bool mute,
        Action<long, Metadata> success, Action<long, float> progress, Action<long, string> failure)
        {
            // mode.ToString() yields the enum member name, so the UploadModeEnum names must match
            // the API's mode tags such as overwrite and update.
            var uploadArg = new UploadArg
            {
                path=remotePath,
                mode = mode.ToString(),
                autorename = autoRename,
                client_modified = clientModified,
                mute=mute
            };
            var uploadArgString = JsonUtility.ToJson(uploadArg);
            // JsonUtility writes an empty or null string field as "", so the key is cut out when
            // no time was given. The pattern includes the trailing comma, so it matches only when
            // client_modified is not the last field serialized.
            if (string.IsNullOrEmpty(clientModified))
            {
                uploadArgString = uploadArgString.Replace("\"client_modified\":\"\",", string.Empty);
            }
            // JsonUtility can write mode only as a plain string, but update needs a tagged object
            // holding the revision. Example: updateRev "015f" turns "mode":"update" into
            // "mode":{".tag":"update","update":"015f"}.
            if (mode == UploadModeEnum.update)
            {
                uploadArgString = uploadArgString.Replace("\"mode\":\"update\"", "\"mode\":{\".tag\":\"update\",\"update\":\"" + updateRev + "\"}");
            }
            var url =
                $"https://content.dropboxapi.com/2/files/upload";
            var Parameters = new ParameterCollection();
            Parameters.AddHeader("Authorization", "Bearer " + Token);
            Parameters.AddHeader("Content-Type", "application/octet-stream");
            // The file bytes form the raw body, so the argument JSON travels in this header
            // instead.
            Parameters.AddHeader("Dropbox-API-Arg", uploadArgString);
            _Log("Upload arg: " + uploadArgString);
            var request = _AddRequest();
            StartCoroutine(request.UploadFile(url, Parameters, localPath, remotePath, success, progress, failure,
                (text) => _Log(text),
                (r) => RemoveRequest(r)));
            return request.RequestId;
        }

        /// <summary>
        /// Gets the meta data of the remote file, then checks the local file
        /// Syncs the local and remote if one is newer than the other, or if one does not exist while the other does
        /// The remotePath should be the entire file name, including the .txt
        /// Then, if the remote file does not exist, the local file name will be used for the remote
        /// 
        /// aboutToDownload and aboutToUpload are opportunities for the app to show a Dialog, for example, that a sync will happened
        /// </summary>
        public void Sync(string localPath, string remotePath, Action aboutToDownload, Action aboutToUpload, Action<long, Metadata, SyncResultEnum> success,
                        Action<long, float> progress, Action<long, string> failure)
        {
            _Log("syncing...");
            var syncMap = new SyncMap();
            syncMap.localPath = localPath;
            syncMap.remotePath = remotePath;
            syncMap.aboutToDownload = aboutToDownload;
            syncMap.aboutToUpload = aboutToUpload;
            // The callbacks find this map in _syncMaps by the returned id, so the id is saved here
            // and the map is added before this method returns.
            syncMap.getMetadataRequestId = GetMetaData(remotePath, false, false, false, _SyncGetMetadataSuccess, _SyncGetMetadataFailure);
            syncMap.success = success;
            syncMap.progress = progress;
            syncMap.failure = failure;
            _AddSyncMap(syncMap);
        }

        /// <summary>
        /// Routing point of the sync decision. A lookup that finds no map makes the reply a no-op.
        /// </summary>
        private void _SyncGetMetadataSuccess(long requestId, Metadata result)
        {
            var syncMap = _GetSyncMapByGetMetadataRequestId(requestId);
            if (syncMap!=null)
            {
                _Log("Sync:GetMetadata success");
                syncMap.remoteMetadata = result;
                syncMap.localFile = new System.IO.FileInfo(syncMap.localPath);
                if (syncMap.localFile.Exists)
                {
                    // Upload when the local file exists and the remote one is absent (an empty
                    // reply parses to null) or older. LatestTime and ServerLocalTime are compared
                    // directly, so both must share one time base. Example: local 10:05 against
                    // remote 10:00 uploads, 09:55 downloads, and 10:00 does nothing.
                    if (result == null || syncMap.LatestTime > result.ServerLocalTime)
                    {
                        _Log("Sync: Local file exists, but the remote file does not exist or the local file is newer. Uploading...");
                        syncMap.aboutToUpload();
                        // Overwrite mode with no revision, no rename and no client time. The reply
                        // reaches _SyncUploadSuccess through syncRequestId, while progress and
                        // failure go straight to the caller.
                        syncMap.syncRequestId = Upload(syncMap.localPath, syncMap.remotePath, UploadModeEnum.overwrite, string.Empty, false, string.Empty, false, _SyncUploadSuccess, syncMap.progress, syncMap.failure);
                    }
                    else if (syncMap.LatestTime < result.ServerLocalTime)
                    {
                        _Log("Sync: Local file exists, but the remote file is newer. Downloading...");
                        syncMap.aboutToDownload();
                        // overwriteLocal is true, so DownloadFile never raises its warning, and
                        // null is passed for that callback.
                        syncMap.syncRequestId = Download(syncMap.remotePath, syncMap.localPath, DownloadTypeEnum.Path, true, false, _SyncDownloadSuccess, syncMap.progress, null, syncMap.failure);
                    }
                    else
                    {
                        _Log("Sync: Local file exists, but the time stamps are equal. Done.");
                        // requestId here is the metadata request's id, whereas the upload and
                        // download outcomes report the sync request's id.
                        syncMap.success(requestId, result, SyncResultEnum.None);
                        _RemoveSyncMap(syncMap);
                    }
                }
                else if (result==null)
                {
                // Nothing exists on either side, so success is reported with a null Metadata and
                // SyncResultEnum.None.
                _Log("Sync: Local file is missing and so is the remote file. No Sync performed.");
                        syncMap.success(requestId, result, SyncResultEnum.None);
                        _RemoveSyncMap(syncMap);
                }
                else
                {
                    // The remote copy exists and the local one does not, so the remote file is
                    // restored to localPath.
                    _Log("Sync: Local file is missing. Downloading...");
                        syncMap.aboutToDownload();
                        syncMap.syncRequestId = Download(syncMap.remotePath, syncMap.localPath, DownloadTypeEnum.Path, true, false, _SyncDownloadSuccess, syncMap.progress, null, syncMap.failure);
                }
            }
        }
        private void _SyncGetMetadataFailure(long requestId, string message)
        {
            var syncMap = _GetSyncMapByGetMetadataRequestId(requestId);
            if (syncMap!=null)
            {
                // Post includes the response body in the failure text, so the service's error
                // summary for a missing path can be matched here. The upload then creates the
                // remote copy from the local file.
                if (message.Contains("path/not_found"))
                {
                    _Log("Sync: Remote file is missing. Uploading...");
                        syncMap.aboutToUpload();
                        syncMap.syncRequestId = Upload(syncMap.localPath, syncMap.remotePath, UploadModeEnum.overwrite, string.Empty, false, string.Empty, false, _SyncUploadSuccess, syncMap.progress, syncMap.failure);
                }
                else
                {
                        // Any other error ends the sync: the caller gets the message and the map
                        // is dropped.
                        syncMap.failure(requestId, message);                    
                        _RemoveSyncMap(syncMap);
                }
            }
        }

        private void _SyncUploadSuccess(long requestId, Metadata result)
        {
            // Matched by syncRequestId, the id that Upload returned inside
            // _SyncGetMetadataSuccess.
            var syncMap = _GetSyncMapBySyncRequestId(requestId);
            if (syncMap!=null)
            {
                _Log("Sync: Upload success");
                // LatestTime takes the server time of the new remote copy, which is the value a
                // later Sync compares against.
                syncMap.LatestTime = result.ServerLocalTime;
                syncMap.success(requestId, result, SyncResultEnum.BackedUp);
                _RemoveSyncMap(syncMap);
            }
        }

        private void _SyncDownloadSuccess(long requestId, string result)
        {
            var syncMap = _GetSyncMapBySyncRequestId(requestId);
            if (syncMap!=null)
            {
                _Log("Sync: Download success");
                // The remote metadata saved before the download supplies the time, because a
                // download reply carries only the local path.
                syncMap.LatestTime = syncMap.remoteMetadata.ServerLocalTime;
                syncMap.success(requestId, syncMap.remoteMetadata, SyncResultEnum.Restored);
                _RemoveSyncMap(syncMap);
            }
        }

        //BEGIN: Variables

        private Dictionary<long, BoxitRequest> _requests = new Dictionary<long, BoxitRequest>();
        /// <summary>
        /// Holds the pending syncs; each stays here from Sync until its outcome is reported.
        /// Lookups scan the list linearly and return the first match.
        /// </summary>
        private List<SyncMap> _syncMaps = new List<SyncMap>();

        //END: Variables



        private BoxitRequest _AddRequest()
        {
            // The request is stored under its id until its coroutine hands it to RemoveRequest on
            // completion.
            var request = new BoxitRequest(RemoveRequest);
            _requests.Add(request.RequestId, request);
            return request;
        }

        private SyncMap _GetSyncMapByGetMetadataRequestId(long requestId)
        {
            for (int i =0; i<_syncMaps.Count;i++)
            {
                if (_syncMaps[i].getMetadataRequestId == requestId)
                {
                    return _syncMaps[i];
                }
            }
            return null;
        }
        private SyncMap _GetSyncMapBySyncRequestId(long requestId)
        {
            for (int i =0; i<_syncMaps.Count;i++)
            {
                if (_syncMaps[i].syncRequestId == requestId)
                {
                    return _syncMaps[i];
                }
            }
            return null;
        }
        public void RemoveRequest(BoxitRequest request)
        {
            if (_requests.ContainsKey(request.RequestId))
            {
                _requests.Remove(request.RequestId);
            }
            request.Dispose();
            request = null;          
        }
        private void _AddSyncMap(SyncMap syncMap)
        {
            _syncMaps.Add(syncMap);
        }

        private void _RemoveSyncMap(SyncMap syncMap)
        {
            _syncMaps.Remove(syncMap);
            syncMap=null;
        }

        private void _Log(string text)
        {
            if (logLevel == LogLevelEnum.All)
            {
            }
        }

        private string _UrlEncode(string value)
        {
            return WWW.EscapeURL(value).Replace("+", "%20");
        }
    }
}
