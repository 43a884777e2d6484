/*
 * Keeps one shared storage client and the linked account in static fields, so every caller works
 * through the same login state. A browser login ends in a callback intent: the access token is cut
 * out of it, set on the client, and then the current account is fetched. A successful fetch is
 * what marks the user as linked. Folder listing fetches the account first if it is not yet known.
 * Downloading and unlinking pass straight through to the client.
 */
using Boxit2;
using Boxit2.Requests;
using Boxit2.Responses;
using System;
using System.Collections.Generic;
using UC;
using UnityEngine;

namespace UcDropbox {
    public class DropBoxClientV2 {

        /// <summary>
        /// Created on first use by getInstance; every request in this class goes through this one
        /// instance.
        /// </summary>
        private static Boxit2.BoxitClient boxitClient = null;
        /// <summary>
        /// Set only after an account fetch succeeds and cleared only after a successful token
        /// revoke; isLinked reports whether it is set.
        /// </summary>
        private static AccountInfo linkedUser;

        public static bool isLinked() {
            return linkedUser != null;
        }

        public static BoxitClient getInstance() {
            if (boxitClient == null) {
                // The component lives on a named singleton GameObject, so repeated calls reuse the
                // same client.
                GameObject go = Singleton.aEx_GetOrAddGOSingleton("DropBoxContainer");
                boxitClient = go.aEx_GetOrAddComponent<BoxitClient>();
                boxitClient.appKey = "YOUR_DROPBOX_APP_KEY";
                boxitClient.appSecret = "YOUR_DROPBOX_APP_SECRET";
            }
            return boxitClient;
        }

        /// <summary>
        /// Uses whatever token the client holds at that moment; on success it stores the account so
        /// that later GetFolderList calls skip this fetch.
        /// </summary>
        static void getAccountInfo(Action onLinked = null, Action<string> OnError = null) {
            getInstance().GetCurrentAccount((requestID, accountData) => {
                linkedUser = accountData;
                onLinked.InvokeIfNotNull();
            }, (requestID, err) => {
                OnError.InvokeIfNotNull("err getAccountInfo in DropBoxClientV2, " + err);
            });
        }

        public static string getEmailAddr() {
            return linkedUser != null ? linkedUser.email : null;
        }

        public static void handleBrowserCallbackResponseIntent(string intent, Action Onsucc, Action<string> OnErr) {
            // The token must be set before getAccountInfo, because that request uses it; an intent
            // without a token still sets Token to null and still makes the request.
            string accessToken = getAccessCodeFromIntent(intent);
            getInstance().Token = accessToken;
            getAccountInfo(Onsucc, OnErr);
        }

        /// <summary>
        /// Takes the text after the fixed callback prefix and keeps only the part before the first
        /// '&amp;', e.g. "abc&amp;token_type=bearer" gives "abc"; returns null for an empty intent
        /// or when nothing follows the prefix.
        /// </summary>
        static string getAccessCodeFromIntent(string intent) {
            if (intent.isNullOrEmpty()) {
                return null;
            }
            string token = intent.SubstringAfter("syromex://dropbox/path#access_token=");
            //remove other strings after '&', we only need the access_token
            if (token.isNullOrEmpty()) {
                return null;
            }
            string[] split = token.Split(new char[] { '&' });
            if (split.Length <= 0) {
                return null;
            }
            return split[0];
        }

        public static void GetFolderList(Metadata parentFolder, Action<List<Metadata>> onSucc) {
            // A null parent means the top level, which is listed with an empty path.
            string path = parentFolder == null ? string.Empty : parentFolder.path_lower;

            // When no account is known yet, listing waits for the account fetch; this call passes
            // no error handler, so if that fetch fails onSucc is never called.
            if (linkedUser == null) {
                DropBoxClientV2.getAccountInfo(() => {
                    getListFolderAction(onSucc, path);
                });
            } else {
                getListFolderAction(onSucc, path);
            }
        }

        static void getListFolderAction(Action<List<Metadata>> onSucc, string path) {
            getInstance().GetListFolder(path, false, false, false, false,
                (requestID, contentsList) => {
                    // Entries are copied into a new list before being handed on; with a null
                    // failure handler, a failed listing also never calls onSucc.
                    var contents = new List<Metadata>();
                    contents.AddRange(contentsList.entries);
                    onSucc.InvokeIfNotNull(contents);
                }, null);
        }

        internal static void downloadFile(Metadata pickedFile, string targetPath, Action<long, string> onSuccess, Action<long, float> progress, Action<long, string> failure) {
            getInstance().Download(pickedFile.path_lower, targetPath, Boxit2.Requests.DownloadTypeEnum.Path, true, false, onSuccess, progress, null, failure);
        }

        /// <summary>
        /// linkedUser is cleared only in the success callback, so isLinked stays true if revocation
        /// fails.
        /// </summary>
        internal static void unlinked() {
            getInstance().RevokeToken((requestID) => {
                linkedUser = null;
            });
        }
    }
}
