using GalroLia.Osc;
using UnityEngine;

namespace GalroLia
{
    /// <summary>
    /// The user's preferences of the JobWalk app, kept in PlayerPrefs. The setters return bool because
    /// the settings checkboxes return them (true = the new value was taken).
    /// </summary>
    public static class JobWalkSettings
    {
        const string PREFIX = "JobWalkSettings.";
        public const float WP_SIZE_SMALL = 0.5f, WP_SIZE_MEDIUM = 0.7f, WP_SIZE_LARGE = 1f;

        static bool get(string key, bool defaultValue) { return PlayerPrefs.GetInt(PREFIX + key, defaultValue ? 1 : 0) != 0; }

        static bool set(string key, bool value) {
            PlayerPrefs.SetInt(PREFIX + key, value ? 1 : 0);
            PlayerPrefs.Save();
            return true;
        }

        public static bool getUploadSettingsWiFiOnlyEnabled() { return get("wifiOnly", false); }
        public static bool setUploadSettingsWiFiOnlyEnabled(bool enabled) { return set("wifiOnly", enabled); }

        public static bool isDownloadLayoutOnlyEnabled() { return get("downloadLayoutOnly", false); }
        public static bool enableDownloadLayoutOnly(bool enabled) { return set("downloadLayoutOnly", enabled); }
        public static bool isDownloadLayoutOnlyEnabledAlreadyShown() { return get("downloadLayoutOnlyShown", false); }
        public static void setIsDownloadLayoutOnlyEnabledAlreadyShown(bool shown) { set("downloadLayoutOnlyShown", shown); }

        public static bool getHDREnabled() { return get("hdr", false); }

        /// <returns>false if no 360 camera is connected, then the option stays as it was</returns>
        public static bool setHDREnabled(bool enabled) {
            var cam = Cam360Manager.getConnection();
            if (!cam.isConnectedToCamera()) return false;
            cam.setHdrMode(enabled);
            return set("hdr", enabled);
        }

        public static bool getHDRInfoscreenShown() { return get("hdrInfoscreenShown", false); }
        public static void setHDRInfoscreenShown(bool shown) { set("hdrInfoscreenShown", shown); }

        public static bool isPreviewDisabled() { return get("previewDisabled", false); }
        public static bool setPreviewDisabled(bool disabled) { return set("previewDisabled", disabled); }
        public static bool getGyroModeEnabled() { return get("gyro", false); }
        public static bool setGyroModeEnabled(bool enabled) { return set("gyro", enabled); }
        public static bool getProcessingOnBgEnabled() { return get("bgProcessing", false); }
        public static bool setProcessingOnBgEnabled(bool enabled) { return set("bgProcessing", enabled); }
        public static bool getSave2dEnabled() { return get("save2d", false); }
        public static bool setSave2dEnabled(bool enabled) { return set("save2d", enabled); }
        public static bool getAnalyticsEnabled() { return get("analytics", false); }
        public static bool setEnableAnalytics(bool enabled) { return set("analytics", enabled); }

        public static bool getLogoutEnabled() { return get("logout", false); }
        public static void setLogoutEnabled(bool enabled) { set("logout", enabled); }
        public static bool getDropboxLogoutEnabled() { return get("dropboxLogout", false); }
        public static void setDropboxLogoutEnabled(bool enabled) { set("dropboxLogout", enabled); }
        public static bool getUserIsAllowedToCreateUnlistedProjects() { return get("unlistedAllowed", false); }
        public static void saveUserIsAllowedToCreateUnlistedProjects(bool allowed) { set("unlistedAllowed", allowed); }

        /// <summary>Scale factor of the waypoint markers on a sheet</summary>
        public static float getWpSize() { return PlayerPrefs.GetFloat(PREFIX + "wpSize", WP_SIZE_MEDIUM); }
        public static void setWpSizeSmall() { setWpSize(WP_SIZE_SMALL); }
        public static void setWpSizeMedium() { setWpSize(WP_SIZE_MEDIUM); }
        public static void setWpSizeLarge() { setWpSize(WP_SIZE_LARGE); }

        static void setWpSize(float size) {
            PlayerPrefs.SetFloat(PREFIX + "wpSize", size);
            PlayerPrefs.Save();
        }

        /// <returns>the saved SimpleUiFactory.uiScaleFactor, or 0 if the user never changed it</returns>
        public static float getUiScaleFactor() { return PlayerPrefs.GetFloat(PREFIX + "uiScale", 0); }

        public static void setUiScaleFactor(float uiScaleFactor) {
            PlayerPrefs.SetFloat(PREFIX + "uiScale", uiScaleFactor);
            PlayerPrefs.Save();
        }

        public static bool getInfoscreensEnabled() { return get("infoscreens", true); }
    }
}
