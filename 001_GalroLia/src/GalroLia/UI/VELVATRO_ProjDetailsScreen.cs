/*
 * Shows a project's detail screen from the "VelvatroProjDetailScreenV3" prefab. Texts, buttons and
 * panels are reached by name through a UiInjectionLinkMap built from that prefab. updateUi redraws
 * everything from the project's current state and runs after the first build, after a sync, from
 * the first LifecycleListener callback, and on "Update project status" events for this project.
 * Sheets appear in two lists: one in the container's own order, and a quick-access list sorted
 * newest first. A popup overlay renames a sheet or removes its files that are no longer needed.
 */
using System;
using System.Collections.Generic;
using ZentaFen;
using ZentaFen.BusinessLogic;
using ZentaFen.Controller;
using UcHoloplayer;
using UcHoloplayer.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace GalroLia.UI {

    /// <summary>
    /// Wraps one project. uiLinks and ui are set only in createUi, so updateUi and the helpers
    /// depend on createUi having run first.
    /// </summary>
    public class VelvatroProjDetailScreenV3 : UiScreen {

        private Project holo;
        private SimpleUiScreen ui;
        private UiInjectionLinkMap uiLinks;
        /// <summary>
        /// The controller is resolved through IoC with the project as argument on every access; it
        /// is not cached.
        /// </summary>
        private HoloDetailsScreenController controller { get { return IoC.inject<HoloDetailsScreenController>(holo, true); } }


        public VelvatroProjDetailScreenV3(Project holo) {
            this.holo = holo;
        }


        /// <summary>
        /// The prefab and link map must exist before the first updateUi, since every step there
        /// reads uiLinks.
        /// </summary>
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            this.ui = ui;
            GameObject view = target.aEx_addChild(IO.loadPrefab("VelvatroProjDetailScreenV3"));
            uiLinks = view.createUiInjectionLinkMap();

            updateUi(ui, f);

            // A sync runs only for projects that are both editable and synced. On success the
            // screen redraws; on failure it closes.
            if (holo.isStatusEditable() && holo.isStatusSynced()) {
                ProjectDetails.syncProject(holo, () => updateUi(ui, f), () => ui.cancelAndCloseScreen());
            }

            // Get-or-add keeps a single LifecycleListener on the target. The first callback
            // redraws and re-registers the status listener, and onDisable is the second.
            target.aEx_GetOrAddComponent<LifecycleListener>()
                  .setup(() => {
                              updateUi(ui, f);

                              // Removing the listener before adding it stops repeated callbacks
                              // from stacking duplicates. Only events for this exact project
                              // instance redraw the screen, with the event's message shown as
                              // status.
                              EventBus.RemoveEventListener(target, "Update project status");
                              EventBus.AddEventListener<Project, String>(target, "Update project status", delegate(Project eventProj, String updateMessage) { if (eventProj == holo) { updateUi(ui, f, updateMessage); } });

                              // A project already in PENDING_UPLOAD is passed to
                              // ProjectStatusManager again.
                              if (holo.status.Equals(HoloStatus.PENDING_UPLOAD)) {
                                  ProjectStatusManager.setProjToPendingUpload(holo);
                              }
                          },
                         onDisable
                  );
        }


        /// <summary>
        /// Sheet panels change only when the slide container is loaded and found; otherwise they
        /// keep their last state. All other texts, buttons and panels are set again on every call.
        /// </summary>
        private void updateUi(SimpleUiScreen ui, SimpleUiFactory f, String statusUpdateMessage = null) {
            if (holo.isSlideContainerLoaded()) {
                SlideContainer sContainer = TourManager.getSlideContainer(holo);
                if (sContainer != null) {
                    // Null or empty floorplan slides show the NoSheet placeholder and hide both
                    // sheet wrappers.
                    if (sContainer.getFloorplanSlides().isNullOrEmpty()) {
                        showNoSheetText(true);
                    } else {
                        showNoSheetText(false);
                        setupSheetLists(ui, f, sContainer);
                    }
                }
            }

            uiLinks.setupText("text-project-name", holo.name);

            uiLinks.setupButton("button-back", delegate { ui.cancelAndCloseScreen(); });

            // A synced project only gets a toast. Otherwise the project moves to the top of the
            // list and the upload goes through ProjectDetails with the Wi-Fi-only setting and the
            // controller's upload handler.
            uiLinks.setupButton("button-upload", delegate {
                if (holo.isStatusSynced()) {
                    Toast.show("Project is already synced", 16, 1.5f);
                } else {
                    ProjectStatusManager.moveProjectOnTopOfList(holo);
                    GameObject uiButton = uiLinks.getTargetComp<Button>("button-upload").gameObject;
                    ProjectDetails.OnUploadClicked(holo, JobWalkSettings.getUploadSettingsWiFiOnlyEnabled(), controller.OnUploadClicked, null);
                }
            });

            uiLinks.setupButton("button-menu", delegate {
                // The project menu is refused while the project is uploading or pending upload.
                if (holo.isStatusUploading() || holo.isStatusPendingUpload()) {
                    Toast.show("Project is currently uploading", 16, 1.5f);
                } else {
                    MenuOverlayV2.show(new PopupProjListVelvatro(ui, holo));
                }
            });

            // A null or empty message falls back to the project's default subtext.
            getStatusTextUi().text = (statusUpdateMessage == null || statusUpdateMessage.isNullOrEmpty()) ? holo.getSubtext() : statusUpdateMessage; // if statusUpdateMessage is not null and not empty show update status text, else show default status text
            getStatusTextUi().color = holo.isStatusUploadErr() ? JWConstants.errorColor : f.usedColors.colorContrastToBackground;

            uiLinks.setupText("text-lastEdit", calcStatistics());

            // A modifiedAt of 0 is treated as never modified, so the creation date is shown
            // instead.
            String modified = holo.modifiedAt == 0 ? holo.getCreatedAtDate() : holo.getModifiedAtDate();
            uiLinks.setupText("text-last-modified", modified);

            // Every redraw starts by clearing the warning and hiding the warning and synced
            // panels. The download panel shows only for projects that need downloading, and the
            // merge panel only for a pending merge. The permission checks below can override these
            // choices.
            Text textWarning = uiLinks.setupText("text-warning", String.Empty);
            GameObject warningTextParent = uiLinks.getGameObject("warningTextParent").aEx_SetActive(false);
            GameObject downloadButtonPanel = uiLinks.getGameObject("downloadBtnPanel").aEx_SetActive(holo.isStatusNeedToDownload());
            GameObject mergeButtPanel = uiLinks.getGameObject("mergeBtnPanel").aEx_SetActive(holo.isStatusPendingMerge());
            GameObject syncedBtnPanel = uiLinks.getGameObject("syncedBtnPanel").aEx_SetActive(false);

            uiLinks.setupButton("button-download-project",
                delegate {
                    downloadButtonPanel.aEx_SetActive(false);
                    holo.syncProjectAndAssets(JobWalkSettings.isDownloadLayoutOnlyEnabled());
                    controller.AddEventListenerOnDownloadClicked(holo);
                });

            uiLinks.setupButton("button-merge-project",
                delegate {
                    // Status becomes Merging and the panel hides before the request. On failure,
                    // PendingMerge and the panel are restored along with a toast; success does
                    // nothing further here.
                    holo.setStatus(HoloStatus.Merging);
                    mergeButtPanel.aEx_SetActive(false);

                    controller.OnMergeClicked(holo,
                                              delegate { },
                                              delegate { Toast.show("Can't connect to server, please try again later...", 16, 1.5f); holo.setStatus(HoloStatus.PendingMerge); mergeButtPanel.aEx_SetActive(true); });
                }
            );

            uiLinks.setupButton("button-synced-project",
                delegate {
                    // The panel hides during the permission refresh. On success it shows again
                    // only if the project still lacks write permission or is not editable. On
                    // error a toast appears and the panel returns.
                    syncedBtnPanel.aEx_SetActive(false);

                    ProjectDetails.updateHoloPermission(holo,
                        delegate { syncedBtnPanel.aEx_SetActive(!holo.hasWritePermission() || !holo.isStatusEditable()); },
                        delegate (String err) { Toast.show(err, 16, 1.5f); syncedBtnPanel.aEx_SetActive(true); }
                    );
                }
            );

            // Adding a sheet is possible only for editable projects.
            uiLinks.setupButton("NewAddSheet", delegate { controller.OnAddSheetButtonClicked(ui, holo, TourManager.getSlideContainer(holo)); })
                    .interactable = holo.isStatusEditable();

            // Only the first matching case applies, in this order: not editable for the current
            // user, no write permission, blocked by the backend. In the first case the synced
            // panel replaces the download panel only when the project has a valid id.
            if (ProjectDetails.isNotEditableForCurrentUser(holo)) {
                textWarning.text = ProjectDetails.NO_ACTIVE_PLAN_TEXT;
                warningTextParent.aEx_SetActive(true);

                if (holo.hasValidId()) {
                    syncedBtnPanel.aEx_SetActive(true);
                    downloadButtonPanel.aEx_SetActive(false);
                }
            } else if (!holo.hasWritePermission()) {
                textWarning.text = ProjectDetails.READ_PERMISSION_TEXT;
                warningTextParent.aEx_SetActive(true);

                syncedBtnPanel.aEx_SetActive(true);
                downloadButtonPanel.aEx_SetActive(false);
            } else if (holo.isContentBlockedByBackend()) {
                warningTextParent.aEx_SetActive(true);
                textWarning.text = ProjectDetails.BLOCKED_BY_SERVER;

                // A backend block also sets the project to a download error carrying the same
                // text.
                holo.setStatusToDownloadError(ProjectDetails.BLOCKED_BY_SERVER);
            }
        }


        /// <summary>
        /// Shows either the placeholder or both sheet wrappers, never both.
        /// </summary>
        private void showNoSheetText(bool showText) {
            uiLinks.getGameObject("QuickAccessWrapper-Parent").aEx_SetActive(!showText);
            uiLinks.getGameObject("SheetsWrapper-Parent").aEx_SetActive(!showText);
            uiLinks.getGameObject("NoSheet").aEx_SetActive(showText);
        }


        private Text getStatusTextUi() {
            return uiLinks.getTargetComp<Text>("text-status");
        }


        /// <summary>
        /// Both list containers show only for editable projects. For any other project they are
        /// hidden and no lists are built.
        /// </summary>
        private void setupSheetLists(SimpleUiScreen ui, SimpleUiFactory f, SlideContainer slideContainer) {
            bool isEditableAndEmpty = holo.isStatusEditable();

            uiLinks.getGameObject("ScrollContent").aEx_SetActive(isEditableAndEmpty);
            uiLinks.getGameObject("SheetsWrapper2").aEx_SetActive(isEditableAndEmpty);

            if (isEditableAndEmpty) {
                List<Slide> floorplanList = slideContainer.getFloorplanSlides();

                if (!floorplanList.isNullOrEmpty()) {

                    // Content: Sheets
                    FilterableList<ProjectFloorplanItem> listBeforeSortingQuick = new FilterableList<ProjectFloorplanItem>(floorplanList.ConvertAll(x => new ProjectFloorplanItem(holo, x)));
                    // ConvertAll copies the slides into a new list before the sort below reorders
                    // floorplanList in place, so this list keeps the container's order.
                    NonPooledFilterableListUi.createNonPooledListUi<ProjectFloorplanItem, SheetListItemVelvatro>(listBeforeSortingQuick, ui, f, uiLinks.getGameObject("SheetsWrapper2"));


                    // Content: Quick Access
                    floorplanList.Sort(delegate (Slide x, Slide y) { return y.GetLatestTimestamp().CompareTo(x.GetLatestTimestamp()); });
                    // Comparing y to x sorts by latest timestamp, newest first: timestamps 5, 9, 2
                    // become 9, 5, 2.
                    FilterableList<ProjectFloorplanItem> listAfterSortingNormally = new FilterableList<ProjectFloorplanItem>(floorplanList.ConvertAll(x => new ProjectFloorplanItem(holo, x)));
                    NonPooledFilterableListUi.createNonPooledListUi<ProjectFloorplanItem, QuickAccessItemVelvatro>(listAfterSortingNormally, ui, f, uiLinks.getGameObject("ScrollContent"));
                }
            }
        }


        private String calcStatistics() {
            return String.Empty;
        }


        /// <summary>
        /// Projects with unsynced changes, or that are uploading or pending upload, move to the top
        /// of the project list when the screen is disabled.
        /// </summary>
        private void onDisable() {
            if (holo.hasUnsyncedChanges() || holo.status == HoloStatus.TOUR_STATUS_UPLOADING || holo.status == HoloStatus.PENDING_UPLOAD) {
                ProjectStatusManager.moveProjectOnTopOfList(holo);
            }
        }

    }
    
    
  
    /// <summary>
    /// Menu overlay for one sheet that lets the user rename it or remove its files that are no
    /// longer needed.
    /// </summary>
    public class PopupProjDetailsSheets : MenuOverlayV2 {
        private SimpleUiScreen mainUi;
        private ProjectFloorplanItem projectFloorplan;

        public PopupProjDetailsSheets(ProjectFloorplanItem floorplan, SimpleUiScreen mainUi) : base("PopupProjDetailsSheets") {
            this.mainUi = mainUi;
            this.projectFloorplan = floorplan;
        }

        public override void setupUiLinks(SimpleUiScreen ui, SimpleUiFactory f, GameObject target, UiInjectionLinkMap map) {
            InputField inputFieldGO = map.setupInputField("SheetName-InputField", projectFloorplan.getFloorplan().slideName);
            // The slide is renamed and the container's status updated only when the text actually
            // changed, so confirming an unchanged name has no effect.
            inputFieldGO.onEndEdit.AddListener(delegate (string newText) {
                if (newText != projectFloorplan.getFloorplan().slideName) {
                    projectFloorplan.getFloorplan().slideName = newText;
                    TourManager.getSlideContainer(projectFloorplan.getProject()).updateStatus(projectFloorplan.getProject(), null);
                }
            } );
            inputFieldGO.text = projectFloorplan.getFloorplan().slideName;

            map.setupButton("RenameButton",  ( (GameObject a) => {
                // Select and ActivateInputField together focus the field and start editing, so the
                // Rename button leads straight into typing.
                inputFieldGO.Select();
                inputFieldGO.ActivateInputField();
            })  );

            map.setupButton("RemoveImagesButton", delegate (GameObject a) {
                // Removes the files this floorplan no longer needs from the project folder, then
                // closes the overlay through its own ui, not mainUi.
                GalroLia.Algorithms.AlgoCollectAllNotNeededFiles.removeNotNeededFiles(projectFloorplan.getFloorplan(), projectFloorplan.getProject().getProjectFolder());
                ui.cancelAndCloseScreen();
            } );
        }
    }
    
    
    /// <summary>
    /// The prefab is loaded only when no object is handed in. The link map is built once per item
    /// instance and reused, so each instance must keep getting the same object.
    /// </summary>
    public class SheetListItemVelvatro : ListUiItem<ProjectFloorplanItem> {
        private const String prefabName = "SheetListItemVelvatro";
        private UiInjectionLinkMap uiLinks;

        public GameObject setupUi(GameObject reusableObj, SimpleUiScreen ui, SimpleUiFactory f, ProjectFloorplanItem projectFloorplan) {
            Slide floorplan = projectFloorplan.getFloorplan();
            // For example, 3 slide nodes give "3 Photos"; a sheet with no nodes shows "Empty".
            String subtext = floorplan.hasSlideNodes() ? floorplan.slideNodesCount() + " Photos" : "Empty";

            if (reusableObj == null) {
                reusableObj = IO.loadPrefab(prefabName);
            }
            if (uiLinks == null) {
                uiLinks = reusableObj.createUiInjectionLinkMap();
            }

            uiLinks.setupText("Title", floorplan.slideName);
            uiLinks.setupText("SubText", subtext);

            uiLinks.setupButton("button-main", (GameObject a) => projectFloorplan.openFloorplanView(ui));
            uiLinks.setupButton("button-menu", delegate { MenuOverlayV2.show(new PopupProjDetailsSheets(projectFloorplan, ui)); });

            // The badge shows the sum of location markers, and its icon shows only when the
            // floorplan has a location-marker slide.
            uiLinks.setupText("notification-number", floorplan.getLocationMarkerSum().ToString());
            uiLinks.getTargetComp<GameObject>("notification-icon").aEx_SetActive(floorplan.hasLocationMarkerSlide());

            return reusableObj;
        }
    }
    
    
    /// <summary>
    /// Quick-access tile that reuses objects and its link map in the same way as
    /// SheetListItemVelvatro.
    /// </summary>
    public class QuickAccessItemVelvatro : ListUiItem<ProjectFloorplanItem> {
        private const String prefabName = "QuickAccessItem";
        private UiInjectionLinkMap uiLinks;

        public GameObject setupUi(GameObject reusableObj, SimpleUiScreen ui, SimpleUiFactory f, ProjectFloorplanItem item) {
            if (reusableObj == null) {
                reusableObj = IO.loadPrefab(prefabName);
            }
            if (uiLinks == null) {
                uiLinks = reusableObj.createUiInjectionLinkMap();
            }

            uiLinks.setupText("text-sheet-name", item.getFloorplan().slideName);
            // A latest timestamp of 0 leaves the date blank instead of formatting it.
            String timestamp = item.getFloorplan().GetLatestTimestamp() == 0 ? String.Empty : item.getFloorplan().GetLatestTimestamp().toReadableDateTimeString();
            uiLinks.setupText("text-sheet-modifiedAt", timestamp);

            uiLinks.setupButton("button-main", (GameObject a) => item.openFloorplanView(ui));
            Image imageGO = uiLinks.getTargetComp<Image>("ImageBg");
            // The thumbnail comes from the floorplan file that floorplanDetails picks inside the
            // project folder.
            imageGO.loadImageThumbnail(item.getFloorplan().floorplanDetails.getFloorplanToShow(item.getProject().getProjectFolder()), true);

            uiLinks.setupText("notification-number", item.getFloorplan().getLocationMarkerSum().ToString());
            uiLinks.getTargetComp<GameObject>("notification-icon").aEx_SetActive(item.getFloorplan().hasLocationMarkerSlide());

            return reusableObj;
        }
    }
}
