/*
 * When enabled, prepares the main-thread helper and the domain used for internet tests. Once a
 * logged-in user is found, it shows the migration screen for rootFolder on the shared main screen.
 */
using Ionic.Zip;
using UcAfterLife;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace UcHoloplayer.UcProjectServerMigration {
    public class ProjectServerMigration : MonoBehaviour {
        public string rootFolder = "D:/holos";

        private void OnEnable() {
            MainThread.getInstance();
            InternetConnectionHelper.instance(true).domainUsedForInetTests = "https://app.zenterio.eu";

            UserManager.Instance.getLoggedInUser(getMainScreen(), user => {
                if (user != null) {
                    getMainScreen().show(new StartProjectServerMigration(rootFolder));
                }
            });
        }


        /// <summary>
        /// Gets or creates the MainScreen GameObject and its SimpleUiScreen, so both calls in
        /// OnEnable use the same screen.
        /// </summary>
        public static SimpleUiScreen getMainScreen() {
            var mainScreenGo = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
            return mainScreenGo.aEx_GetOrAddComponent<SimpleUiScreen>();
        }

    }
}
