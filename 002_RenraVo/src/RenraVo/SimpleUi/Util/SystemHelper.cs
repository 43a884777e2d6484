/*
 * Platform queries based on Application.platform / isEditor / isPlaying.
 */
using System;
using System.Net;
using System.Net.Http;
using UnityEngine;

namespace RenraVo.SimpleUi.Util {
    public static class SystemHelper {
        /// <summary> True in the Unity editor while not in play mode. </summary>
        /// <param name="quiet">callers pass true where no log output is wanted; nothing is logged either way</param>
        public static bool isExecutingScriptInEditMode(bool quiet = false) {
            return Application.isEditor && !Application.isPlaying;
        }

        public static bool isRunningInUnityEditor() { return Application.isEditor; }

        public static bool isAndroid() { return Application.platform == RuntimePlatform.Android; }

        public static bool is_iOS() { return Application.platform == RuntimePlatform.IPhonePlayer; }

        public static bool isIos() { return is_iOS(); }

        public static bool isMobile() { return isAndroid() || is_iOS(); }

        public static bool isDesktop() { return !isMobile(); }

        public static bool isOsX() {
            return Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor;
        }

        public static bool isWindows() {
            return Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor;
        }

        /// <summary> iPhone X and later: iOS with a screen aspect above 2:1 (notch and home indicator). </summary>
        public static bool isIPhoneX() {
            if (!is_iOS()) return false;
            float longSide = Mathf.Max(Screen.width, Screen.height), shortSide = Mathf.Min(Screen.width, Screen.height);
            return shortSide > 0 && longSide / shortSide > 2.1f;
        }

        public static bool isDebugModeEnabled() { return Debug.isDebugBuild; }

        public static string applicationInfo {
            get { return Application.identifier + " " + Application.version + " (" + Application.platform + ")"; }
        }

        public static string deviceInformation {
            get { return SystemInfo.deviceModel + ", " + SystemInfo.operatingSystem; }
        }

        /// <returns>the sleep timeout that was set before</returns>
        public static int setScreenToNeverSleep() {
            int old = Screen.sleepTimeout;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            return old;
        }

        /// <summary> Unity has no API for the window title; it is logged. </summary>
        public static void setWindowTitle(string title) {
            Log.d("Window title: " + title);
        }

        /// <summary> Routes the app's HTTP requests through the proxy "user:password@host:port" (empty = no proxy). </summary>
        public static void setupProxyServer(string proxyUrl) {
            var proxy = proxyUrl.isNullOrEmpty() ? new WebProxy() : new WebProxy(proxyUrl);
            var userInfo = proxy.Address?.UserInfo;
            if (!userInfo.isNullOrEmpty()) { // the user and password answer the proxy's authentication
                var userAndPassword = Uri.UnescapeDataString(userInfo).Split(new[] { ':' }, 2);
                proxy.Credentials = new NetworkCredential(userAndPassword[0], userAndPassword.Length > 1 ? userAndPassword[1] : "");
            }
            HttpClient.DefaultProxy = proxy;
        }
    }
}
