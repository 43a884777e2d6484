/*
 * Hands URLs, files and mails to the system: the browser or file viewer via Application.OpenURL,
 * the mail app via mailto:, the Android share sheet and Wi-Fi settings via intents.
 */
using System;
using UnityEngine;

namespace RenraVo.SimpleUi.Util
{
    public static class ShareHelper
    {
        public static void openUrl(string url, bool mobileOpenInExternalBrowser = false)
        {
            Application.OpenURL(url);
        }

        public static void openFile(FileX file)
        {
            if (!file.isNotNullAndExists()) {
                Log.e("Can't open file, not found: " + file);
                return;
            }
            openUrl("file://" + file.getFullPath());
        }

        /// <summary> Shows the file with the system's viewer; the user shares it from there. </summary>
        public static void shareFile(FileX file)
        {
            openFile(file);
        }

        public static void shareUrl(string url, string subject = null, string text = null)
        {
            if (!SystemHelper.isAndroid()) {
                sendMail("", subject ?? "", url);
                return;
            }
            using (var intent = new AndroidJavaObject("android.content.Intent", "android.intent.action.SEND")) {
                intent.Call<AndroidJavaObject>("setType", "text/plain");
                intent.Call<AndroidJavaObject>("putExtra", "android.intent.extra.SUBJECT", subject ?? "");
                intent.Call<AndroidJavaObject>("putExtra", "android.intent.extra.TEXT", url);
                using (var intentClass = new AndroidJavaClass("android.content.Intent"))
                using (var chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intent, text ?? "Share")) {
                    startActivity(chooser);
                }
            }
        }

        public static void sendMail(string to, string subject, string body = null, Action onDone = null)
        {
            string url = "mailto:" + to + "?subject=" + Uri.EscapeDataString(subject ?? "");
            if (!body.isNullOrEmpty()) {
                url += "&body=" + Uri.EscapeDataString(body);
            }
            Application.OpenURL(url);
            onDone?.Invoke();
        }

        public static bool isOpenWifiSettingsSupported()
        {
            return SystemHelper.isAndroid();
        }

        public static void openWifiSettings()
        {
            if (!isOpenWifiSettingsSupported()) {
                Log.e("Opening the Wi-Fi settings is not supported on " + Application.platform);
                return;
            }
            using (var intent = new AndroidJavaObject("android.content.Intent", "android.settings.WIFI_SETTINGS")) {
                startActivity(intent);
            }
        }

        private static void startActivity(AndroidJavaObject intent)
        {
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
                activity.Call("startActivity", intent);
            }
        }
    }
}
