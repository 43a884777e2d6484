/*
 * Sets up a site stream for a slide. It first drops any current 360 camera connection, then chains
 * asynchronous steps: fetch the logged-in user, exchange its session for a site-stream session,
 * check whether the camera plugin runs, and start or reconfigure it. It finally marks the slide
 * configured and uploads the project. Each step advances the same "setupSiteStream" progress
 * entry, with 0.3 s delays around the token exchange.
 */
using RenraVo.SimpleUi.UI;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using GalroLia.Osc;
using GalroLia.SiteStream;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia.Algorithms {
	public static class AlgoSiteStream {
		public static void setupSiteStream(
			RenraVo.SimpleUi.SimpleUiScreen ui,
			Project project,
			Slide currentSlide) {

			//ensure camera connection is disconneceted for Site Stream
			Cam360Manager.destroyInstance(Cam360Manager.getConnection());
			// Only an existing Wi-Fi client connection is fetched here; none is created.
			var camWifiClientConnection = CameraWiFiClientConnection.instance(createIfNull: false);

			ProgressScreen.showProgress("setupSiteStream", 0,timeoutTime: 30000);

			UserManager.Instance.getLoggedInUser(
				ui,
				user => {
					var validJsession = UserManager.Instance.getJsessionFromCookie();
					ProgressScreen.showProgress("setupSiteStream", 10,timeoutTime: 30000);
					MainThread.getInstance().execAfterXSec(0.3f, () => {
						ProgressScreen.showProgress("setupSiteStream", 20,timeoutTime: 30000);
						SiteStreamHelper.getJsessionViaToken(
							validJsession,
							jsessionForSiteStream => {
								ProgressScreen.showProgress("setupSiteStream", 30,timeoutTime: 30000);
								MainThread.getInstance().execAfterXSec(0.3f, () => {

									//first check wether plugin is running
									camWifiClientConnection.isPlugginRunning(returned => {
											ProgressScreen.showProgress("setupSiteStream", 100,timeoutTime: 30000);
											// Both branches end in onCameraConfigured.
											// configureRunningPlugin takes the session before the
											// project and slide ids, unlike
											// startConfiguringJobWatchPlugin.
											if (!returned) {
												//not running, start it
												JobWatchPluginHelper.startConfiguringJobWatchPlugin(
													ui,
													camWifiClientConnection,
													project.id,
													currentSlide.sId.ToString(),
													jsessionForSiteStream,
													connected => {
														onCameraConfigured(ui, project, currentSlide, jsessionForSiteStream, connected);
													});
											} else {
												//already running, re-configure it
												JobWatchPluginHelper.configureRunningPlugin(
													ui,
													camWifiClientConnection,
													jsessionForSiteStream,
													project.id,
													currentSlide.sId.ToString(),
													connected => {
														onCameraConfigured(ui, project, currentSlide, jsessionForSiteStream, connected);
													});
											}

										},
										0, 10);
								});
							},
							e => {
								Log.e(e);
								Toast.show(e.Message, durationInSec: 5);

								// A failed token exchange also pushes progress to 100, so the
								// screen's final state does not depend on the 30 s timeout.
								ProgressScreen.showProgress("setupSiteStream", 100,timeoutTime: 30000);
							});
					});

				});
		}

		private static void onCameraConfigured(
			RenraVo.SimpleUi.SimpleUiScreen ui,
			Project project,
			Slide currentSlide,
			string jsessionForSiteStream,
			bool connected) {

			// On failure the slide is left unchanged and nothing is uploaded.
			if (!connected) {
				Toast.show("Configuration failed!", durationInSec: 3);
				Log.e("Configuration failed, jsessionForSiteStream=" + jsessionForSiteStream);
				return;
			}

			// The flag is set before the upload so that the uploaded project carries
			// isConfigured=true.
			if (currentSlide.livestream == null) {
				currentSlide.livestream = new LiveStream();
			}
			currentSlide.livestream.isConfigured = true;

			// Upload progress uses its own key, separate from the setup progress.
			ProgressScreen.showProgress("uploading-site-stream", 0, timeoutTime: 30000,
				labelText: "Please wait\nuploading configuration...");
			//uploading project related to slide to set isConfigured=true in QA
			HoloUploadHelper.instance(true);
			UploadHoloV3.startUploadingJWProject(
				project,
				succ => {
					ProgressScreen.showProgress("uploading-site-stream", 100, timeoutTime: 30000,
						labelText: "Please wait\nuploading configuration...");
					// The connected screen is shown whether or not the upload succeeded; only the
					// broadcast status text differs.
					ui.show(new SiteStreamConnectedUI(project, currentSlide.sId), removeOldScreenFromHistory: false);
					if (succ) {
						EventBus.Broadcast("Update project status", project, "Uploading.. 100 %");
					} else {
						EventBus.Broadcast("Update project status", project, "Upload Error! Please try again later");
					}
				});
		}
	}
}
