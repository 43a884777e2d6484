/*
 * Supplies the ProjectMainListEvents callbacks for the project main list: header icons, footer
 * buttons, navigation on item click, and the enable and disable hooks. On enable, it re-registers
 * the OnChooseFloorplan listener, schedules a web sync for when internet is available, and closes
 * any leftover camera connection. On disable, it removes that listener and schedules the sync
 * again. Downloads pass through filterAccessToOnlineProjects, which keeps writable projects, and
 * OnDownloadProjectClicked, which either applies the saved layout-only choice or first asks
 * through a dialog. The class is obsolete with error, so referencing it fails to compile.
 */
using UnityEngine;
using UnityEngine.UI;
using RenraVo.SimpleUi;
using ZentaFen.Controller;
using RenraVo.SimpleUi.Util;
using System.Collections.Generic;
using System.Linq;
using UcHoloplayer.DataModel;
using UnityEngine.Events;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.UI.ListUi;
using System;
using JalmeRia;
using GalroLia.Osc;
using Object = UnityEngine.Object;

using GalroLia.UI;

namespace GalroLia
{
	[Obsolete("moved to ProjectMainListV2, no interface needed", true)]
	class JobWalkMainListEvents : ProjectMainListEvents
	{
		/// <summary>
		/// Settings is added before refresh, so it comes first in the header. The refresh handler
		/// captures listIsEmpty when the header is built and does not re-read it on each click.
		/// </summary>
		public bool ConfigureHeader(SimpleUiScreen ui, SimpleUiFactory f, GameObject headerActionBar, bool listIsEmpty)
		{
			headerActionBar.aEx_addChild(settingsIconGO(ui, f));
			headerActionBar.aEx_addChild(refreshIconGO(f, listIsEmpty));

			return true;
		}
		private GameObject refreshIconGO(SimpleUiFactory f, bool listIsEmpty)
		{
			return f.newIcon("UcSimpleUi/SimpleUi/Icons/white/toolbar/update26", a =>
			{
				UcGoogleAnalytics
					.AnalyticsHelper
					.TrackScreenEvent (
						"JobListUI",
						"reload tours",
						String.Empty, -1
					);
				//only sync if there is at least one tour in project list
				//if there are temporary errors in API it might cause the actionbar to flicker
				if (!listIsEmpty) 
				{
					SyncProjectListLogic.syncToursWithWebV2();
					TourSyncHelper.startUploadWhenInternetAvailableV2();	
				}
			});
		}
		private GameObject settingsIconGO(SimpleUiScreen ui, SimpleUiFactory f)
		{
			return f.newIcon("UcSimpleUi/SimpleUi/Icons/white/toolbar/user168", a =>
			{
				ui.show(JWSettingsScreenV2.newSettingsUiScreen());
			});
		}
		public bool NextScreenToShowOnItemClicked(SimpleUiScreen ui, Project project)
		{
			return ui.show(new HoloDetailsScreenV2(project));
		}
		/// <summary>
		/// The sync is scheduled on disable as well, so hiding the list also leads to a sync once
		/// internet is available.
		/// </summary>
		public bool OnDisableMainList(GameObject mainListGO, System.Action OnSyncToursWithWebDone)
		{
			EventBus.RemoveEventListener (mainListGO, "OnChooseFloorplan");
			triggerTourSyncAsSoonAsInetIsReady (OnSyncToursWithWebDone);
			return true;
		}
		public bool OnEnableMainList(SimpleUiScreen ui, GameObject mainListGO, System.Action OnSyncToursWithWebDone)
		{
			// Removing every OnChooseFloorplan listener first, not just this GameObject's, leaves
			// exactly one handler for the event, even if an earlier list never ran
			// OnDisableMainList.
			EventBus.RemoveAllEventListenersForEvent ("OnChooseFloorplan");
			EventBus.AddEventListener<string> (mainListGO, "OnChooseFloorplan", (string intentData) => 
			{
				OnChooseFloorplan(intentData, ui);
			});
			triggerTourSyncAsSoonAsInetIsReady (OnSyncToursWithWebDone);
			//if a user sucessfully connected camera he might go back to the list with the phone button (he skipped SettingsUI),
			//this would leave the cam connection open in the background.
			//double check if thats the case and close the connection if needed.
			Cam360Manager.destroyInstance (Cam360Manager.getConnection ());
			return true;
		}
		private static bool triggerTourSyncAsSoonAsInetIsReady(System.Action OnSyncToursWithWebDone)
		{
			// In edit mode nothing is scheduled and false is returned. Both callers here ignore
			// the result.
			if(SystemHelper.isExecutingScriptInEditMode ())
				return false;
			
			// The WiFi-only upload setting and a 2 second waitingFinishedTimeout are passed on.
			// When the callback fires, the web sync starts first, and OnSyncToursWithWebDone runs
			// as the upload's completion callback, with InvokeIfNotNull guarding against null.
			InternetConnectionHelper.waitForInternet(()=>
				{
					SyncProjectListLogic.syncToursWithWebV2();
					
					TourSyncHelper.startUploadWhenInternetAvailableV2(()=>
					{
						OnSyncToursWithWebDone.InvokeIfNotNull();
					});
				}, 
				JobWalkSettings.getUploadSettingsWiFiOnlyEnabled (), 
				waitingFinishedTimeout: 2f
			);
			return true;
		}

