/*
 * Builds and runs a floorplan HUD screen for one project and its slide container. createUi loads a
 * prefab, wires its named buttons, name field and floorplan dropdown, and registers enable, cancel
 * and destroy listeners on the target object. Each time the target is enabled, onEnable takes the
 * shared FloorplanManager, picks a floorplan slide and installs waypoint callbacks that depend on
 * the mode passed to the constructor; disabling tears the floorplan image down and shows the
 * loading overlay again. Switching floorplans from the dropdown runs the same disable-then-setup
 * sequence with a camera reset. In time-travel mode a waypoint click leads through a camera check
 * and child-slide creation to a photo capture, then to an overlay for naming the location and
 * choosing categories, which are written back to the filter manager when it closes.
 */
using ZentaFen;
using System;
using System.Collections.Generic;
using System.Linq;
using UcHoloManager.UI;
using UcHoloplayer;
using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;
using UcInput;
using GalroLia.Algorithms;
using GalroLia.Osc;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

namespace GalroLia {

    /// <summary>
    /// The error flag is set, so any code that references this type fails to compile; the message
    /// points callers to the type named there.
    /// </summary>
    [Obsolete("Use VelvatroFloorplanHudV3 instead", true)]
    public class FloorplanManagerHudV2 : UiScreen {
        /// <summary>
        /// Shared floorplan manager; it stays null until the first onEnable, and several methods
        /// use that null state to tell a first enable from a later one.
        /// </summary>
        private FloorplanManager fpm;
        private Project proj;
        private SlideContainer slideContainer;
        /// <summary>
        /// Loaded once for the type and shared by all instances; switchHDREnabledSprite swaps the
        /// button image between these two.
        /// </summary>
        private static Sprite hdrOnImg = RenraVo.SimpleUi.Util.IO.loadAsset<Sprite>("GalroLia/Icons/ic_hdr_on");
        private static Sprite hdrOffImg = RenraVo.SimpleUi.Util.IO.loadAsset<Sprite>("GalroLia/Icons/ic_hdr_off");

        private GameObject hdrIcon;

        /// <summary>
        /// Holds a mode value rather than a flag; it decides which waypoint-click handler is
        /// installed and whether a finished capture may mark its hotspot as done.
        /// </summary>
        private FloorplanManagerV2.Mode isTimeTravelModeActive = FloorplanManagerV2.Mode.edit;
        /// <summary>
        /// Hour limit handed to FloorplanManagerV2.setMode and compared with the hours measured
        /// from timeTravelStartTime after a capture.
        /// </summary>
        private double maxTimetravelIntervalInH = 0;

        /// <summary>
        /// Created in setupFooter; switchDropDownEntry uses it to select the dropdown entry that
        /// matches a floorplan slide.
        /// </summary>
        private RenraVo.SimpleUi.UI.DropdownExt.RemoteContr dropdownContr;

        /// <summary>
        /// Loading overlay, shown again when OnDisable tears the floorplan down and hidden by the
        /// loadFloorplan completion callback.
        /// </summary>
        GameObject pleaseWaitGO;
        /// <summary>
        /// Loaded on every onEnable and assigned to a waypoint sprite once its time-travel capture
        /// has finished.
        /// </summary>
        private Sprite hotspotDoneSprite;

        /// <summary>
        /// Reset to true by createUi and set to false by a re-enable; the waypoint and new-slide
        /// handlers read it each time they run.
        /// </summary>
        private bool showTooltipText = true;

        GameObject uiGo;
        RenraVo.SimpleUi.UI.UiInjectionLinkMap uiMap;
        /// <summary>
        /// Optional connection, handed to the floorplan manager on every enable.
        /// </summary>
        CameraWiFiClientConnection camWifiClientConnection;


        /// <summary>
        /// Only stores its arguments; nothing is built until createUi runs.
        /// </summary>
        public FloorplanManagerHudV2(Project p, SlideContainer tour, CameraWiFiClientConnection camWifiClientConnection = null, FloorplanManagerV2.Mode timeTravelMode = FloorplanManagerV2.Mode.edit, double maxTimetravelIntervalInH = 0) {
            this.proj = p;
            this.slideContainer = tour;
            this.camWifiClientConnection = camWifiClientConnection;
            this.isTimeTravelModeActive = timeTravelMode;
            this.maxTimetravelIntervalInH = maxTimetravelIntervalInH;
        }

