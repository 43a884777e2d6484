/*
 * Client of the Google Drive REST API (v2). Login: Google's consent page opens in the browser, the app gets the code
 * back as intent on the redirect URI, exchanges it for a token and asks the token info for the user's e-mail; token
 * and e-mail stay in PlayerPrefs. Lists a folder's children ("root" = top level), gets one item by id and downloads
 * a file's bytes. Every failure is logged and handed to the callback as null. Global namespace: every caller
 * (UcGoogleDrive.UI, GalroLia, GalroLia.UI) reaches it from there.
 */
using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using UcGoogleDrive.Util;
using UnityEngine;
using UnityEngine.Networking;

public class GoogleDriveClient : MonoBehaviour {
    const string clientId = "YOUR_GOOGLE_CLIENT_ID";
    const string redirectUri = "syromex://gdrive/path";
    const string filesUrl = "https://www.googleapis.com/drive/v2/files";
    const string tokenKey = "GoogleDriveClient_Token", userKey = "GoogleDriveClient_User";
    const int timeoutInMs = 61000;

    public static GoogleDriveClient instance(bool createIfNull = true) {
        return Singleton.instance<GoogleDriveClient>(createIfNull);
    }

    public bool isLoggedIn() {
        return !PlayerPrefs.GetString(tokenKey, "").isNullOrEmpty();
    }

    /// <summary> E-mail of the linked account, null if none. </summary>
    public string getLoggedInUser() {
        return PlayerPrefs.GetString(userKey, null);
    }

    public void logOutFromGoogleDrive() {
        PlayerPrefs.DeleteKey(tokenKey);
        PlayerPrefs.DeleteKey(userKey);
    }

    /// <summary> onLoggedIn gets the token info (email, user_id, scope). </summary>
    public void logInToGoogleDrive(Action<TokenDataModel> onLoggedIn, Action<string> onError) {
        IntentFilter.instance();
        EventBus.RemoveEventListener(gameObject, "OnIntentFilter");
        EventBus.AddEventListener<string>(gameObject, "OnIntentFilter", intent => {
            if (intent == null || !intent.StartsWith(redirectUri)) { return; }
            EventBus.RemoveEventListener(gameObject, "OnIntentFilter");
            var query = new Uri(intent).getQueryParams();
            string code;
            if (!query.TryGetValue("code", out code)) {
                onError.InvokeIfNotNull(query.ContainsKey("error") ? query["error"] : "no code in " + intent);
                return;
            }
            var form = new WWWForm();
            form.AddField("code", code);
            form.AddField("client_id", clientId);
            form.AddField("redirect_uri", redirectUri);
            form.AddField("grant_type", "authorization_code");
            UnityWebRequest.Post("https://oauth2.googleapis.com/token", form).SendV2(timeoutInMs).onSuccess<TokenDataModel>(token => {
                UnityWebRequest.Get("https://www.googleapis.com/oauth2/v1/tokeninfo?access_token=" + Uri.EscapeDataString(token.access_token))
                    .SendV2(timeoutInMs).onSuccess<TokenDataModel>(info => {
                        PlayerPrefs.SetString(tokenKey, token.access_token);
                        PlayerPrefs.SetString(userKey, info.email);
                        onLoggedIn.InvokeIfNotNull(info);
                    }).onError = e => onError.InvokeIfNotNull(e.Message);
            }).onError = e => onError.InvokeIfNotNull(e.Message);
        });
        ShareHelper.openUrl("https://accounts.google.com/o/oauth2/v2/auth?response_type=code&client_id=" + clientId
            + "&redirect_uri=" + Uri.EscapeDataString(redirectUri)
            + "&scope=" + Uri.EscapeDataString("https://www.googleapis.com/auth/drive.readonly email"), true);
    }

    /// <summary> Files and folders directly in the folder (not trashed); null on failure. </summary>
    public void getChildrenListFromID(string folderId, Action<List<GoogleDrive.File>> onList) {
        var q = Uri.EscapeDataString("'" + folderId + "' in parents and trashed = false");
        get<JsonGoogleDataModel>(filesUrl + "?maxResults=1000&q=" + q, list =>
            onList(list == null || list.items == null ? null : list.items.ConvertAll(i => new GoogleDrive.File(i))));
    }

    public void getItemsList(GoogleDrive.File folder, Action<List<GoogleDrive.File>> onList) {
        getChildrenListFromID(folder.ID, onList);
    }

    public void getFileFromId(string id, Action<GoogleDrive.File> onFile) {
        get<JsonGoogleDataModel>(filesUrl + "/" + Uri.EscapeDataString(id), f => onFile(f == null ? null : new GoogleDrive.File(f)));
    }

    public void downloadFileFromGD(GoogleDrive.File file, Action<byte[]> onData) {
        get<byte[]>(filesUrl + "/" + Uri.EscapeDataString(file.ID) + "?alt=media", onData);
    }

    void get<T>(string url, Action<T> onResult) where T : class {
        var r = UnityWebRequest.Get(url);
        r.SetRequestHeader("Authorization", "Bearer " + PlayerPrefs.GetString(tokenKey, ""));
        r.SendV2(timeoutInMs).onSuccess<T>(onResult).onError = e => {
            Log.e(e);
            onResult(null);
        };
    }
}
