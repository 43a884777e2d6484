/*
 * Android-only values read through the Java API: the external storage folder and the Play Store
 * referrer. Other platforms get null.
 */
using UnityEngine;
using RenraVo.SimpleUi.Util;

namespace RenraVo.SimpleUi.android
{
    public static class AndroidUtils
    {
        public static string getExternalStoragePathOnAndroid()
        {
            if (!SystemHelper.isAndroid()) return null;
            using (var environment = new AndroidJavaClass("android.os.Environment"))
            using (var dir = environment.CallStatic<AndroidJavaObject>("getExternalStorageDirectory")) {
                return dir.Call<string>("getAbsolutePath");
            }
        }

        /// <summary> The "referrer" extra of the intent that started the app, or null. </summary>
        public static string getAndroidPlaystoreReferrer()
        {
            if (!SystemHelper.isAndroid()) return null;
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            using (var intent = activity.Call<AndroidJavaObject>("getIntent")) {
                return intent.Call<string>("getStringExtra", "referrer");
            }
        }
    }
}
