/*
 * Popup for an online project offering full or layout-only download, sharing its link, or opening
 * it in a browser. downloadProject first checks connectivity, over WiFi only when the upload
 * settings require it, then syncs a copy of the project and registers it with
 * ProjectStatusManager; with no connection it shows an info dialog whose message matches the check
 * made.
 */
using System;
using UnityEngine;
using UcHoloplayer.DataModel;
using ZentaFen;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi;
using JalmeRia;

namespace GalroLia.UI
{
	public class PopupOnlineProjListVelvatro : MenuOverlayV2
	{
		private SimpleUiScreen mainUiScreen;
		private Project proj;
		public PopupOnlineProjListVelvatro (SimpleUiScreen mainUiScreen, Project proj) : base ("PopupOnlineProjListVelvatro")
		{
			this.mainUiScreen = mainUiScreen;
			this.proj = proj;
		}
		public override void setupUiLinks (SimpleUiScreen ui, SimpleUiFactory f, GameObject target, UiInjectionLinkMap map)
		{
			map.setupButton ("DownloadFullProj",(a)=>{
				// The layout-only flag is a global setting read later inside downloadProject, so
				// it must be set before the call.
				JobWalkSettings.enableDownloadLayoutOnly (false);
				PopupOnlineProjListVelvatro.downloadProject (proj);
				ui.cancelAndCloseScreen ();
			});
			map.setupButton ("DownloadLayoutProj", (a) => {
				JobWalkSettings.enableDownloadLayoutOnly(true);
                PopupOnlineProjListVelvatro.downloadProject(proj);
                ui.cancelAndCloseScreen ();
			});
			map.setupButton ("ShareButton",(a)=>{
				ShareHelper.shareUrl (proj.getShareUrlForHolo (), null);
				ui.cancelAndCloseScreen ();
			});
			map.setupButton ("OpenInBrowserButton",(a)=>{
				ShareHelper.openUrl (proj.getShareUrlForHolo ());
				ui.cancelAndCloseScreen ();
			});
			map.setupText ("OnlineProjectName", proj.name);
		}
		public static void downloadProject(Project proj)
		{
			Action<bool,string> _onInetChecked = (hasInet, errText) => {
				if(hasInet)
				{
					// Download Project
					JSONReader reader = IO.newDefaultJsonReader ();
					JSONWriter writer = IO.newDefaultJsonWriter ();
					// Writing the project to JSON and reading it back yields a separate Project,
					// so syncing and registration act on that copy rather than on the list's
					// object.
					Project clone = reader.Read<Project> (writer.Write (proj));
					clone.syncProjectAndAssets (JobWalkSettings.isDownloadLayoutOnlyEnabled());
					ProjectStatusManager.addOrReplaceProject (clone);
				}
				else
				{
					// No internet avail
					DialogBoxOverlayV2.showInfo("No internet connection", errText,"OK",()=>{
					});
				}
			};

			// The error text is picked here so it matches the kind of connectivity check
			// performed.
			if (JobWalkSettings.getUploadSettingsWiFiOnlyEnabled ()) {
				string errText = "The project cannot be downloaded. Please check if the device is connected to a WiFi.";
				InternetConnectionHelper.hasInternetViaWifi ((hasInternet) => {
					_onInetChecked(hasInternet,errText);
				});
			} else {
				string errText = "The project cannot be downloaded. Please check if the device is still connected to the camera instead of the internet.";
				InternetConnectionHelper.hasInternet ((hasInternet) => {
					_onInetChecked(hasInternet,errText);
				});
			}
		}
	}
}
