using GalroLia.UI;
using RenraVo.SimpleUi;
using UcGoogleAnalytics;
using UcHoloplayer.UI;
using UnityEngine;
using ZentaFen.Controller;

namespace GalroLia
{
    /// <summary>
    /// Entry component of the JobWalk app: shows the project list on the main screen.
    /// </summary>
    public class JobWalkStart : MonoBehaviour
    {
        public static SimpleUiScreen getMainScreen() {
            return SimpleUiScreen.getOrAddScreen("MainScreen");
        }

        public static void setupGoogleAnalytics() {
            AnalyticsHelper.setupGoogleAnalyticsClient();
        }

        void OnEnable() {
            // The first call must come from the main thread, so that MainThread memorizes its ID
            MainThread.getInstance();
            // the scene's main camera (the map is placed in front of it)
            if (Camera.main == null) new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();

            IoC.registerDefaultSingletonProvider<HoloDetailsScreenController>(Singleton.instance<JWHoloDetailsScreenController>());
            IoC.registerDefaultSingletonProvider<UserManager>(Singleton.instance<UserManager>());
            JWSettingsScreenV2.applyUiScaleToAllScreens(JobWalkSettings.getUiScaleFactor());
            if (JobWalkSettings.getAnalyticsEnabled()) {
                setupGoogleAnalytics();
            }
            var mainScreen = getMainScreen();
            mainScreen.killAppOnLastScreenClosed = true; // back on the project list quits the app
            mainScreen.show(new VelvatroProjectListV3());
        }
    }
}