		private void OnChooseFloorplan(string intentData, SimpleUiScreen ui)
		{
			// The event's string payload is used as the path of the floorplan file handed to the
			// chooser wizard.
			var filePath = new FileX (intentData, true);

			var PDFChooserWizard = new ChooseFloorplanUIV2();
			PDFChooserWizard.chooseFloorplan (filePath, ui);
		}
		public bool OnProjectListEmpty(SimpleUiScreen ui)
		{
			// An empty list resets the HDR info screen flag before showing the create-tour info
			// screen. The return value is whatever ui.show reports.
			JobWalkSettings.setHDRInfoscreenShown(false);
			return ui.show(new CreateTourInfoUIV2());
		}
		public bool forceDownloadAllAssets ()
		{
			return false;
		}
		public bool fillFooterUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject footer, RenraVo.SimpleUi.UI.ListUi.CrudListFactory.CrudListConfig config)
		{
			footer.aEx_addChild
			(
				config.newIconButtonWithText(f,
					"UcSimpleUi/SimpleUi/Icons/white/ic_phone_iphone_white",
					"Projects On Device"
				,a =>
				{

				})
			);
			footer.aEx_addChild
			(
				config.newIconButtonWithText(f,
					"UcSimpleUi/SimpleUi/Icons/white/ic_add_circle_white",
					"New Project",a =>
					{
						// The memory warning check runs before the floorplan chooser opens.
						MemoryWarningUI.showMemoryWarningIfNeeded();
						ui.show(new ChooseFloorplanUIV2());
					})
			);
			return true;
		}

		/*Only allow tours with edit permission to be downloaded to jobwalk,
		 * since read-only ones (purchased from ZenteRioStore) can't be edited
		 */		
		public List<Pair<Project, bool>> filterAccessToOnlineProjects (List<Pair<Project, bool>> onlineProjects)
		{
			// A new list is built, so the caller's list is left unchanged, and an empty input
			// yields an empty list.
			var filteredOnlineProject = new List<Pair<Project, bool>> ();
			onlineProjects.ForEach (p => {
				if (p.first.hasWritePermission())
				{
					filteredOnlineProject.Add(p);
				}
			});
			return filteredOnlineProject;
		}

		public void OnDownloadProjectClicked(SimpleUiScreen ui,IEnumerable<Pair<CheckListItem,bool>> selectedItems, Action<List<Project>, bool> onSelected)
		{
			var totalSize = 0;
			// The cast applies before the division, so integer division truncates each size:
			// 2500000 becomes 2500 and 999 becomes 0.
			selectedItems.ForEach (p => totalSize += (int)p.first.project.totalSize / 1000);
			//in case some tour has an estimatedSize = 0, downloading would stuck because 0 would be considered as "should_not_work" state
			if (totalSize == 0) {
				totalSize = 1;
			}
			var  message = "Start download of " + selectedItems.Count() + " project(s)";

			// Once the choice has been saved, the stored layout-only setting is used without a
			// dialog. Otherwise the dialog's answer is stored with enableDownloadLayoutOnly before
			// onSelected runs.
			if(JobWalkSettings.isDownloadLayoutOnlyEnabledAlreadyShown())
			{
				// onSelected runs only when saveAndCloseScreen returns true, so if closing is
				// refused, nothing is downloaded.
				if (ui.saveAndCloseScreen())
				{
					var projects = selectedItems.Map (i => i.first.project).ToList ();
					onSelected.Invoke(projects, JobWalkSettings.isDownloadLayoutOnlyEnabled());
				}
			} else {
				ShowDownloadWarningDialogBox(message, (downloadLayoutOnlyDB) =>
				{
					if (ui.saveAndCloseScreen())
					{
						var projects = selectedItems.Map (i => i.first.project).ToList ();
						JobWalkSettings.enableDownloadLayoutOnly(downloadLayoutOnlyDB);
						onSelected.Invoke(projects, JobWalkSettings.isDownloadLayoutOnlyEnabled());
					}
				});
			}
		}
			
