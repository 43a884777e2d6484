/*
 * Implements the HoloDetailsScreenController callbacks by routing each action into shared
 * settings, upload and floorplan helpers. Download and merge both work through callbacks. A
 * WiFi-only download is cancelled when the network switches to mobile data. A merge first uploads
 * the project and then merges the remote data that comes back. Showing a floorplan sets the
 * floorplan manager's mode before the HUD screen opens.
 */
using ZentaFen;
using ZentaFen.Controller;
using UcHoloplayer.DataModel;
using GalroLia.UI;
using RenraVo.SimpleUi;
using System;
using UnityEngine;
using RenraVo.SimpleUi.Util;

namespace GalroLia
{
	internal class JWHoloDetailsScreenController : MonoBehaviour, HoloDetailsScreenController
	{
		private JWHoloDetailsScreenController() {
		}

		public void AddEventListenerOnDownloadClicked(Project holo) {
			if (JobWalkSettings.getUploadSettingsWiFiOnlyEnabled()) {
				HoloUploadHelper.addEventListenerOnInetChangedOnDataMode(holo, delegate() {
					// The queue is always cancelled, but the error status is set only while the
					// project is still downloading, so a finished download keeps its status.
					HoloUploadHelper.instance(false).cancelDownloadQueue(holo, false);
					if (holo.isStatusDownloading()) {
						holo.setStatusToDownloadError("Download cancelled.\nVELVATRO is using mobile carrier network.\nPlease connect to internet via WiFi or disable \"Upload/Download via WiFi only\" in VELVATRO's settings.");
					}
				});
			}
		}

		/// <summary>
		/// Always returns true, so editing is never blocked here.
		/// </summary>
		public bool allowEditProject() {
			return true;
		}

		public void enableLogoutSettingsIfNeeded() {
			if( ! JobWalkSettings.getLogoutEnabled() ) {
				JobWalkSettings.setLogoutEnabled(true);
			}
		}

		public bool isDownloadLayoutOnlyEnabled() {
			return JobWalkSettings.isDownloadLayoutOnlyEnabled();
		}

		public void OnAddSheetButtonClicked(SimpleUiScreen ui, Project holo, SlideContainer slideContainer) {
			ui.show( new ChooseFloorplanUIV2( holo, slideContainer ) );
		}

		public void OnMergeClicked(Project holo, Action onMerged, Action onMergedFailed) {
			HoloUploadLogicV2.uploadHoloProject(holo, delegate(HoloResponse response)
			{
				if (response == null || response.data == null)
				{
					Debug.LogError("can't retrieve remote holo project: " + holo);
					onMergedFailed.InvokeIfNotNull();
					return;
				}
				// onMerged runs whatever bool the merge reports; only a missing response or
				// missing response data reaches onMergedFailed.
				UploadHoloV3.doMergeLogic(holo, response, delegate(bool a)
				{
					onMerged.InvokeIfNotNull();
				});
			});
		}

		public void onOpenProjectClicked(SimpleUiScreen ui, Project holo) {
		}

		public void OnUploadClicked() {
			TourSyncHelper.startUploadWhenInternetAvailableV2();
		}

		public void showFloorplan(SimpleUiScreen ui, Project holo, SlideContainer slideContainer, Slide currentFloorplanSlide, bool timetravel, double maxTimeTravelIntervalInH) {
			FloorplanManagerV2.Mode mode = timetravel ? FloorplanManagerV2.Mode.timetravel : FloorplanManagerV2.Mode.edit;
			FloorplanManagerV2.instance(true).setMode(mode, maxTimeTravelIntervalInH);

			ui.show(new VelvatroFloorplanHudV3(holo, slideContainer, currentFloorplanSlide));

		}
	}
}
