/*
 * Menu popup for a project on the device: renames it, opens or shares its online link, frees local
 * data, removes it from the device, sends debug info, and in the Unity editor opens its folder.
 * Link actions need a project with a valid id, and removal is refused while an upload is running.
 */
using System;
using System.Linq;
using UnityEngine;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi;
using UnityEngine.UI;
using GalroLia.Algorithms;
using ZentaFen;
using ZentaFen.BusinessLogic;

namespace GalroLia.UI
{
	public class PopupProjListVelvatro : MenuOverlayV2
	{
		private Project holo;
		private SimpleUiScreen mainUiScreen;
		public PopupProjListVelvatro (SimpleUiScreen mainUiScreen, Project proj) : base ("PopupProjListVelvatro")
		{
			holo = proj;
			this.mainUiScreen = mainUiScreen;
		}
		public override void setupUiLinks (SimpleUiScreen ui, SimpleUiFactory f, GameObject target, UiInjectionLinkMap map)
		{
			InputField inputFieldGO = map.setupInputField ("ProjectName-InputField", holo.name);
			// Renaming is possible only if the current user may edit properties; an edit counts
			// only when non-empty and different, and it resets the status to TOUR_STATUS_INIT,
			// which the share button treats as changes not yet uploaded.
			inputFieldGO.interactable = holo.isCurrentUserAllowedToEditProperties ();
			inputFieldGO.onEndEdit.AddListener ((newText) => {
				if (newText != holo.name && !String.IsNullOrEmpty(newText))
				{
					holo.name = newText;
					holo.setStatus (HoloStatus.TOUR_STATUS_INIT);
				}
			});

			map.setupButton ("RenameButton",(a)=>{
				inputFieldGO.Select();
				inputFieldGO.ActivateInputField();
			});
			map.setupButton ("OpenInBrowserButton",(a)=>{
				if(!holo.hasValidId())
				{
					Toast.show("Please upload your project first",16);
					return;
				}
				ShareHelper.openUrl (holo.getShareUrlForHolo ());
				ui.cancelAndCloseScreen ();
			});
			map.setupButton ("ShareButton",(a)=>{
				if(!holo.hasValidId())
				{
					Toast.show("Please upload your project first",16);
					return;
				}
				// With changes not uploaded, sharing waits for the user to confirm in the error
				// dialog; otherwise the link is shared at once and this popup stays open.
				if (holo.status == HoloStatus.TOUR_STATUS_INIT
				        || holo.status == HoloStatus.UPLOAD_FAILURE)
				{
					DialogBoxOverlayV2.showError ("There are local changes that have not been uploaded",
						"Please remember to upload your local changes after you shared the project link!",
						"Share online version",()=>{
							ShareHelper.shareUrl (holo.getShareUrlForHolo ());
							ui.cancelAndCloseScreen ();
						});
				}
				else
				{
					ShareHelper.shareUrl (holo.getShareUrlForHolo ());
				}
			});
			map.setupButton ("ReduceLocalData",(a)=>{
				AlgoCollectAllNotNeededFiles.deleteLocalDataFromProject (holo, () => {
					DialogBoxOverlayV2.showInfo("Storage space freed up", "We successfully cleaned up projects to speed up your device","Close",()=>{
						ui.cancelAndCloseScreen();
					});
				});
			});
			map.setupButton ("RemoveFromDeviceButton", a => {
				if(!holo.isStatusUploading())
				{
					string text = "Are you sure you want to remove this project from your mobile device?\nThe project will still be available online.";
					if (holo.hasUnsyncedChanges ()) {
						text = "Are you sure you want to remove this project from your mobile device? This project has unsynched changes, if removed from device all changes will be lost.\nThe online version will stay available";
					}
					DialogBoxOverlayV2.show ("Delete Project", text, "DELETE", () => {
						// A running download for this project is cancelled before deletion, and
						// the screen below is closed only when it is the project detail screen.
						if (holo.isStatusDownloading()) {
							HoloUploadHelper.instance (false).cancelDownloadQueue (holo, true);
						}
						ProjectStatusManager.deleteHoloFromDevice (holo);
						if(mainUiScreen.getCurrentScreenAs<VelvatroProjDetailScreenV3>() != null)
						{
							mainUiScreen.cancelAndCloseScreen ();
						}
					});
				}
				else
				{
					TransparentOverlay.showOverlay ((db_ui, db_f, vP) => {
						vP.aEx_addChild (db_f.newTextCaption ("Project is busy, can't delete project right now. \nTry again later...", -1,TextAnchor.MiddleCenter,1));
					},true,true,200);
				}
				// Runs right after the dialog or overlay is shown, in both branches; the deletion
				// itself happens later in the dialog's callback.
				ui.cancelAndCloseScreen ();
			});
			map.setupButton ("HelpButton",(a)=>{
				ui.cancelAndCloseScreen ();
				ProjectDetails.sendDebugCode (ui,holo);
			});
			// The folder button is added only when running inside the Unity editor.
			if (SystemHelper.isRunningInUnityEditor ()) {
				//
				// Add open folder button
				//
				GameObject vb = map.getGameObject ("VerticalButtonContainer");
				vb.aEx_addChild (f.newButton ("Open project folder", a => {
					holo.getProjectFolder().openInExternalApp();
				}));
			}
		}
	}
}