        /// <summary>
        /// Order matters: uiMap must exist before setupFooter looks up the dropdown and filter
        /// button in it. On the first call fpm is still null, so the dropdown starts at index 0
        /// until onEnable selects the real entry.
        /// </summary>
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            uiGo = target.aEx_addChild(RenraVo.SimpleUi.Util.IO.loadPrefab("FloorplanManagerHudV2"));
            uiMap = uiGo.createUiInjectionLinkMap();

            showTooltipText = true;

            uiMap.setupButton("button-arrow-back", delegate {
                ui.cancelAndCloseScreen();
            });

            // The name can be edited only when the project reports that the current user may edit
            // its properties.
            InputField inputFieldGO = uiMap.setupInputField("input-project-name", proj.name, null, null);
            inputFieldGO.interactable = proj.isCurrentUserAllowedToEditProperties();
            inputFieldGO.onEndEdit.AddListener(delegate (string newText) {
                // Only a real change renames the project and resets its status to the init value,
                // so ending an edit without changes leaves the status as it was.
                if (newText != proj.name) {
                    proj.name = newText;
                    proj.setStatus(HoloStatus.TOUR_STATUS_INIT, null, null);

                }
            });

            // The edit button only focuses the name field; the rename itself happens in the
            // onEndEdit listener.
            uiMap.setupButton("button-edit", delegate (GameObject a) {
                inputFieldGO.Select();
                inputFieldGO.ActivateInputField();
            });

            Button hdrButton = null;
            hdrButton = uiMap.setupButton("button-hdr", delegate (GameObject a) {

                // setHDREnabled reports whether the toggle took effect; the icon is refreshed only
                // then, otherwise a toast says the 360 camera is not connected yet.
                var worked = JobWalkSettings.setHDREnabled(!JobWalkSettings.getHDREnabled());
                if (worked) {

                    switchHDREnabledSprite();
                } else {
                    RenraVo.SimpleUi.UI.Toast.show("Can't switch HDR option, waiting for 360 camera to be connected", 16, 1.5f);
                }
            });
            // Sets the initial icon from the stored HDR setting.
            switchHDREnabledSprite();

            uiMap.setupButton("button-upload", delegate (GameObject a) {

            });

            // Looked up once; OnDisable shows it and the loadFloorplan callback hides it.
            pleaseWaitGO = uiMap.getTargetComp<GameObject>("comp-loading-parent");

            setupFooter(ui, f);

            // The filter manager is set up only when the container has a non-empty list of allowed
            // labels; setupFooter uses the same test to decide whether the filter button is shown.
            if (slideContainer.labels != null && !slideContainer.labels.allowedToUse.isNullOrEmpty()) {
                var filterManager = FilterManager.instance(true);
                filterManager.init(proj, slideContainer);
                filterManager.resetFilterLabelPairs();
                filterManager.setFilterLabels(filterManager.createCategoryLabels(true));
            }

            // Enabling and disabling the target drive the floorplan lifecycle: enable acquires and
            // configures the FloorplanManager, disable tears down its floorplan image.
            target.aEx_GetOrAddComponent<RenraVo.SimpleUi.Controls.LifecycleListener>().
                setup(delegate {
                    onEnable(ui, f);
                }, OnDisable);

            // The value returned by onUserCanceldFloorplanUi decides whether the screen may close
            // right away.
            target.aEx_GetOrAddComponent<RenraVo.SimpleUi.OnCancelListener>().onCancel = delegate {
                return onUserCanceldFloorplanUi(ui, f);
            };

            // When the HUD object is destroyed, the floorplan manager's game object is destroyed
            // with it.
            target.AddComponent<RenraVo.SimpleUi.Util.OnDestroyListener>().onDestroy = delegate {
                FloorplanManager.instance(true).gameObject.aEx_destroy(false);
            };
        }

        /// <summary>
        /// Reads the HDR setting every time instead of caching it, so the icon follows whatever
        /// value setHDREnabled left behind.
        /// </summary>
        private void switchHDREnabledSprite() {
            var hdrButton = uiMap.getTargetComp<Button>("button-hdr");
            if (hdrButton != null) {
                var hdrIconImage = hdrButton.GetComponent<Image>();
                hdrIconImage.sprite = JobWalkSettings.getHDREnabled() ? hdrOnImg : hdrOffImg;
            }
        }

