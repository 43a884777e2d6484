/*
 * Builds a screen where a project's access level is chosen between unlisted and public, writing
 * the choice straight into the project's accessLevel field. Once the screen is active, a
 * connection check runs; if the device is online and a user is logged in, it caches whether that
 * user may create unlisted projects. The unlisted radio button reads that cached permission and
 * shows an upgrade dialog instead of applying the change. The UPLOAD button closes the screen and
 * then runs the caller's save callback, while CANCEL marks the project with an upload error.
 */
using System;

using UcHoloplayer.DataModel;
using UcHoloplayer.UI;

using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;

using JalmeRia;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace GalroLia
{
    /// <summary>
    /// The error flag set to true makes any reference to AccessLevelUI a compile-time error, not
    /// just a warning.
    /// </summary>
    [Obsolete("Access level will be assigned automatically", true)]
    class AccessLevelUI : UiScreen
    {
        /// <summary>
        /// Called only from the UPLOAD button, after the screen has been saved and closed.
        /// </summary>
        Action onSaveDone;
        Project project;
        /// <summary>
        /// Starts false and is set to true only by the check that runs once the screen is active,
        /// so until that check reports a connection the unlisted toggle skips the permission test.
        /// </summary>
        bool hasInternet;

        public AccessLevelUI(Project tour, Action onSaveDone)
        {
            this.project = tour;
            this.onSaveDone = onSaveDone;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            GameObject defaultVContainer = f.newDefaultVerticalContainer(target);
            defaultVContainer.aEx_addChild(f.newActionbar("Set Access Level", f.usedColors.colorPrimary, ui));

            GameObject vertPanel = defaultVContainer.aEx_addChild(f.newVerticalPanel(8, 24));
            vertPanel.aEx_addChild(f.newTextCaption("Project: '" + project.name + "'", 20, TextAnchor.MiddleLeft));

            GameObject rgCotnainer = vertPanel.aEx_addChild(f.newVerticalPanel(8));
            f.setupAsToggleRadioGroup(rgCotnainer);

            GameObject unlistedGO = f.newTextCaption("Unlisted", 20, TextAnchor.MiddleLeft);
            GameObject unlistedExpl = unlistedGO.aEx_addChild(f.newTextCaption("Unlisted Tours will only be accessible by users with the link", 14, TextAnchor.MiddleLeft));
            // The handler's return value goes back to the radio button helper; the false branch
            // returns before updateProject, so the project keeps its old access level.
            GameObject unlistedRB = rgCotnainer.aEx_addChild(UIHelperClass.newRadioButton(f, unlistedGO, project.isUnlistedProject(), (isUnlistedProject) =>
            {
                if (isUnlistedProject)
                {
                    // The permission comes from JobWalkSettings, filled by the check at the end of
                    // createUi, so all three conditions must hold before the upgrade dialog
                    // appears. For example, an offline user always gets "unlisted" applied.
                    if (UserManager.Instance.isUserLoggedIn() && hasInternet && !JobWalkSettings.getUserIsAllowedToCreateUnlistedProjects())
                    {
                        showYouNeedToUpgradeDialog(ui, f,() =>
                        {
                            Debug.LogError("TODO now the user has to confirm the access level ui again");
                        }, project);
                        
                        return false;
                    }
                    updateProject("unlisted");
                    
                }
                return true;
            }));

            GameObject publicGO = f.newTextCaption("Public", 20, TextAnchor.MiddleLeft);
            GameObject publicExpl = publicGO.aEx_addChild(f.newTextCaption("Public Tours will be listed on ZenteRio Explore page and accessible by everyone", 14,
                                                                           TextAnchor.MiddleLeft));
            // Public needs no permission check; selecting it always writes "public" into the
            // project.
            GameObject pulicRB = rgCotnainer.aEx_addChild(UIHelperClass.newRadioButton(f, publicGO, project.isPublicProject(), (isPublicProject) =>
            {
                if (isPublicProject)
                {
                    updateProject("public");
                }
                return true;
            }));

            vertPanel.aEx_addChild(f.newPlaceholder(0.6f));
            vertPanel.aEx_addChild(addOKButtonV2(ui, f));

            // check internet connection after screen is active
            target.aEx_GetOrAddComponent<LifecycleListener>().setup(() =>
            {
                // Runs with a 1.5 second timeout. On a connection with a logged-in user, it
                // fetches that user and stores whether they may create unlisted projects for this
                // project, which the unlisted handler reads later.
                InternetConnectionHelper.hasInternet((inetViaWifi) =>
                {
                    if (inetViaWifi && UserManager.Instance.isUserLoggedIn())
                    {
                        hasInternet = inetViaWifi;
                        UserManager.Instance.getLoggedInUser(ui, (holoUser) =>
                        {
                            if (holoUser != null)
                            {
                                JobWalkSettings.saveUserIsAllowedToCreateUnlistedProjects(holoUser.isAllowedToCreateUnlistedProjects(project));
                            }
                        });
                    }
                }, 1.5f);
            });
        }

        /// <summary>
        /// Changes only the in-memory project; nothing is saved until the caller's onSaveDone runs.
        /// </summary>
        void updateProject(string newAccessLevel)
        {
            project.accessLevel = newAccessLevel;
        }

        /// <summary>
        /// UPGRADE NOW sets the project's status to an upload error and opens the pricing page,
        /// while Cancel has no action and only dismisses the overlay.
        /// </summary>
        static void showYouNeedToUpgradeDialog(SimpleUiScreen ui, SimpleUiFactory f, Action callback, Project proj)
        {
            DialogBoxOverlay.showOverlay((dialogUi, df, vP) =>
            {
                vP.aEx_addChild(df.newTextCaption("Unlisted Tours are only available for Premium Accounts:", 20, TextAnchor.MiddleLeft));

                var moreInfo = getMoreInfoTextGO(df);
                vP.aEx_addChild(moreInfo);
            }, "UPGRADE NOW", () =>
            {
                proj.setStatusToUploadError("Access level is not valid. Click refresh to try again");
                ShareHelper.openUrl(UcHoloplayer.Constants.pricingPageUrl, true);
            },
           "Cancel", null, 2);
        }

        /// <summary>
        /// The caption is clickable and opens the same pricing page as the upgrade button.
        /// </summary>
        static GameObject getMoreInfoTextGO(RenraVo.SimpleUi.SimpleUiFactory f)
        {
            var ret = f.newTextCaption("More information", f.usedColors.colorContrastToPrimary, 14, TextAnchor.MiddleLeft);
            var txtComp = ret.GetComponent<Text>();
            f.setOnClick(ret, a =>
            {
                Application.OpenURL(UcHoloplayer.Constants.pricingPageUrl);
            }, true);
            return ret;
        }

        /// <summary>
        /// UPLOAD calls saveAndCloseScreen before onSaveDone, so the callback runs after this
        /// screen has closed. CANCEL records "Upload canceled" on the project before closing.
        /// </summary>
        GameObject addOKButtonV2(SimpleUiScreen ui, SimpleUiFactory f)
        {
            var okuc = f.newHorizontalPanel();
            okuc.aEx_addChild(f.newPlaceholder(0.5f));

            var buttons = f.newCancelOkButtonsV2(ui, "UPLOAD", () =>
            {
                ui.saveAndCloseScreen();
                onSaveDone();
            }, "CANCEL", () =>
            {
                project.setStatusToUploadError("Upload canceled");
                ui.cancelAndCloseScreen();
            });

            okuc.aEx_addChild(buttons);

            return okuc;
        }
    }
}
