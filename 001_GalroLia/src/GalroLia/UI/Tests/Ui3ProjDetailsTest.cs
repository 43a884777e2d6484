/*
 * Builds a test screen for the project detail view. createUi registers controller and user-manager
 * singletons, clones a test project asynchronously and downloads its assets. Only after both
 * callbacks finish does it add a button that opens VelvatroProjDetailScreenV3 for that project.
 * The nested TestController is another HoloDetailsScreenController implementation, and createUi
 * registers JWHoloDetailsScreenController rather than it.
 */
using System;
using RenraVo.SimpleUi;
using UnityEngine;
using UcHoloplayer;
using ZentaFen;
using ZentaFen.Controller;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;

namespace GalroLia.UI.Tests
{
	public class Ui3ProjDetailsTest : MonoBehaviour, UiScreen
	{
		/// <summary>
		/// allowEditProject here always returns true, and onOpenProjectClicked,
		/// showSiteStreamInfoScreen and startSiteStreamDiscovery do nothing.
		/// </summary>
		private class TestController : HoloDetailsScreenController
		{
			public void AddEventListenerOnDownloadClicked(UcHoloplayer.DataModel.Project holo)
			{
				// The listener is attached only when the WiFi-only setting is on. When the
				// connection switches to mobile data, it cancels the project's download queue and
				// marks the project with a download error.
				if (JobWalkSettings.getUploadSettingsWiFiOnlyEnabled())
				{
					HoloUploadHelper.addEventListenerOnInetChangedOnDataMode(holo, delegate
					{
						HoloUploadHelper.instance(false).cancelDownloadQueue(holo, false);
						holo.setStatusToDownloadError("Download cancelled.\nVELVATRO is using mobile carrier network.\nPlease connect to internet via WiFi or disable \"Upload/Download via WiFi only\" in VELVATRO's settings.");
					});
				}
			}

			public bool allowEditProject()
			{
				return true;
			}

			public void enableLogoutSettingsIfNeeded()
			{
				// The setting is written only when logout is currently disabled.
				if (!JobWalkSettings.getLogoutEnabled())
				{
					JobWalkSettings.setLogoutEnabled(true);
				}
			}

			public bool isDownloadLayoutOnlyEnabled()
			{
				return JobWalkSettings.isDownloadLayoutOnlyEnabled();
			}

			public void OnAddSheetButtonClicked(SimpleUiScreen ui, UcHoloplayer.DataModel.Project holo, SlideContainer slideContainer)
			{
				ui.show(new ChooseFloorplanUIV2(holo, slideContainer));
			}

			public void OnMergeClicked(UcHoloplayer.DataModel.Project holo, Action onMerged, Action onMergedFailed)
			{
				// The project is uploaded first, and the merge runs on the server response. A null
				// response or null data logs an error, calls onMergedFailed and skips the merge.
				HoloUploadLogicV2.uploadHoloProject(holo, delegate(HoloResponse response)
				{
					if (response == null || response.data == null)
					{
						Debug.LogError("can't retrieve remote holo project: " + holo);
						onMergedFailed.InvokeIfNotNull();
						return;
					}
					UploadHoloV3.doMergeLogic(holo, response, delegate(bool a)
					{
						// onMerged is called whatever bool the merge reports.
						onMerged.InvokeIfNotNull();
					});
				});
			}

			public void onOpenProjectClicked(SimpleUiScreen ui, UcHoloplayer.DataModel.Project holo)
			{
			}

			public void OnUploadClicked()
			{
				TourSyncHelper.startUploadWhenInternetAvailableV2();
			}

			public void showFloorplan(SimpleUiScreen ui, UcHoloplayer.DataModel.Project holo, SlideContainer slideContainer, Slide floorplanSlide, bool timetravel, double maxTimetravelInH)
			{
				// Edit mode is set on the floorplan manager before the HUD is shown.
				FloorplanManagerV2.instance(true).setMode(FloorplanManagerV2.Mode.edit, 0.0);
				ui.show(new VelvatroFloorplanHudV3(holo, slideContainer, floorplanSlide));
			}

			public void showSiteStreamInfoScreen(SimpleUiScreen ui)
			{
			}

			public void startSiteStreamDiscovery(SimpleUiScreen ui, GameObject target, UcHoloplayer.DataModel.Project holo, SlideContainer slideContainer)
			{
			}
		}

		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
		{
			// These providers are registered before anything else in createUi, so screens shown
			// later can resolve these types through IoC.
			IoC.registerDefaultSingletonProvider<HoloDetailsScreenController>(Singleton.instance<JWHoloDetailsScreenController>(true));
			IoC.registerDefaultSingletonProvider(Singleton.instance<UserManager>(true));
			GameObject verticalScreen = f.newDefaultVerticalScreen(ui, target, "Ui3ProjDetailsTest MainScreen");
			// The clone is built from "DefaultSlideJson/p3" under the name "Ui3ProjDetailsTest".
			// The button is added only inside the asset-download callback, so it never appears
			// before the project and its assets are ready.
			MockDataV2.cloneTestProjectAsync("Ui3ProjDetailsTest", delegate(UcHoloplayer.DataModel.Project p)
			{
				MockDataV2.downloadProjectAssets(p, true, delegate
				{
					verticalScreen.aEx_addChild(f.newButton("Test VelvatroProjDetailScreenV3", delegate(GameObject a)
					{
						ui.show(new VelvatroProjDetailScreenV3(p), false);
					}), false, false);
				});
			}, "DefaultSlideJson/p3", false);
		}
	}
}