        /// <summary>
        /// Returns whether the HUD may close now. Dragging on the floorplan image is switched off
        /// first, whatever the outcome.
        /// </summary>
        private bool onUserCanceldFloorplanUi(SimpleUiScreen ui, SimpleUiFactory f) {
            DragableObjectOldEventSystem floorplanDragableEventSystem = null;
            if (fpm != null && fpm.getFloorplanImageGo() != null) {
                floorplanDragableEventSystem = fpm.getFloorplanImageGo().GetComponent<DragableObjectOldEventSystem>();
                if (floorplanDragableEventSystem != null) {
                    floorplanDragableEventSystem.enabled = false;
                }
            }

            var closeFloorplanHUD = false;
            // For an unsynced project a two-option dialog is shown. The flag is returned right
            // after showing it, so it stays false unless a callback has already run. The NO path
            // saves the container status and closes the screen itself through saveAndCloseScreen.
            if (!proj.isStatusSynced()) {
                RenraVo.SimpleUi.UI.Helper.DialogBoxOverlayV2.showWithTwoOptions(
                    "Do you want to upload the project before exiting?",
                    "Your progress will be saved locally either way, but it will only be available online if you upload.",
                    "UPLOAD", delegate {
                    }, "NO", delegate {
                        saveUpdatedSlideContainerToJson();
                        closeFloorplanHUD = true;
                        ui.saveAndCloseScreen();
                    }
                );
            } else {
                closeFloorplanHUD = true;
            }


            return closeFloorplanHUD;
        }

        /// <summary>
        /// Also called directly by switchToFloorplan before another floorplan is loaded. It does
        /// nothing before the first enable, because fpm is still null then.
        /// </summary>
        private void OnDisable() {
            if (fpm != null) {
                fpm.destroyFloorplanImageGoAndResetCam();
                pleaseWaitGO.aEx_SetActive(true);
                fpm.enabled = false;
            }
        }

        /// <summary>
        /// A re-enable keeps the floorplan that was shown before and turns tooltips off. The first
        /// enable takes the floorplan from calcInitiallyShownFloorplan. The current floorplan has
        /// to be read before fpm is replaced by instance(true).
        /// </summary>
        private void onEnable(SimpleUiScreen ui, SimpleUiFactory f) {
            if (fpm != null) {
                showTooltipText = false;
            }
            // Clears every child of the photo sphere singleton before the floorplan is shown.
            PhotoSphereUIV2.getSphereObjSingleton().aEx_destroyAllChildren(false);
            hotspotDoneSprite = RenraVo.SimpleUi.Util.IO.loadAsset<Sprite>("UcHoloplayer/Icons/white/ic_hotspot_check");
            Slide pickFloorplan = calcInitiallyShownFloorplan(slideContainer);
            if (fpm != null) {
                pickFloorplan = fpm.getCurrentFloorplan();
            }

            fpm = FloorplanManager.instance(true);
            fpm.enabled = true;
            fpm.cameraWifiClientConnection = camWifiClientConnection;

            setupFloorplanManagerCallbacks(ui, f, pickFloorplan);
            switchDropDownEntry(pickFloorplan);
        }

        /// <summary>
        /// Picks the floorplan with the most recent activity. A slide with nodes and a positive
        /// latest node timestamp is keyed by that timestamp; any other slide is keyed by its own
        /// timeStamp. The last slide after an ascending sort wins. Example: A has timeStamp 100 and
        /// no nodes, B has timeStamp 50 and a latest node time of 300, so the keys are 100 and 300
        /// and B is returned. OrderBy keeps list order on ties, so the later slide wins.
        /// </summary>
        private static Slide calcInitiallyShownFloorplan(SlideContainer slideContainer) {
            var floorplanSlidesCopied = slideContainer.getFloorplanSlides();
            var orderedFPSlideList = floorplanSlidesCopied.OrderBy(fpSlide => {
                if (fpSlide.hasSlideNodes()) {
                    var latestTime = fpSlide.GetLatestTimestamp();
                    if (latestTime > 0) {
                        return latestTime;
                    }
                }

                return fpSlide.timeStamp;
            });
            return orderedFPSlideList.Last();
        }

