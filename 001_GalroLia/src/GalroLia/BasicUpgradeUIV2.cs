/*
 * Shows the no-active-plan upgrade screen by instantiating a prefab and wiring its named elements
 * through an injection link map. Elements are resolved by string id, so the ids used here must
 * match the prefab. The contact button logs analytics, opens a prefilled support mail and closes
 * the screen. The back arrow just closes. The cancel handler on the target marks the project's
 * status as an upload error.
 */
using UcGoogleAnalytics;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia
{
    public class BasicUpgradeUIV2 : UiScreen
    {
        private Project project;

        public BasicUpgradeUIV2(Project proj)
        {
            project = proj;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            // worldPositionStays is false, so the prefab takes its layout from the parent.
            var uiGo = target.aEx_addChild(
                IO.loadPrefab("UpgradeBasicUI"),
                worldPositionStays: false, insertAsFirstChild: false);

            // create ui injection map
            var map = uiGo.createUiInjectionLinkMap();

            // inject texts
            map.setupText("text-project-name", "Project name: " + project.name);

            // inject events
            map.setupButton("button-contact-us", (GameObject a) =>
            {
                AnalyticsHelper.TrackScreenEvent("BasicUpgradeUI", "upgrade", "BasicUpgradeUI");
                ShareHelper.sendMail(Constants.supportEmail, "Request for a quote",
                    "Please contact me so that I get a quote. Here are my details:");
                ui.cancelAndCloseScreen();
            });

            // The back arrow closes the screen in the same way as the contact button, but skips
            // the analytics and the mail.
            map.setupButton("button-arrow-back", (GameObject a) =>
            {
                ui.cancelAndCloseScreen();
            });

            target.AddComponent<OnCancelListener>().onCancel = () =>
            {
                project.setStatusToUploadError("Account has no active plan. Please contact us to get a quote.");
                return true;
            };
        }
    }
}
