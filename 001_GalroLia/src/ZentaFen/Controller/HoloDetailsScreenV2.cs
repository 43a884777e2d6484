/*
 * Builds a detail screen for one Project from a prefab and wires its buttons for renaming,
 * sharing, editing, time travel, sheets, upload, download, merge, permission sync and delete.
 * createUi first hides every conditional panel, then picks which ones to show from the
 * controller's edit mode and the project's status and permissions. refreshUi redoes that choice
 * when the lifecycle callback runs or an "Update project status" event arrives for this project.
 * The panel and button fields are filled only in createUi, so refreshUi, activateEditButtons and
 * the click handlers depend on it having run. The Obsolete attribute is set to error, so any code
 * that references this type fails to compile.
 */
using System;
using System.Linq;
using SimpleUi.UI;
using ZentaFen;
using ZentaFen.BusinessLogic;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using UcSimpleUi;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace ZentaFen.Controller {
    using Util = RenraVo.SimpleUi.Util;
    [Obsolete ("Use VELVATROProjectDetailScreen instead", true)]
    public class HoloDetailsScreenV2 : UiScreen {
	/// <summary>
	/// The project this screen shows. Handlers read and change it, and refreshUi ignores events for
	/// any other project.
	/// </summary>
	private Project holo;
	/// <summary>
	/// Shown only while the project needs downloading. It is hidden when its button is clicked, and
	/// refreshUi toggles it.
	/// </summary>
	private GameObject downloadButtPanel;
	private GameObject mergeButtPanel;
	private GameObject uploadButtPanel;
	private GameObject syncButtonPanel;
	private Button editButtonBtn;
	/// <summary>
	/// Looked up from the prefab in createUi. activateEditButtons shows or hides it together with
	/// the edit button.
	/// </summary>
	private GameObject horizontalPanelGridBottom;
	/// <summary>
	/// Holds the open-project button's GameObject. It starts visible only when the controller
	/// disallows editing, and activateEditButtons toggles it only in that mode.
	/// </summary>
	private GameObject openProjectGO;
	/// <summary>
	/// The status label. Both its own event listener and refreshUi write to it.
	/// </summary>
	private Text projectStatusTextGO;

	/// <summary>
	/// The sync-project panel. It is shown when the user lacks write permission or has no active
	/// plan.
	/// </summary>
	private GameObject updatePermissionButtPanel;
	private Button openInBrowserBtn;

	public HoloDetailsScreenV2 (Project holo) {
	    this.holo = holo;
	}
	/// <summary>
	/// Resolved from the IoC container, with the project as argument, on every read. Nothing is
	/// cached here.
	/// </summary>
	private HoloDetailsScreenController controller {
	    get {
		var ctrl = IoC.inject<HoloDetailsScreenController>(holo);
		return ctrl;
	    }
	}

	/// <summary>
	/// Reports the event under this screen's name.
	/// </summary>
	void trackEvent (string eventName) {
	    UcGoogleAnalytics.AnalyticsHelper.TrackScreenEvent(this.getScreenName(), eventName);
	}

	public void createUi (SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
	    // Only logs when the project has no slide container. The screen is built either way.
	    var slideContainerToCheck = TourManager.getSlideContainer(holo);
		if(slideContainerToCheck == null){
			Log.e("holo.getSlideContainer() returned null");
		} else {
			if(!slideContainerToCheck.settings.isParsableProjectVersion()){
		}
		}

	    // Loads the prefab and adds it under target. The resulting link map lets setupButton,
	    // setupText and getTargetComp find controls by name.
	    var rootView = target.aEx_addChild(Util.IO.loadPrefab("HoloDetailsScreenV2", false)).createUiInjectionLinkMap();
	    
		rootView.setupButton("button-back", _ => {
			ui.cancelAndCloseScreen();
		});

		var inputText = rootView.setupInputField("input-project-name", holo.name, null, null);
		// The field stays editable only for users allowed to edit properties.
		inputText.interactable = holo.isCurrentUserAllowedToEditProperties();
		inputText.onEndEdit.AddListener(newText => {
			// Comparing first keeps an unchanged name from marking the project as locally changed.
			// TOUR_STATUS_INIT is shown as "Local changes" and brings back the upload panel on the
			// next refresh.
			if(!newText.Equals(holo.name))
			{
				holo.name = newText;
				holo.setStatus(HoloStatus.TOUR_STATUS_INIT);
			}
		});

		rootView.setupButton("button-edit-name", _ => {
			trackEvent("button-edit-name");
			inputText.Select();
			inputText.ActivateInputField();
		});

		this.editButtonBtn = rootView.setupButton("button-edit-project", _ => {
			OnEditProjClicked(ui);
		});

		var shareBttn = rootView.setupButton("button-share", _ => {
			trackEvent("button-share");
			Util.ShareHelper.shareUrl(holo.getShareUrlForHolo());
		});
		// Sharing is disabled while the project has no valid id.
		shareBttn.interactable = holo.hasValidId();

		this.openInBrowserBtn = rootView.setupButton("button-view-online", _ => {
			trackEvent("button-view-online");
			Util.ShareHelper.openUrl(holo.getShareUrlForHolo(), false);
		});
		openInBrowserBtn.interactable = holo.hasValidId();

		var timeTravelBttn = rootView.setupButton("button-timetravel", _ => {
			trackEvent("button-timetravel");
			OnTimeTravelButtonClicked(ui, f);
		});

		rootView.setupButton("help-button-timetravel", _ => {
			trackEvent("help-bttn-tt");
			TimeTravelInfoScreenHelpIcon.show();
		});

		var siteStreamBttn = rootView.setupButton("button-sitestream", _ => {
			trackEvent("button-sitestream");

			SlideContainer slideContainer = TourManager.getSlideContainer(holo);
			// Only gives feedback. The sheet check comes before the id check, so a project with
			// neither reports the missing sheet.
			if(!hasFloorPlanToShow(slideContainer)) {
				Toast.show("Please add a sheet first!", 16, 1.5f);
				return;
			}

			if(!holo.hasValidId()) {
				Toast.show("Please upload this project first!", 16, 1.5f);
				return;
			}
		});

		rootView.setupButton("help-button-sitestream", _ => {
			trackEvent("help-bttn-sitestream");
		});

		rootView.setupButton("button-add-sheet", _ => {
			trackEvent("add-sheet-bttn");
			OnAddSheetButtonClicked(ui, f);
		});

		rootView.setupButton("help-button-add-sheet", _ => {
			trackEvent("help-bttn-add-sheet");
			showInfo(f, "UcSimpleUi/SimpleUi/Icons/white/questions1", "Click \"Add additional Sheet\" to upload a new Sheet to your project and take images in a new area.");
		});

		this.openProjectGO = rootView.setupButton("button-open-project", _ => {
			trackEvent("open-project-bttn");
			controller.onOpenProjectClicked(ui, holo);
		}).gameObject.aEx_SetActive(!controller.allowEditProject());

		var deleteBttn = rootView.setupButton("button-delete", _ => {
			trackEvent("delete-bttn");
			// Deletion is refused while uploading. A running download is cancelled before the
			// local files are removed, and then the screen closes with save.
			if(!holo.isStatusUploading()) {
			    DialogBoxOverlayV2.show("Delete Project", "Do you want to delete this project from your phone? It will still be available online.", "DELETE", () => {
				if(holo.isStatusDownloading()) {
				    HoloUploadHelper.instance(false).cancelDownloadQueue(holo, true);
				}

				ProjectStatusManager.deleteHoloFromDevice(holo);

				ui.saveAndCloseScreen();
			    });
			}
			else {
			    TransparentOverlay.showOverlay((o_ui, o_f, vP) => vP.aEx_addChild(o_f.newTextCaption("Project is busy, can't delete project right now. \nTry again later...")), true, true);
			}
		});

		GameObject vWarning = rootView.getTargetComp<GameObject>("warningTextParent");
		// setWarningText also shows the panel, so it is hidden again right away. The
		// blocked-by-server text stays in place for the branch at 253, which shows the panel
		// without setting text.
		setWarningText(vWarning, ProjectDetails.BLOCKED_BY_SERVER);
		vWarning.aEx_SetActive(false);

		rootView.setupInputField("input-description", holo.description, null, newText => {
			// The permission check sits inside the callback, because this field's interactable
			// flag is never set.
			if(!newText.Equals(holo.description) && holo.isCurrentUserAllowedToEditProperties()) {
				holo.description = newText;
				holo.setStatus(HoloStatus.TOUR_STATUS_INIT);
			}
		});

		projectStatusTextGO = rootView.setupText("text-status", getTextToShow(holo.status));
		// Registered on the label itself and filtered to this project. The lifecycle callback
		// registers a second listener for the same event on target.
		EventBus.AddEventListener(projectStatusTextGO, "Update project status", (Project eventProj, string statusMsg) => {
			if(eventProj.Equals(holo)) {
			    projectStatusTextGO.text = statusMsg;
			}
		});

		rootView.setupText("text-created-at", holo.getCreatedAtDate());
		rootView.setupText("text-last-modified-at", holo.getModifiedAtDate());

		// The upload, download, merge and permission panels all start hidden. The decision ladder
		// from 237 turns on the ones that apply.
		this.uploadButtPanel = rootView.getTargetComp<GameObject>("uploadBtnPanel").aEx_SetActive(false);

		rootView.setupButton("help-button-upload-project", _ => {
			trackEvent("help-upload-bttn");
			var msg = "This project will be enqueued for upload. \nAt the moment it is only possible to upload one project at the same time.";
			msg += " \nProject status will change to Uploading as soon as the upload process for this project starts";
			showInfo(f, "UcHoloplayer/Icons/white/ic_cloud_upload_white", msg);
		});

		rootView.setupButton("button-upload-project", _ => {
			trackEvent("upload-bttn");
			// The upload is delegated with the controller's handler and a callback that hides the
			// upload panel.
			ProjectDetails.OnUploadClicked(holo, false, controller.OnUploadClicked, () => uploadButtPanel.aEx_SetActive(false));
		});

		this.downloadButtPanel = rootView.getTargetComp<GameObject>("downloadBtnPanel").aEx_SetActive(false);
		rootView.setupButton("button-download-project", _ => {
			trackEvent("download-bttn");
		    // Hiding the panel first prevents a second click from starting another sync. The sync
		    // is layout-only when the controller enables that mode.
		    this.downloadButtPanel.aEx_SetActive(false);
		    this.holo.syncProjectAndAssets(controller.isDownloadLayoutOnlyEnabled());
		    controller.AddEventListenerOnDownloadClicked(this.holo);
		});

		rootView.setupButton("help-button-download-project", _ => {
			trackEvent("help-download-bttn");
			// Divides by 1000 and truncates. For example, a totalSize of 2,500,000 is reported as
			// about 2500 MB, and anything under 1000 as 0.
			var downloadSize = (int) (holo.totalSize / 1000);
			var msg = "Downloading this ZenteRio project: <b>" + holo.name + "</b>, will use about " + downloadSize + " MB of storage on this device.";
			showInfo(f, "UcHoloplayer/Icons/yellow/ic_cloud_download", msg);
		});

		this.mergeButtPanel = rootView.getTargetComp<GameObject>("mergeBtnPanel").aEx_SetActive(false);

		rootView.setupButton("help-button-merge-project", _ => {
			trackEvent("help-merge-bttn");
			var msg = "Can't upload project. \nThis project has online changes! \nPlease merge all conflicts first, before you can upload this project";
			showInfo(f, "UcSimpleUi/SimpleUi/Icons/white/ic_compare_arrows_white", msg);
		});

		rootView.setupButton("button-merge-project", _ => {
			trackEvent("merge-bttn");
			OnMergeClicked();
		});

		this.updatePermissionButtPanel = rootView.getTargetComp<GameObject>("updatePermissionButtPanel").aEx_SetActive(false);
		rootView.setupButton("help-button-sync-project", _ => {
			trackEvent("help-sync-bttn");
			var msg = "SYNC PROJECT to refresh your access permissions and contact " + UcHoloplayer.Constants.supportEmail + " if you need further assistance.";
			showInfo(f, "UcHoloplayer/Icons/yellow/ic_cloud_download", msg);
		});

		rootView.setupButton("button-sync-project", _ => {
			trackEvent("sync-bttn");
			// Hides the panel, then refreshes the whole UI once the permission update reports
			// back.
			updatePermissionButtPanel.aEx_SetActive(false);
			ProjectDetails.updateHoloPermission(holo, () => {
				refreshUi(f, holo, null, vWarning, openInBrowserBtn);
			});
		});

		horizontalPanelGridBottom = rootView.getTargetComp<GameObject>("horizontalPanelGridBottom");
		// The first matching branch wins. In edit mode a missing plan is checked first, then
		// missing write permission, then server blocking, then the status. In view mode only the
		// download and open-project cases apply.
		if(controller.allowEditProject()) {
		    if(holo.isNotEditableForCurrentUser()) {
			setWarningText(vWarning, ZentaFen.BusinessLogic.ProjectDetails.NO_ACTIVE_PLAN_TEXT);
			vWarning.aEx_SetActive(true);

			// A project without a valid id gets the warning but no sync button.
			if(holo.hasValidId()) {
			    updatePermissionButtPanel.aEx_SetActive(true);
			}

		    }
		    else if(!holo.hasWritePermission()) {
			setWarningText(vWarning, ZentaFen.BusinessLogic.ProjectDetails.READ_PERMISSION_TEXT);
			vWarning.aEx_SetActive(true);
			updatePermissionButtPanel.aEx_SetActive(true);
		    }
		    else if(holo.isContentBlockedByBackend()) {
			// Shows the preloaded blocked-by-server text and marks the project with a download
			// error.
			vWarning.aEx_SetActive(true);
			holo.setStatusToDownloadError(ProjectDetails.BLOCKED_BY_SERVER);
		    }
		    else if(holo.isStatusEditable()) {
			if(holo.isStatusSynced()) {
			    // A synced project is synced again. The UI refreshes on success and the screen
			    // closes on failure.
			    ProjectDetails.syncProject(holo, () => refreshUi(f, holo, null, vWarning, openInBrowserBtn), () => ui.cancelAndCloseScreen());
			}
			else {
			    activateEditButtons(true);
			    this.uploadButtPanel.aEx_SetActive(true);
			}
		    }
		    else if(holo.isStatusPendingMerge()) {
			this.mergeButtPanel.aEx_SetActive(true);
			this.uploadButtPanel.aEx_SetActive(false);
		    }
		    else if(holo.isStatusUploadErr()) {
			this.uploadButtPanel.aEx_SetActive(true);
		    }
		} else if(holo.isStatusNeedToDownload()) {
		    this.downloadButtPanel.aEx_SetActive(true);
		} else if(holo.isStatusSynced()) {
		    this.openProjectGO.aEx_SetActive(true);
		}

	    rootView.setupButton("button-open-folder", _ => {
			Util.ShareHelper.openFile(holo.getProjectFolder());
	    }).gameObject
			.aEx_SetActive(SystemHelper.isRunningInUnityEditor() || !controller.allowEditProject());

		// Refreshes from the current project state with no message and resets the name field to
		// the stored name.
		target.AddComponent<LifecycleListener>().setup(() => {
			refreshUi(f, holo, null, vWarning, openInBrowserBtn);

		    if(inputText != null) {
			inputText.text = holo.name;
		    }

		    // Removing before adding keeps repeated callbacks from stacking duplicate listeners on
		    // target.
		    EventBus.RemoveEventListener(target, "Update project status");
		    EventBus.AddEventListener(target, "Update project status", (Project eventProj, string message) => {
			    refreshUi(f, eventProj, message, vWarning, openInBrowserBtn);
			});
			// A project still waiting for upload is handed back to the status manager.
			if(holo.status.Equals(HoloStatus.PENDING_UPLOAD)){
				ProjectStatusManager.setProjToPendingUpload(holo);
			}
		});

		target.AddComponent<OnCancelListener>().onCancel = () =>
		{
		    // The project JSON is written only when the project folder exists on disk.
		    if(FileXExtensions.isNotNullAndExists(holo.getProjectFolder()))
		    {
			holo.updateJson();
		    }

		    return true;
		};

		horizontalPanelGridBottom = rootView.getTargetComp<GameObject>("horizontalPanelGridBottom");
	    }

	    /// <summary>
	    /// Does nothing for other projects. The download and merge panels follow the status
	    /// directly, and the upload panel follows activateUploadButtonIfNeeded.
	    /// </summary>
	    void refreshUi (SimpleUiFactory f, Project eventProj, string message, GameObject vWarning, Button openInBrowserGO) {
		if(eventProj.Equals(holo)) {
		    // Optimize UI for certain states any way
		    downloadButtPanel.aEx_SetActive(eventProj.isStatusNeedToDownload());
		    mergeButtPanel.aEx_SetActive(eventProj.isStatusPendingMerge());

		    activateUploadButtonIfNeeded(eventProj);
			
		    // The warning starts hidden on each refresh. Only the no-write-permission branch and
		    // the upload-error-with-message branch show it again.
		    vWarning.aEx_SetActive(false);
		    if (!holo.hasWritePermission())
		    {
			setWarningText(vWarning, ZentaFen.BusinessLogic.ProjectDetails.READ_PERMISSION_TEXT);
			updatePermissionButtPanel.aEx_SetActive(true);
		    }
		    else if(eventProj.isStatusUploading()
			    || eventProj.isStatusDownloading()
			    || eventProj.isStatusMerging()) {
			activateEditButtons(false);
		    }
		    else {
			// For example, an UPLOAD_FAILURE whose message differs from the project's subtext
			// displays that message.
			var statusText = getTextToShow(eventProj.status, message);
			if(eventProj.isStatusSynced()) {
			    if(holo.hasValidId()) {
				openInBrowserGO.interactable = true;
			    }
			    else
			    {
				Log.e("Project status is synced, but it has no valid id");
			    }

				if(controller.allowEditProject())
			    {
				activateEditButtons(true);
			    }
			}
			else if(eventProj.isStatusUploadErr())
			{
				// A null message, as from the lifecycle callback, leaves the warning hidden and
				// the edit buttons unchanged.
				if(!message.isNullOrEmpty()) 
				{
					setWarningText(vWarning, statusText);
					if(controller.allowEditProject()) 
					{
						activateEditButtons(true);
					}
				}
			}
			projectStatusTextGO.text = statusText;
		    }
		}
	    }

		/// <summary>
		/// Hides the upload panel for synced, in-progress, download-needed and merge-related
		/// statuses. Any other status, such as TOUR_STATUS_INIT after a rename, shows it.
		/// </summary>
		void activateUploadButtonIfNeeded(Project eventProj)
		{
			if(eventProj.isStatusSynced()
			   || eventProj.isStatusUploading()
			   || eventProj.isStatusNeedToDownload()
			   || eventProj.isStatusDownloading()
			   || eventProj.isStatusMerging()
			   || eventProj.isStatusPendingMerge()) 
			   {
				uploadButtPanel.aEx_SetActive(false);
		    }
		    else 
		    {
				uploadButtPanel.aEx_SetActive(true);
		    }
		}

	    /// <summary>
	    /// Also activates the panel. A caller that wants it hidden must deactivate it afterwards,
	    /// as createUi does.
	    /// </summary>
	    static void setWarningText (GameObject vWarning, string textToShow) {
		Text t = vWarning.GetComponentInChildren<Text>();
		t.text = textToShow;
		vWarning.aEx_SetActive(true);
	    }

	    /// <summary>
	    /// The three download-related statuses share one prompt. For example, PENDING_UPLOAD with a
	    /// null message falls back to the project's subtext.
	    /// </summary>
	    string getTextToShow (HoloStatus status, string message = null) {
		switch(status) {
		case HoloStatus.HasOnlineChanges:
		case HoloStatus.IsNotFullyDownloaded:
		case HoloStatus.PendingDownload:
		    return "Click DOWNLOAD PROJECT to download project";
		case HoloStatus.UPLOAD_FAILURE:
				if(!message.isNullOrEmpty() && !(message.Equals(this.holo.getSubtext()))){
					return message;
				} else {
					return "Please click UPLOAD PROJECT to start uploading project";
				}
		    
		    case HoloStatus.PENDING_UPLOAD:
			return message.isNullOrEmpty() ? this.holo.getSubtext() : message;
		case HoloStatus.TOUR_STATUS_INIT:
		    return "Local changes";
		default:
		    return this.holo.getSubtext();
		}
	    }

	    void OnMergeClicked () {
		// The status is set to Merging before the request. On failure it reverts to PendingMerge
		// and the merge panel comes back, while success only re-enables editing.
		holo.setStatus(HoloStatus.Merging);
		mergeButtPanel.aEx_SetActive(false);
		controller.OnMergeClicked(holo, () => {
		    if(controller.allowEditProject()) {
			activateEditButtons(true);
		    }

		}, () => {
		    Toast.show("Can't connect to server, please try again later...", 16, 1.5f);
		    holo.setStatus(HoloStatus.PendingMerge);
		    mergeButtPanel.aEx_SetActive(true);
		}

		);
	    }

	    /// <summary>
	    /// Opens an overlay with an accent-tinted icon, the text, and an OK button that clears the
	    /// overlay's history.
	    /// </summary>
	    static void showInfo (SimpleUiFactory f, string iconPath, string infoText) {
		TransparentOverlay.showOverlay((o_ui, o_f, o_target) => {
			var vPanel = o_target.aEx_addChild(f.newVerticalPanel(48));
			var iconImg = vPanel.aEx_addChild(f.newImage(iconPath, 0.2f));
			Image image = iconImg.GetComponent<Image>();
			image.color = f.usedColors.colorAccent;
			vPanel.aEx_addChild(f.newText(infoText));
			vPanel.aEx_addChild(o_f.newButton("OK", 1f, a => {
				o_ui.clearHistory();
			}));
		}, false, true);
	    }

	    /// <summary>
	    /// The edit button and the bottom panel always follow the flag. The open-project button
	    /// follows it only when editing is not allowed.
	    /// </summary>
	    private void activateEditButtons (bool activate) {
			editButtonBtn.interactable = activate;
			horizontalPanelGridBottom.aEx_SetActive(activate);
		if(!controller.allowEditProject()) {
		    openProjectGO.aEx_SetActive(activate);
		}
	    }

		private void OnAddSheetButtonClicked(SimpleUiScreen ui, SimpleUiFactory f)
		{
			// Only editable statuses may add sheets. Anything else logs and shows a toast.
			if(!holo.isStatusEditable())
			{
			    Log.e("OnAddSheetButtonClicked for project: " + holo + ", status: " + holo.status);
			    Toast.show(ProjectDetails.NOT_ALLOWED_TO_EDIT, 16, 4f);
			    return;
			}

			var currentUser = UserManager.Instance.loggedInUser;
			// A null user is treated as allowed. A user without multi-sheet rights gets the
			// upgrade dialog instead.
			if(currentUser == null || currentUser.multiFloorplanAllowed(holo))
			{
			    controller.enableLogoutSettingsIfNeeded();

    			var slideContainer = TourManager.getSlideContainer(holo);
				controller.OnAddSheetButtonClicked(ui, holo, slideContainer);
			}
			else 
			{
			    ShowMultiSheetUpgradeDialogBox(holo.name, ui, f);
			}
		}

		/// <summary>
		/// Confirming opens the pricing page.
		/// </summary>
		private static void ShowMultiSheetUpgradeDialogBox(string projName, SimpleUiScreen holoDetailsUI, SimpleUiFactory f)
		{
			DialogBoxOverlayV2.show("Feature not allowed", "It seems like your current account doesn't allow you to use Multi Sheets feature. You need either a Real-Estate Plan or a Construction Plan to be able to use Multi Sheets feature",
				"UPGRADE NOW", () => ShareHelper.openUrl(Constants.pricingPageUrl, true));
		}

		private void OnTimeTravelButtonClicked(SimpleUiScreen ui, SimpleUiFactory f)
		{
			if(!holo.isStatusEditable())
			{
			    Log.e("OnTimeTravelButtonClicked for project: " + holo + ", status: " + holo.status);
			    Toast.show(ProjectDetails.NOT_ALLOWED_TO_EDIT, 16, 4f);
			    return;
			}

			var currentUser = UserManager.Instance.loggedInUser;
			// A null user is treated as allowed, the same as for adding sheets.
			if(currentUser == null || currentUser.timetravelAllowed(holo))
			{
			    controller.enableLogoutSettingsIfNeeded();
			    continueTimeTravel(ui, f);
			}
			else 
			{
			    ProjectDetails.showTimeTravelUpgradeDialogBox(holo.name, ui);
			}
		}

		private void continueTimeTravel(SimpleUiScreen ui, SimpleUiFactory f)
		{
			var slideContainer = TourManager.getSlideContainer(holo);
		    // A container that exists but has no slides is sent to the edit flow instead of time
		    // travel.
		    if(slideContainer != null && slideContainer.slides.isNullOrEmpty())
		    {
				OnEditProjClicked(ui);
				return;
		    }
			
			if(hasFloorPlanToShow(slideContainer)) 
			{
				// Time travel always starts on the first floor plan slide.
				ProjectDetails.showFloorplanInTimetravelMode(ui, holo, slideContainer, slideContainer.getFloorplanSlides().First());
			}
			else 
			{
				showWarningNoSheet();
			}
		}

		void OnEditProjClicked(SimpleUiScreen ui)
		{
			if(!holo.isStatusEditable()){
			    Log.e("OnEditClicked for project: " + holo + ", status: " + holo.status);
			    Toast.show(ProjectDetails.NOT_ALLOWED_TO_EDIT, 16, 4f);
			    return;
			}

			var slideContainer = TourManager.getSlideContainer(holo);
			if(hasFloorPlanToShow(slideContainer)) {
				// A project still pending upload is reset to local changes before editing starts.
				if(holo.isStatusPendingUpload()) {
					holo.setStatus(HoloStatus.TOUR_STATUS_INIT);
				}
				// Opens the first floor plan slide.
				controller.showFloorplan(ui, holo, slideContainer, slideContainer.getFloorplanSlides().First(), false, 0);
			}
			else 
			{
				showWarningNoSheet();
			}
		}

		bool hasFloorPlanToShow(SlideContainer slideContainer)
		{
			// A null container counts as having no floor plan.
			return slideContainer != null && !slideContainer.getFloorplanSlides().isNullOrEmpty();
		}

		private static void showWarningNoSheet()
		{ 
			TransparentOverlay.showOverlay((o_ui, o_f, o_target) => o_target.aEx_addChild(o_f.newTextCaption("This project doesn't have a sheet. Please choose ADD SHEET to add a sheet and edit the project.")), true, true);
		}
	}
}
