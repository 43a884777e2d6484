/*
 * Builds the settings screen from the "JWSettingsScreenV2" prefab and binds its named elements.
 * Toggles, the UI-scale slider and the waypoint-size dropdown are tied to JobWalkSettings, and
 * logout buttons to the Dropbox and Google Drive clients. newSettingsUiScreen wraps
 * newSettingsScreen in a UiModifier so the screen can be shown. Each logout handler closes the
 * screen and shows a new instance, so the buttons and labels are rebuilt from the new login state.
 * Most toggles send an analytics event before they store the value.
 */
using RenraVo.SimpleUi.Util;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using GalroLia.UI;
using UcGoogleAnalytics;
using UcDropbox;
using UcGoogleDrive;
using GalroLia;

namespace GalroLia.UI
{
    class JWSettingsScreenV2
    {
        public static UiModifier newSettingsUiScreen()
        {
            return new UiModifier(newSettingsScreen, "JWSettingsScreenV2");
        }

        static void newSettingsScreen(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {

            // Records an "opened" event every time the screen is built.
            AnalyticsHelper.TrackScreenEvent("SettingsUI", "opened", "", -1);

            var view = target.aEx_addChild(RenraVo.SimpleUi.Util.IO.loadPrefab("JWSettingsScreenV2"));
            // The link map finds prefab elements by the ids used below, such as "checkbox-gyro".
            var uil = view.createUiInjectionLinkMap();

            // Saves this screen before opening the sidebar overlay on top of it.
            uil.setupButton("SidebarButton", a =>
            {
                ui.saveScreen();
                MenuOverlayV2.show(new VelvatroSideBar(ui, true), "MenuOverlayV2");
            });

            // Each toggle starts from the stored value, and its callback returns the setter's
            // result.
            uil.setupToggleCheckbox("checkbox-wifionly", JobWalkSettings.getUploadSettingsWiFiOnlyEnabled(), a => 
            {
                AnalyticsHelper.TrackScreenEvent("SettingsUI", "checked " + a, "wifi only", -1);
                return JobWalkSettings.setUploadSettingsWiFiOnlyEnabled(a); 
            });

            uil.setupToggleCheckbox("checkbox-disableImagePreview", JobWalkSettings.isPreviewDisabled(), a =>
            {
                AnalyticsHelper.TrackScreenEvent("SettingsUI", "checked " + a, "Disable image preview", -1);
                return JobWalkSettings.setPreviewDisabled(a);
            });
            uil.setupToggleCheckbox("checkbox-gyro", JobWalkSettings.getGyroModeEnabled(), a =>
            {
                AnalyticsHelper.TrackScreenEvent("SettingsUI", "checked " + a, "gyro", -1);
                return JobWalkSettings.setGyroModeEnabled(a);
            });
            uil.setupToggleCheckbox("checkbox-saveImage", JobWalkSettings.getSave2dEnabled(), a =>
            {
                AnalyticsHelper.TrackScreenEvent("SettingsUI", "checked " + a, "save2dImage", -1);
                return JobWalkSettings.setSave2dEnabled(a);
            });
            // The event is tracked before the helper may be destroyed. Turning analytics off
            // destroys the helper's game object, and turning it on runs the analytics setup again.
            uil.setupToggleCheckbox("checkbox-analytics", JobWalkSettings.getAnalyticsEnabled(), a =>
            {
                AnalyticsHelper.TrackScreenEvent("SettingsUI", "checked " + a, "analytics", -1);
                if (!a)
                {
                    AnalyticsHelper.instance(true).gameObject.aEx_destroy();
                }
                else
                {
                    JobWalkStart.setupGoogleAnalytics();
                }
                return JobWalkSettings.setEnableAnalytics(a);
            });

            // The analytics toggle stays bound but is hidden.
            uil.getTargetComp<Toggle>("checkbox-analytics").gameObject.SetActive(false);

            // Unlike the other toggles, this one sends no analytics event.
            uil.setupToggleCheckbox("checkbox-bgProcessing", JobWalkSettings.getProcessingOnBgEnabled(), a =>
            {
                return JobWalkSettings.setProcessingOnBgEnabled(a);
            });

            Slider uiScaleSlider = uil.getTargetComp<Slider>("uiScale");
            // The slider shows the scale as a percentage: factor 0.85 shows as 85.
            uiScaleSlider.value = SimpleUiFactory.uiScaleFactor * 100;
            uiScaleSlider.onValueChanged.AddListener(a => 
            {
                // Divides back to a factor, so 85 becomes 0.85. The value stored next is
                // SimpleUiFactory.uiScaleFactor, not the slider value, so at slider 0 the rescale
                // is skipped and the old factor is stored again.
                applyUiScaleToAllScreens(uiScaleSlider.value / 100);
                JobWalkSettings.setUiScaleFactor(SimpleUiFactory.uiScaleFactor);
            });

            GameObject wpSizes = uil.getTargetComp<GameObject>("waypointSizes");
            float currWpSize = JobWalkSettings.getWpSize();
            // Maps the stored size to a dropdown index: below 0.7 gives 0 (Small), above 0.7 gives
            // 2 (Large), and exactly 0.7 stays 1 (Medium).
            int currSelected = 1;
            if (currWpSize < 0.7f) currSelected = 0; 
            if (currWpSize > 0.7f) currSelected = 2;

            wpSizes.aEx_addChild(f.newDropdown(newWaypointSizeOptions(), currSelected));
            
            //DROPBOX logout button
            JobWalkSettings.setDropboxLogoutEnabled(DropBoxClientV2.isLinked());
            // The logout flag was just set from the Dropbox link state; this handler unlinks,
            // clears the flag and rebuilds the screen.
            uil.setupButton("button-logoutDropBox", a =>
            {
                AnalyticsHelper.TrackScreenEvent(
                    "SettingsUI", "logout", "dropbox", -1);
                DropBoxClientV2.unlinked();
                JobWalkSettings.setDropboxLogoutEnabled(false);
                ui.saveAndCloseScreen();
                ui.show(newSettingsUiScreen());
            });
            string dpTxt = null;
            var dropboxButton = uil.getTargetComp<Button>("button-logoutDropBox").gameObject;
            // Only a linked account activates the button. The label reads "Logout from Dropbox"
            // with the email in brackets on a second line, and the brackets are left out when the
            // email is empty.
            if (JobWalkSettings.getDropboxLogoutEnabled())
            {
                string email = DropBoxClientV2.getEmailAddr();
                email = email.isNullOrEmpty() ? string.Empty : "(" + email + ")";
                dpTxt = "Logout from Dropbox \n" + email;
                dropboxButton.SetActive(true);
            }
            uil.setupText("text-logoutDropBox", dpTxt);


            //GDRIVE logout button
            uil.setupButton("button-logoutGDrive", a =>
            {
                AnalyticsHelper.TrackScreenEvent(
                    "SettingsUI", "logout", "GoogleDrive", -1);
                GoogleDriveClient.instance(true).logOutFromGoogleDrive();
                ui.saveAndCloseScreen();
                ui.show(newSettingsUiScreen());
            });
            string gdTxt = null;
            var gdriveButton = uil.getTargetComp<Button>("button-logoutGDrive").gameObject;
            // Google Drive uses the client's login state directly instead of a stored flag; the
            // label follows the same format as Dropbox.
            if (GoogleDriveClient.instance(true).isLoggedIn())
            {
                string email = GoogleDriveClient.instance(true).getLoggedInUser();
                email = email.isNullOrEmpty() ? string.Empty : "(" + email + ")";
                gdTxt = "Logout from GoogleDrive \n" + email;
                gdriveButton.SetActive(true);
            }
            uil.setupText("text-logoutGDrive", gdTxt);


            // Back or cancel saves the screen and reports the event as handled.
            target.AddComponent<OnCancelListener>().onCancel = () => 
            {
                ui.saveScreen();
                return true;
            };

            // Version and screen details are filled in last, inside a try, so an error is only
            // logged.
            try
            {
                string appVersion = Application.version;
                uil.setupText("text-appVersion", "JobWalk App version installed: " + appVersion);
                string screenInfo = "DPI=" + ScreenV2.dpi + " (" + ScreenV2.width + "x" + ScreenV2.height + ")";
                screenInfo += "/ " + Screen.currentResolution;
                uil.setupText("text-sysInfo", "System Info: " + screenInfo);
            }
            catch (Exception e)
            {
                Log.e(e);
            }

        }


        public static void applyUiScaleToAllScreens(float loadedUiScale)
        {
            // A scale of zero or below is ignored.
            if (loadedUiScale > 0)
            {
                SimpleUiFactory.rescaleUI(loadedUiScale);
            }
        }


        /// <summary>
        /// The list order must match the index mapping used for the initial selection: Small 0,
        /// Medium 1, Large 2.
        /// </summary>
        static List<Pair<Dropdown.OptionData, Action>> newWaypointSizeOptions()
        {
            return new List<Pair<Dropdown.OptionData, Action>>()
            {
                new Pair<Dropdown.OptionData, Action>(new Dropdown.OptionData("Small"), ()=> JobWalkSettings.setWpSizeSmall()),
                new Pair<Dropdown.OptionData, Action>(new Dropdown.OptionData("Medium"), ()=> JobWalkSettings.setWpSizeMedium()),
                new Pair<Dropdown.OptionData, Action>(new Dropdown.OptionData("Large"), ()=> JobWalkSettings.setWpSizeLarge()),
            };
        }

    }

}
