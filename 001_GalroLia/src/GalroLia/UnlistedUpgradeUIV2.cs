/*
 * Prefab-based version of the unlisted-tour upgrade screen, wired through an injection link map
 * keyed by element ids. Upload public logs analytics, closes with save, forces the project's
 * access level to public and starts an upload as the given user. Upgrade logs analytics, opens the
 * pricing page and closes with cancel. The back arrow only closes with cancel. The cancel handler
 * on the target marks the project with an upload error asking for a refresh.
 */
using UcGoogleAnalytics;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI;
using UnityEngine;

namespace GalroLia
{
    public class UnlistedUpgradeUIV2 : UiScreen
    {
        private Project project;
        /// <summary>
        /// Needed only to start the upload on behalf of this user.
        /// </summary>
        private HoloUser holoUser;

        public UnlistedUpgradeUIV2(Project proj, HoloUser holoUser)
        {
            project = proj;
            this.holoUser = holoUser;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var uiGo = target.aEx_addChild(
                IO.loadPrefab("UpgradeUnlistedUI"),
                worldPositionStays: false, insertAsFirstChild: false);

            // create ui injection map
            var map = uiGo.createUiInjectionLinkMap();

            // inject texts
            map.setupText("text-project-name", "Project name: " + project.name);

            // inject events
            map.setupButton("button-upload-public", (GameObject a) => {
                AnalyticsHelper.TrackScreenEvent("UnlistedUpgradeUI", "public", "UnlistedUpgradeUI");
                // The closing order matches the older screen: save and close first, then change
                // the access level, then upload.
                ui.saveAndCloseScreen();
                project.accessLevel = "public";
                TourSyncHelper.uploadProject(project, holoUser);
            });

            map.setupButton("button-upgrade", (GameObject a) => {
                AnalyticsHelper.TrackScreenEvent("UnlistedUpgradeUI", "upgrade", "UnlistedUpgradeUI");
                ShareHelper.openUrl(Constants.pricingPageUrl, mobileOpenInExternalBrowser: true);
                ui.cancelAndCloseScreen();
            });

            // Back has no analytics or side effects beyond the cancel close.
            map.setupButton("button-arrow-back", (GameObject a) => {
                ui.cancelAndCloseScreen();
            });

            // The message tells the user to refresh and try again.
            target.AddComponent<OnCancelListener>().onCancel = () =>
            {
                project.setStatusToUploadError("Access level is not valid. Click refresh to try again");
                return true;
            };
        }
    }
}