		/// <summary>
		/// Shows an overlay with two download buttons. Each one closes the overlay and passes false
		/// (full project) or true (layout only) to onDownloadClicked, while CANCEL closes it
		/// without calling back. The save checkbox writes the already-shown flag on every toggle,
		/// whichever button is pressed afterwards.
		/// </summary>
		private static void ShowDownloadWarningDialogBox(string warningText, Action<bool> onDownloadClicked)
		{
			DialogBoxOverlay.showOverlay (
				(dbUi, f, verticalPanel) => {

					var dialogBox = verticalPanel.aEx_addChild(f.newVerticalPanel(padding: 16, spacing: 8));

					dialogBox.aEx_addChild(f.newTextCaption(
						warningText, alignment: TextAnchor.MiddleCenter
					));

					// Row 1: Button "Download full project" + Button "More Info"
					var horizontalPanel1 = f.newHorizontalPanel(padding: 16, spacing: 16, alignment: TextAnchor.MiddleCenter);
					var downloadFullSizeButton = f.newButton("Download full project", 1f, f.usedColors.colorAccent, command: a =>
					{
						dbUi.saveAndCloseScreen();
						onDownloadClicked.InvokeIfNotNull(false);
					});
					var fullSizeInfoTextValue = "This includes all the content in your ZenteRio Project";
					var moreInfoTextForFullSize = getMoreInfoGO(f, fullSizeInfoTextValue);

					horizontalPanel1.aEx_addChild(downloadFullSizeButton);
					horizontalPanel1.aEx_addChild(moreInfoTextForFullSize);
					// End Row 1
					
					// Row 2: Button "Download layout only" + Button "More Info"
					var horizontalPanel2 = f.newHorizontalPanel(padding: 16, spacing: 16, alignment: TextAnchor.MiddleCenter);
					var downloadLayoutOnlyButton = f.newButton("Download project layout", 1f, f.usedColors.colorAccent, command: a =>
					{
						dbUi.saveAndCloseScreen();
						onDownloadClicked.InvokeIfNotNull(true);
					});
					var layoutOnlyInfoTextValue = "This includes only the sheets and location marks on your ZenteRio Project";
					var moreInfoTextForLayoutOnly = getMoreInfoGO(f, layoutOnlyInfoTextValue);
					horizontalPanel2.aEx_addChild(downloadLayoutOnlyButton);
					horizontalPanel2.aEx_addChild(moreInfoTextForLayoutOnly);
					// End Row 2
					
					dialogBox.aEx_addChild(horizontalPanel1);
					dialogBox.aEx_addChild(horizontalPanel2);

					var hp1 = f.newHorizontalPanel(padding: 16, spacing: 16, alignment: TextAnchor.MiddleCenter);
					hp1.aEx_addChild(f.newCheckbox(
						"Save this setting.\nYou can change it later in the settings screen.",
						false, newValue => {
							JobWalkSettings.setIsDownloadLayoutOnlyEnabledAlreadyShown (newValue);
							return true;
						}));
					dialogBox.aEx_addChild (hp1);
					var closeButton = f.newBorderlessButton
					(
						"CANCEL",
						relativeWidth : 0.3f,
						command: a => { dbUi.cancelAndCloseScreen(); }
					);

					var closeButtonText = closeButton.GetComponentInChildren<Text> ();
					closeButtonText.alignment = TextAnchor.MiddleRight;

					var rowViewCloseButton = f.newHorizontalPanel(alignment: TextAnchor.MiddleCenter);

					// The 0.7 placeholder and the 0.3-wide button fill the row and push CANCEL to
					// the right edge, and its text is right-aligned to match.
					rowViewCloseButton.aEx_addChild(f.newPlaceholder(0.7f));
					rowViewCloseButton.aEx_addChild(closeButton);

					dialogBox.aEx_addChild(rowViewCloseButton);
				});
		}

		private static GameObject getMoreInfoGO(SimpleUiFactory f, string infoText)
		{
			// Tapping the help icon opens a transparent overlay that shows infoText centered in
			// white.
			return f.newImage(imagePath: "UcSimpleUi/SimpleUi/Icons/white/ic_help_white", relativeWidth : 0.12f, command:
				a => {  TransparentOverlay.showOverlay(
					(o_ui, o_f, o_target) => {
						o_target.aEx_addChild(f.newTextCaption(infoText,
							Color.white,
							-1,
							TextAnchor.MiddleCenter));
					}, true, true, 200);  });
		}
	}
}
