/*
 * Builds an upgrade screen for a project whose account may not upload unlisted tours. It uses
 * factory widgets: the project name, two explanatory texts and two borderless buttons. "Upload as
 * public" closes with save, switches the project's access level to public and starts an upload for
 * the given user. "Upgrade now" logs analytics, opens the pricing page and closes with cancel. The
 * cancel handler on the target records an upload error that asks the user to refresh. The class is
 * marked obsolete as an error in favour of V2.
 */
using System;
using UcGoogleAnalytics;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia
{
	[Obsolete("use V2", true)]
    public class UnlistedUpgradeUI : UiScreen
    {
        private Project project;
        private SlideContainer slideContainer;
        /// <summary>
        /// Passed in by the caller as a flag saying whether internet was available.
        /// </summary>
        private bool iNetAvailable;
        private HoloUser holoUser;

        public UnlistedUpgradeUI(Project project, SlideContainer slideContainer, bool iNetAvail, HoloUser holoUser)
        {
            this.project = project;
            this.slideContainer = slideContainer;
            this.iNetAvailable = iNetAvail;
            this.holoUser = holoUser;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var root = f.newDefaultVerticalContainer(target);

            root.aEx_addChild(f.newActionbar("Upgrade Plan", f.usedColors.colorPrimary, ui));

            var panel = root.aEx_addChild(f.newVerticalPanel(3, 25));
            panel.aEx_addChild(f.newTextCaption("Project name: " + project.name));

            panel.aEx_addChild(f.newPlaceholder(0.3f));
            panel.aEx_addChild(f.newText("It seems like your current account doesn't allow " +
                                         "you to upload unlisted tours."));

            panel.aEx_addChild(f.newPlaceholder(0.3f));
            panel.aEx_addChild(f.newText("Please note: Public Tours will be listed on the ZenteRio " +
                                         "Explore page and accessible by everyone"));
            panel.aEx_addChild(f.newPlaceholder(0.3f));

            var buttonPanel = panel.aEx_addChild(f.newHorizontalPanel(10, 3));

            // upload public function
            var publicButton = f.newBorderlessButton("UPLOAD AS PUBLIC", (a) =>
            {
                ui.saveAndCloseScreen();
                // This overwrites whatever access level the project had. "public" is the literal
                // value the upload will carry.
                project.accessLevel = "public";
                TourSyncHelper.uploadProject(project, holoUser);
            });

            // Unlike the public button, this path closes with cancel instead of save.
            var upgradeButton = f.newBorderlessButton("UPGRADE NOW", (a) =>
            {
                AnalyticsHelper.TrackScreenEvent("UnlistedUpgradeUI", "upgrade", "UnlistedUpgradeUI");
                // mobileOpenInExternalBrowser asks for the pricing page to open outside the app on
                // mobile.
                ShareHelper.openUrl(Constants.pricingPageUrl, mobileOpenInExternalBrowser: true);
                ui.cancelAndCloseScreen();
            });

            buttonPanel.aEx_addChild(publicButton);
            buttonPanel.aEx_addChild(upgradeButton);

            // The message points the user to a manual refresh to retry the upload.
            target.AddComponent<OnCancelListener>().onCancel = () => {
                project.setStatusToUploadError("Access level is not valid. Click refresh to try again");
                return true;
            };
        }
    }
}