        /// <summary>
        /// Runs on every enable and every floorplan switch. Project setup happens only while fpm
        /// has no project, and that case also forces a camera reset; later calls only redo the
        /// current floorplan, the callbacks and the load.
        /// </summary>
        private void setupFloorplanManagerCallbacks(SimpleUiScreen ui, SimpleUiFactory f, Slide floorplanSlide, bool resetFloorplanCam = false) {
            fpm.enabled = true;

            if (fpm.getProject() == null) {
                resetFloorplanCam = true;
                // The time-travel start is ServerDate's local time converted to UTC;
                // triggerPhotoWithoutPreview later measures hours from it.
                FloorplanManagerV2.timeTravelStartTime = RenraVo.SimpleUi.Util.ServerDate.getLocalDateTime().ToUniversalTime();
                FloorplanManagerV2.instance(true).setMode(isTimeTravelModeActive, maxTimetravelIntervalInH);
                fpm.setProjContainerTT(proj, slideContainer, isTimeTravelModeActive);
            }
            fpm.setCurrentFloorplan(floorplanSlide);

            // Once a 360 camera connection is seen, the container is flagged as using it; nothing
            // here clears the flag again.
            if (GalroLia.Osc.ExtensionsForOscApi.isConnectedToCamera(Cam360Manager.getConnection())) {
                slideContainer.usingCam360 = true;
            }

            // In time-travel mode a waypoint click runs a chain: a camera check, then a
            // time-travel child slide for the clicked waypoint, then a photo capture for that new
            // slide. The clicked sprite is passed along so its icon can change.
            if (isTimeTravelModeActive == FloorplanManagerV2.Mode.timetravel) {
                fpm.onWaypointClicked = delegate (Slide clickedSlide, SpriteRenderer wpGO) {
                    AlgoFloorplanManagerHud.checkIfCameraConnected(
                        delegate () {
                            AlgoFloorplanManagerHud.createNewTimetravelChildSlide(ui, proj, slideContainer, clickedSlide,
                               delegate (Slide wp) {
                                   triggerPhotoWithoutPreview(wp, wpGO, fpm.getCurrentFloorplan());
                               }
                            );
                        }
                    );
                };
            } else {
                // Outside time-travel mode a click is handed to the no-timetravel handler,
                // together with the current tooltip setting.
                fpm.onWaypointClicked = delegate (Slide selectedWp, SpriteRenderer wpGO) {
                    AlgoFloorplanManagerHud.onWaypointClickedNoTimetravel(ui, proj, slideContainer, selectedWp, showTooltipText);
                };
            }



            // In both modes, a new slide placed on the floorplan leads to its latest image being
            // shown.
            fpm.onNewSlideAddedOnFloorplan = delegate (Slide selectedWp, Slide currentFloorplanSlide) {
                AlgoFloorplanManagerHud.showLatestImageOfSlide(ui, proj, slideContainer, selectedWp, showTooltipText);
            };

            // The please-wait overlay is hidden only from loadFloorplan's completion callback.
            fpm.loadFloorplan(resetFloorplanCam,
                               delegate {
                                   pleaseWaitGO.aEx_SetActive(false);
                               });

            // Gets the GPS listener singleton with create set to true.
            RenraVo.SimpleUi.Util.GpsLocationListener.instance(true);
        }

