/*
 * Reads the versions file (JSON of AppUpdateInfo) and reports the entry for this app and platform
 * when it names a newer version than Application.version.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace RenraVo.SimpleUi.Util
{
    public static class AppUpdateChecker
    {
        public static void setupDefaultUpdateChecker(string versionsFileUrl, Action<AppUpdateInfo.Details> onAppShouldBeUpdated, Action onError = null)
        {
            var response = UnityWebRequest.Get(versionsFileUrl).SendV2(30000);
            response.onSuccess<AppUpdateInfo>(info => {
                if (info == null || info.latestVersions == null) {
                    onError?.Invoke();
                    return;
                }
                foreach (var details in info.latestVersions) {
                    if (isForThisApp(details) && isNewerThanInstalled(details.version)) {
                        onAppShouldBeUpdated?.Invoke(details);
                        return;
                    }
                }
            });
            response.onError = e => {
                Log.e("Could not check for app updates at " + versionsFileUrl, e);
                onError?.Invoke();
            };
        }

        private static bool isForThisApp(AppUpdateInfo.Details details)
        {
            bool appMatches = details.appIdentifierPackage.isNullOrEmpty() || details.appIdentifierPackage == Application.identifier;
            bool platformMatches = details.platform.isNullOrEmpty()
                || Application.platform.ToString().IndexOf(details.platform, StringComparison.OrdinalIgnoreCase) >= 0;
            return appMatches && platformMatches;
        }

        private static bool isNewerThanInstalled(string version)
        {
            Version latest, installed;
            if (Version.TryParse(version, out latest) && Version.TryParse(Application.version, out installed)) {
                return latest > installed;
            }
            return !version.isNullOrEmpty() && version != Application.version;
        }
    }
}
