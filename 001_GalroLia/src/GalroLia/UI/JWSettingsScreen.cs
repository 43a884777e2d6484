/*
 * Builds the settings screen as a scrolling vertical panel. It holds checkboxes, a room icon size
 * dropdown, logout rows for the signed-in account, Dropbox and Google Drive, and the installed app
 * version. Each control reads its current value from JobWalkSettings and writes back through a
 * setter. A logout clears the matching session, then closes and reopens the screen so it is
 * rebuilt from the new state. Cancelling the screen saves it.
 */
using UcGoogleAnalytics;
using ZentaFen;
using UcDropbox;
using UcHoloplayer.DataModel;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI;
using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using UcHoloplayer.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GalroLia.UI
{
	[Obsolete("Use JWSettingsScreenV2 instead", true)]
	internal class JWSettingsScreen
	{
		public static UiModifier newSettingsUiScreen()
		{
			// The builder is passed as a delegate under the key "JWSettingsScreen"; the logout
			// handlers call this again to rebuild the screen.
			return new UiModifier(newSettingsScreen, "JWSettingsScreen");
		}

		private static void newSettingsScreen(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
		{
			AnalyticsHelper.TrackScreenEvent("SettingsUI", "opened", string.Empty, -1);
			GameObject gameObject = f.newDefaultVerticalContainer(target);
			gameObject.aEx_addChild(f.newActionbar(ui, "Settings", TextAnchor.MiddleLeft));

			GameObject scroll_panel = gameObject.aEx_addChild(f.newDefaultVerticalPanelWithPadding());
			// Each checkbox callback passes the setter's bool result back to the factory checkbox.
			scroll_panel.aEx_addChild(f.newCheckbox("Upload/Download via WiFi only", JobWalkSettings.getUploadSettingsWiFiOnlyEnabled(), delegate(bool newValue)
			{
				AnalyticsHelper.TrackScreenEvent("SettingsUI", "checked " + newValue, "wifi only", -1);
				return JobWalkSettings.setUploadSettingsWiFiOnlyEnabled(newValue);
			}));

			scroll_panel.aEx_addChild(f.newCheckbox("Disable automatic 360 preview", JobWalkSettings.isPreviewDisabled(), delegate(bool newValue)
			{
				AnalyticsHelper.TrackScreenEvent("SettingsUI", "checked " + newValue, "Disable image preview", -1);
				return JobWalkSettings.setPreviewDisabled(newValue);
			}));

			scroll_panel.aEx_addChild(f.newCheckbox("Rotate 360 preview by sensors", JobWalkSettings.getGyroModeEnabled(), delegate (bool newValue)
			{
				AnalyticsHelper.TrackScreenEvent("SettingsUI", "checked " + newValue, "gyro", -1);
				return JobWalkSettings.setGyroModeEnabled(newValue);
			}));

			scroll_panel.aEx_addChild(f.newCheckbox("Enable processing photos in the background", JobWalkSettings.getProcessingOnBgEnabled(), delegate (bool newValue)
			{
				return JobWalkSettings.setProcessingOnBgEnabled(newValue);
			}));

		    scroll_panel.aEx_addChild(f.newCheckbox("Download Layout Only", JobWalkSettings.isDownloadLayoutOnlyEnabled(), delegate (bool newValue)
		    {
		        return JobWalkSettings.enableDownloadLayoutOnly(newValue);
		    }));

		    GameObject hpanel_icon = scroll_panel.aEx_addChild(f.newHorizontalPanel());
            hpanel_icon.aEx_addChild(f.newText("Room Icon Size: "));

		    float currentWpSize = JobWalkSettings.getWpSize();

		    // Maps the stored size to a dropdown index: below 0.7 gives Small (0), above 0.7 gives
		    // Large (2), and exactly 0.7 stays Medium (1); for example, 0.5 selects index 0.
		    int selectedIndex = 1;
		    if (currentWpSize < 0.7f) selectedIndex = 0;
		    if (currentWpSize > 0.7f) selectedIndex = 2;

		    // Each option is paired with an action that calls the matching size setter.
		    hpanel_icon.aEx_addChild(f.newDropdown(newWaypointSizeOptions(), selectedIndex));

            //logout button
            if (UserManager.Instance.loggedInUser != null) {
                var logoutButton = newLogoutButton(ui, f);
                scroll_panel.aEx_addChild( logoutButton );
			}

			// The Dropbox logout flag is refreshed from the current link state each time the
			// screen is built, so the row follows whether Dropbox is linked.
			JobWalkSettings.setDropboxLogoutEnabled(DropBoxClientV2.isLinked());
			if (JobWalkSettings.getDropboxLogoutEnabled())
			{
				var dropboxAccount = DropBoxClientV2.getEmailAddr();
				// An empty address shows no parentheses; otherwise the address is wrapped in them
				// under the label.
				dropboxAccount = dropboxAccount.isNullOrEmpty() ? string.Empty : "(" + dropboxAccount + ")";
				string textLogoutDropBox = "Logout from Dropbox \n" + dropboxAccount;
					GameObject logoutButton = getLogOutPanel(ui, f, textLogoutDropBox, delegate (GameObject a)
					{
						AnalyticsHelper.TrackScreenEvent("SettingsUI", "logout", "dropbox", -1);
						DropBoxClientV2.unlinked();
						JobWalkSettings.setDropboxLogoutEnabled(false);
						// Closing and reopening rebuilds the screen from the current link and
						// login state.
						ui.saveAndCloseScreen();
						ui.show(newSettingsUiScreen());
					});
					scroll_panel.aEx_addChild(logoutButton);
			}


			if (GoogleDriveClient.instance(true).isLoggedIn())
			{
				var googleDriveAccount = GoogleDriveClient.instance(true).getLoggedInUser();
				googleDriveAccount = googleDriveAccount.isNullOrEmpty() ? string.Empty : "(" + googleDriveAccount + ")";
				string textLogoutDropBox = "Logout from GoogleDrive \n" + googleDriveAccount;
				GameObject logoutButton = getLogOutPanel(ui, f, textLogoutDropBox, delegate (GameObject a)
				{
					AnalyticsHelper.TrackScreenEvent("SettingsUI", "logout", "GoogleDrive", -1);
					GoogleDriveClient.instance(true).logOutFromGoogleDrive();
					ui.saveAndCloseScreen();
					ui.show(newSettingsUiScreen());
				});
				scroll_panel.aEx_addChild(logoutButton);
			}

			// Reading the version is guarded, so a failure only logs and the rest of the screen is
			// still built.
			try {
				GameObject hpanelVersion = scroll_panel.aEx_addChild(f.newHorizontalPanel());
				var versionStr = Application.version;
				hpanelVersion.aEx_addChild(f.newText("JobWalk App version installed: " + versionStr));
			} catch (Exception e) {
				Log.e(e);
			}

			// Cancelling saves the screen and returns true to the listener.
			target.AddComponent<OnCancelListener>().onCancel = delegate()
			{
				ui.saveScreen();
				return true;
			};

		}

		/// <summary>
		/// Builds a row holding a logout icon and a label; the click handler is set on the whole
		/// row, not only on the icon.
		/// </summary>
		private static GameObject getLogOutPanel( SimpleUiScreen ui, SimpleUiFactory f, string textLogoutDropBox, UnityAction<GameObject> OnClicked) {
			var h_panel = f.newHorizontalPanel(24, 16, TextAnchor.MiddleLeft);

			addLogoutButton(f, h_panel);

			var txt = f.newText(textLogoutDropBox);
			h_panel.aEx_addChild(txt);

			f.setOnClick(h_panel, OnClicked, true);

			return h_panel;
		}

		/// <summary>
		/// Option order must match the index chosen in newSettingsScreen: Small, Medium and Large
		/// are 0, 1 and 2.
		/// </summary>
		private static List<Pair<Dropdown.OptionData, Action>> newWaypointSizeOptions() {
				return new List<Pair<Dropdown.OptionData, Action>> {
					new Pair<Dropdown.OptionData, Action>(new Dropdown.OptionData( "Small" ), () => { 
						JobWalkSettings.setWpSizeSmall(); 
					}),
					new Pair<Dropdown.OptionData, Action>(new Dropdown.OptionData( "Medium" ), () => { 
						JobWalkSettings.setWpSizeMedium(); 
					}),
					new Pair<Dropdown.OptionData, Action>(new Dropdown.OptionData( "Large" ), () => { 
						JobWalkSettings.setWpSizeLarge(); 
					})
				};
		}

        private static GameObject newLogoutButton(SimpleUiScreen ui, SimpleUiFactory f)
        {
            // Called only when loggedInUser is non-null, since its mail address is read here.
            string textLogoutHolo = "Logout from ZenteRio \n(" + UserManager.Instance.loggedInUser.mailAddress + ")";
            return   getLogOutPanel(ui, f, textLogoutHolo, delegate (GameObject go)
			 {
				string keyLogoutInProgress = "logoutInProgress";
				ProgressScreen.showProgress(keyLogoutInProgress);

				AnalyticsHelper.TrackScreenEvent("SettingsUI", "logout", "zenterio", -1);
				// The internet check honours the WiFi-only setting, and the progress started above
				// is closed on every path: successful logout, failed logout or no connection.
				InternetConnectionHelper.isInternetAvailable(JobWalkSettings.getUploadSettingsWiFiOnlyEnabled(), delegate (bool inetViaWifi) {

					if (inetViaWifi) {
						UserManager.Instance.logoutV2(delegate(bool logoutWorked) {
							ProgressScreen.showProgress(keyLogoutInProgress, 100);
							if (!logoutWorked) {
								Toast.show("Can't logout. Please try again!");
								return;
							}

							// After a successful logout the logout flag is cleared and the screen
							// is rebuilt; a failed logout leaves the screen as it is.
							JobWalkSettings.setLogoutEnabled(false);

							ui.saveAndCloseScreen();
							ui.show(newSettingsUiScreen());
						});
					}
					else {
						ProgressScreen.showProgress(keyLogoutInProgress, 100);
						Toast.show("Can't logout. Check the internet connection!");
					}
				});
			 });

		}

		private static void addLogoutButton(SimpleUiFactory f, GameObject horizontalPanel)
		{
			// The icon is tinted with the factory's accent colour.
			GameObject go = horizontalPanel.aEx_addChild(f.newImage("UcHoloplayer/Icons/white/ic_logout", 0.12f));
			Image img = go.aEx_GetOrAddComponent<Image>();
			img.color = f.usedColors.colorAccent;
		}

	}
}