        /// <summary>
        /// Builds one dropdown entry per floorplan slide, in container order, and each entry
        /// switches to its slide when picked. The selected index is the current floorplan's
        /// position if fpm already has one, otherwise 0.
        /// </summary>
        private void setupFooter(SimpleUiScreen ui, SimpleUiFactory f) {
            var floorplanSlideTitles = new List<RenraVo.SimpleUi.Util.Pair<Dropdown.OptionData, System.Action>>();
            var currentFloorplanIndex = 0;
            dropdownContr = new RenraVo.SimpleUi.UI.DropdownExt.RemoteContr();
            for (var i = 0; i < slideContainer.getFloorplanSlides().Count; ++i) {
                var floorplanSlide = slideContainer.getFloorplanSlides()[i];
                floorplanSlideTitles.Add(newDropdownItemForSlide(ui, f, floorplanSlide));
                if (fpm != null && floorplanSlide == fpm.getCurrentFloorplan()) {
                    currentFloorplanIndex = i;
                }
            }
            var floorplanDropdownGo = uiMap.getTargetComp<GameObject>("button-dropdown-parent");
            f.setDropdownFromUiInjection(floorplanDropdownGo, floorplanSlideTitles, currentFloorplanIndex, dropdownContr);



            // The filter button is hidden by default and shown only when the container has allowed
            // labels.
            var filterButton = uiMap.setupButton("button-filter-parent", delegate (GameObject a) {
                onFilterClicked();
            });
            filterButton.gameObject.aEx_SetActive(false);
            if (slideContainer.labels != null && !slideContainer.labels.allowedToUse.isNullOrEmpty()) {
                filterButton.gameObject.aEx_SetActive(true);
                // Selection events on the button update its colours.
                EventBus.AddEventListener(filterButton.gameObject, AlgoFloorplanManagerHud.EVENT_ON_ITEM_SELECTED_PLACEHOLDER,
                    delegate (IEnumerable<RenraVo.SimpleUi.Util.Pair<TagItem, bool>> selectedItems) {
                        fillterButtonActionOnItemsSelected(f, selectedItems);
                    });



                // On each enable of the button the listeners are cleared and registered again, and
                // on disable the selection listener is removed, so a re-enabled button gets a
                // freshly registered handler.
                filterButton.gameObject.aEx_GetOrAddComponent<RenraVo.SimpleUi.Controls.LifecycleListener>().
                    setup(delegate {
                        EventBus.RemoveAllEventListeners(filterButton);
                        EventBus.AddEventListener(filterButton, AlgoFloorplanManagerHud.EVENT_ON_ITEM_SELECTED_PLACEHOLDER,
                            delegate (IEnumerable<RenraVo.SimpleUi.Util.Pair<TagItem, bool>> selectedItems) {
                                fillterButtonActionOnItemsSelected(f, selectedItems);
                            });
                    }, delegate {
                        EventBus.RemoveEventListener(filterButton, AlgoFloorplanManagerHud.EVENT_ON_ITEM_SELECTED_PLACEHOLDER);
                    });
            }
        }

        /// <summary>
        /// Colours the filter button to show whether a filter is active. Neutral colours and white
        /// text appear only when the selection has as many items as there are category labels and
        /// every item is selected; otherwise accent colours and black text. Example: with 3 labels
        /// selected as true, false, true, the loop stops at the second item and the accent style is
        /// used.
        /// </summary>
        private void fillterButtonActionOnItemsSelected(SimpleUiFactory f, IEnumerable<RenraVo.SimpleUi.Util.Pair<TagItem, bool>> selectedItems) {
            var labels = FilterManager.instance(false).createCategoryLabels(false);

            var allItemsAreSelected = true;
            var filterLayer = uiMap.getTargetComp<Button>("button-filter-parent").gameObject;
            var filterLayerMid = filterLayer.aEx_GetChild("HorizontalPanel");
            var filterIcon = filterLayerMid.aEx_GetChild("Image").GetComponent<Image>();
            // The caption is taken as the panel's second child.
            var filterText = filterLayerMid.aEx_GetChild(1).aEx_GetOrAddComponent<Text>();
            if (selectedItems.Count() == labels.Count) {
                for (var i = 0; i < selectedItems.Count(); i++) {
                    allItemsAreSelected = allItemsAreSelected && selectedItems.ElementAt(i).second;
                    if (allItemsAreSelected == false) {
                        break;
                    }
                }

                filterIcon.color = (allItemsAreSelected) ? f.usedColors.colorButtonText : f.usedColors.colorContrastToAccent;
                filterLayer.aEx_GetOrAddComponent<Image>().color = (allItemsAreSelected) ? f.usedColors.colorButtonBg : f.usedColors.colorAccent;
                filterText.color = (allItemsAreSelected) ? Color.white : Color.black;

            } else {
                filterIcon.color = f.usedColors.colorContrastToAccent;
                filterLayer.aEx_GetOrAddComponent<Image>().color = f.usedColors.colorAccent;
                filterText.color = Color.black;
            }
        }
        /// <summary>
        /// Without categories an overlay tells the user to add some in the web editor; otherwise
        /// the tag editor screen opens with the current category labels.
        /// </summary>
        private void onFilterClicked() {
            UcGoogleAnalytics.AnalyticsHelper.TrackScreenEvent(this.getScreenName(), "filter-bttn", string.Empty, -1);
            if (slideContainer.labels == null || slideContainer.labels.allowedToUse.isNullOrEmpty()) {
                RenraVo.SimpleUi.UI.Helper.TransparentOverlay.showOverlay(delegate (SimpleUiScreen ui, SimpleUiFactory f, GameObject t) {
                    t.aEx_addChild(f.newTextCaption("Your project doesn't have categories.\nPlease go to ZenteRio web editor and add some categories into your project", 20, TextAnchor.MiddleCenter, 1));
                }, true, true, 200);
            } else {
                List<Pair<Label, bool>> labels = FilterManager.instance(false).createCategoryLabels(false);
                SimpleUiScreen.getOrAddScreen("Tag Editor UI").show(new TagEditorUI(labels, "Filter by Category"), false);
            }
        }

        /// <summary>
        /// Only toggles interactable; the button stays visible.
        /// </summary>
        private void activateButton(GameObject buttonGO, bool activate) {
            var buttonComp = buttonGO.GetComponent<Button>();
            buttonComp.interactable = activate;
        }

        /// <summary>
        /// The index is found with Equals against the container's floorplan list. A missing slide
        /// or a missing dropdown controller only logs an error and leaves the selection as it was.
        /// </summary>
        private void switchDropDownEntry(Slide pickFloorplan) {
            var index = slideContainer.getFloorplanSlides().FindIndex(x => x.Equals(pickFloorplan));

            if (dropdownContr != null && index > -1) {
                dropdownContr.selectEntry(index);
            } else {
                Log.e("dropdownContr was null!");
            }
        }

        /// <summary>
        /// Both checks ask the floorplan list for the neighbour of the current floorplan and treat
        /// null as none; fpm must already be set.
        /// </summary>
        private bool hasNextSheet() {
            var nextSlide = slideContainer.getFloorplanSlides().getNextSlide(fpm.getCurrentFloorplan());
            return !(nextSlide == null);
        }

        private bool hasPreviousSheet() {
            var previousSlide = slideContainer.getFloorplanSlides().getPreviousSlide(fpm.getCurrentFloorplan());
            return !(previousSlide == null);
        }

        /// <summary>
        /// The returned action captures the slide, so the dropdown can call switchToFloorplan
        /// without an index.
        /// </summary>
        private Pair<Dropdown.OptionData, System.Action> newDropdownItemForSlide(SimpleUiScreen ui, SimpleUiFactory f, Slide pickedFloorplanSlide) {
            return new Pair<Dropdown.OptionData, System.Action>(new Dropdown.OptionData(pickedFloorplanSlide.slideName),
                delegate {
                    switchToFloorplan(ui, f, pickedFloorplanSlide);
                }
            );
        }

        /// <summary>
        /// Order matters: the dropdown is updated, the current floorplan image is torn down and the
        /// overlay shown, and then the new floorplan loads with a camera reset. It always returns
        /// true.
        /// </summary>
        private bool switchToFloorplan(SimpleUiScreen ui, SimpleUiFactory f, Slide pickedFloorplanSlide) {
            switchDropDownEntry(pickedFloorplanSlide);
            OnDisable();
            setupFloorplanManagerCallbacks(ui, f, pickedFloorplanSlide, true);
            return true;
        }

        /// <summary>
        /// Moves to the next floorplan in list order; at the end of the list the device vibrates
        /// once and false is returned.
        /// </summary>
        private bool switchToNextFloorplanSlide(SimpleUiScreen ui, SimpleUiFactory f) {
            var nextSlide = slideContainer.getFloorplanSlides().getNextSlide(fpm.getCurrentFloorplan());
            if (nextSlide != null) {
                return switchToFloorplan(ui, f, nextSlide);
            }

            RenraVo.SimpleUi.Commands.CommandDeviceVibrate.vibrateOnce();
            return false;
        }

        /// <summary>
        /// Same as the next-slide switch, but moves backwards; at the start of the list it vibrates
        /// once and returns false.
        /// </summary>
        private bool switchToPreviousSlide(SimpleUiScreen ui, SimpleUiFactory f) {
            var prevSlide = slideContainer.getFloorplanSlides().getPreviousSlide(fpm.getCurrentFloorplan());
            if (prevSlide != null) {
                return switchToFloorplan(ui, f, prevSlide);
            }

            RenraVo.SimpleUi.Commands.CommandDeviceVibrate.vibrateOnce();
            return false;
        }

        /// <summary>
        /// Shows the HDR info screen only if it has not been shown before and a camera is
        /// connected; the callback is passed through unchanged.
        /// </summary>
        private void setupHDRInfoScreen(SimpleUiFactory f, Action OnInfoScreenShown) {
            if (!JobWalkSettings.getHDRInfoscreenShown() && Cam360Manager.getConnection().isConnectedToCamera()) {
                HDRInfoScreenUIV2.showHDRInfoScreen(OnInfoScreenShown);
            }
        }

        private void saveUpdatedProjectToJson() {
            proj.updateJson();
        }

        /// <summary>
        /// Writes the slide container's status back against the project.
        /// </summary>
        private void saveUpdatedSlideContainerToJson() {
            slideContainer.updateStatus(proj);
        }

        /// <summary>
        /// Starts an OSC photo capture for the slide, then shows an overlay for naming the location
        /// and choosing categories. The second-to-last delegate passed to takePhotoOscV3 calls this
        /// method again with the same arguments, which repeats both the capture and the overlay.
        /// </summary>
        private void triggerPhotoWithoutPreview(Slide currentSlide, SpriteRenderer wpHotspot, Slide currentFloorplanSlide) {
            // Passed by ref, so takePhotoOscV3 can read it or replace it.
            Action OnTakeNewPictureFromImageWindowClicked = delegate {
            };

            OscApiHelper.takePhotoOscV3(slideContainer, proj, currentSlide, true,
                delegate {
                    // The hotspot gets the done sprite only in time-travel mode, only when a
                    // sprite was given, and only when the hour comparison that follows passes.
                    if (isTimeTravelModeActive == FloorplanManagerV2.Mode.timetravel && (wpHotspot != null)) {
                        double hourDiff = currentSlide.calcTimeDiffInHTo(FloorplanManagerV2.timeTravelStartTime);
                        if (maxTimetravelIntervalInH < hourDiff || hourDiff > 0) {
                            wpHotspot.sprite = hotspotDoneSprite;
                        }
                    }
                },
                ref OnTakeNewPictureFromImageWindowClicked,
                null,
                delegate {
                    triggerPhotoWithoutPreview(currentSlide, wpHotspot, currentFloorplanSlide);
                },
                null);

            RenraVo.SimpleUi.UI.Helper.TransparentOverlay.showOverlay(delegate (SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
                // The filter button is hidden while the overlay is up; the overlay's onDestroy
                // handler shows it again.
                uiMap.getTargetComp<Button>("button-filter-parent").gameObject.aEx_SetActive(false);

                // The shared progress screen is hidden here and turned back on when the overlay is
                // disabled.
                var blackBackgroundGo = Singleton.aEx_GetGOSingleton("UcSimpleUi.SimpleUi.Util.ProgressScreen");
                blackBackgroundGo.aEx_SetActive(false);

                // Side padding is 64 when the screen is taller than it is wide, and 128 otherwise.
                var isLandscapeMode = Screen.height > Screen.width;

                target.aEx_GetOrAddComponent<VerticalLayoutGroup>().padding.left = isLandscapeMode ? 64 : 128;
                target.aEx_GetOrAddComponent<VerticalLayoutGroup>().padding.right = isLandscapeMode ? 64 : 128;

                var dialog = f.newVerticalCard(target);

                // Every edit is written straight into the slide name, so the OK button does not
                // need to save it.
                var inputFieldVerticalPanel = f.newInputFieldV2(
                    "Enter Location Name",
                    1,
                    currentSlide.slideName,
                    null,
                    delegate (string onValueChanged) {
                        currentSlide.slideName = onValueChanged;
                    },
                    InputField.ContentType.Autocorrected);

                var inputComp = inputFieldVerticalPanel.aEx_GetChild("HorizontalPanel").GetComponentInChildren<InputField>();
                dialog.aEx_addChild(inputFieldVerticalPanel);
                dialog.aEx_addChild(f.newButton("OK", 0.5f, f.usedColors.colorAccent, delegate {
                    ui.cancelAndCloseScreen();
                }));


                //############ which tags shall be set ###############
                if (slideContainer.labels != null && !slideContainer.labels.allowedToUse.isNullOrEmpty()) {
                    // Category selection is offered only when the container defines allowed
                    // labels. The slide's label fields are initialised first and then prefilled
                    // from the filter manager's default labels, if there are any.
                    currentSlide.initializeLabelFields();

                    List<Pair<Label, bool>> categoriesLabels = new List<Pair<Label, bool>>();

                    var defaultTemplate = FilterManager.instance(true).listOfDefaultLabels;
                    if (!defaultTemplate.isNullOrEmpty()) {
                        currentSlide.labels.used.deepCopyLabels(defaultTemplate);
                    }

                    // Each allowed label is deep-copied into the editor list, so the editor works
                    // on copies. A label starts checked only if the default template contains it.
                    // Example: with allowed A, B, C and default B, the flags are false, true,
                    // false.
                    slideContainer.labels.allowedToUse.ForEach(delegate (Label label) {
                        Label temp = new Label(string.Empty);
                        temp.deepCopyFrom(label);
                        categoriesLabels.Add(new Pair<Label, bool>(temp, defaultTemplate.isNullOrEmpty() ? false : defaultTemplate.Contains(label)));
                    });


                    var tagEditorUi = new TagEditorUI(categoriesLabels, "Set Image Categories");
                    dialog.aEx_addChild(f.newPlaceholder(0.15f));
                    var listUIParent = dialog.aEx_addChild(new GameObject("ListUI parent"));
                    // The list's canvas group blocks raycasts and ignores parent groups, so it
                    // stays clickable whatever group settings lie above it in the overlay.
                    listUIParent.aEx_GetOrAddComponent<CanvasGroup>().blocksRaycasts = true;
                    listUIParent.aEx_GetOrAddComponent<CanvasGroup>().ignoreParentGroups = true;

                    var listUi = listUIParent.aEx_addChild(tagEditorUi.getCrudList(ui, f));
                    // Sizes are set one update later, once the input panel has a laid-out width;
                    // 400 and that width are applied to both the list parent and the list.
                    MonoCommandFactory.execOnNextUpdate(target,
                        delegate {
                            UIHelperClass.setContentSizeFitter(listUIParent, 400, inputFieldVerticalPanel.GetComponent<RectTransform>().GetWidth());
                            UIHelperClass.setContentSizeFitter(listUi, 400, inputFieldVerticalPanel.GetComponent<RectTransform>().GetWidth());
                        });

                    var seperatorLine = dialog.aEx_addChild(f.newSeperatorLine(2));
                    seperatorLine.aEx_GetOrAddComponent<HorizontalLayoutGroup>().padding.top = 32;

                    var filterPanel = dialog.aEx_addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter));
                    filterPanel.aEx_addChild(f.newIcon("UcSimpleUi/SimpleUi/Icons/white/25179", delegate {
                        ui.saveAndCloseScreen();
                    }, true));
                    f.initTransformStretchBottom(filterPanel);
                }
                // Selections from the tag editor are applied to the slide through its own
                // listener.
                EventBus.AddEventListener(target, AlgoFloorplanManagerHud.EVENT_ON_ITEM_SELECTED_PLACEHOLDER, delegate (IEnumerable<RenraVo.SimpleUi.Util.Pair<TagItem, bool>> selectedItems) {
                    currentSlide.onItemsSelectedEventListener(selectedItems);
                });




                // When enabled, the name field takes focus; when disabled, the progress screen is
                // turned back on.
                target.aEx_GetOrAddComponent<RenraVo.SimpleUi.Controls.LifecycleListener>().
                    setup(delegate {
                        inputComp.ActivateInputField();
                    },
                    delegate {
                        Singleton.aEx_GetGOSingleton("UcSimpleUi.SimpleUi.Util.ProgressScreen").aEx_SetActive(true);
                    });

                // Closing the overlay stores the slide's used labels as the new defaults and saves
                // them to the user settings when someone is logged in, so the next capture starts
                // from the same categories; the container status is then updated.
                target.aEx_GetOrAddComponent<RenraVo.SimpleUi.Util.OnDestroyListener>().onDestroy = delegate {
                    // show filterbutton again
                    uiMap.getTargetComp<Button>("button-filter-parent").gameObject.aEx_SetActive(true);

                    if (slideContainer.labels != null && currentSlide.labels != null) {
                        FilterManager.instance(true).listOfDefaultLabels.deepCopyLabels(currentSlide.labels.used);
                        if (UserManager.Instance.loggedInUser != null) {
                            FilterManager.instance(false).updateUserSettingsForProject(proj, UserManager.Instance.loggedInUser.userId);
                        }
                    }
                    slideContainer.updateStatus(proj);
                };
            }, false, true, 200);
        }


        /// <summary>
        /// Returns the timetravel info screen singleton object, or null when the lookup gives null.
        /// </summary>
        public static GameObject getTimeTravelUiScreenSingleton() {
            GameObject res = Singleton.aEx_GetGOSingleton("TimetravelInfoScreen");
            if (res != null) {
                return res;
            }
            return null;
        }
    }
}
