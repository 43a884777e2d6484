/*
 * Shows one plan sheet of a project with its waypoint markers and drives everything done on that
 * sheet. createUi picks a large or small prefab by screen size, binds the buttons, loads the first
 * sheet and registers a lifecycle callback that rebuilds markers and camera listeners. Markers are
 * created from the sheet's hotspots and tracked in waypointListGO, which maps each marker
 * GameObject to its Slide. Selection lives in waypointSelected, and deleteOldWaypointClicked
 * always clears it before a new one is set. Tapping the sheet places a provisional marker that
 * becomes a real waypoint only after Capture or a double tap. After most changes,
 * filterWaypointVisibility runs again so icons and visibility match the current filter and mode.
 */
using ZentaFen;
using System;
using System.Collections.Generic;
using System.Linq;
using ZentaFen.BusinessLogic;
using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using UcInput;
using GalroLia.Algorithms;
using GalroLia.Osc;
using GalroLia.UI.FloorplanHud;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Commands;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.EventSystems;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Tooltips;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GalroLia.UI
{
    /// <summary>
    ///   Floorplan ui in version 3
    /// </summary>
    public class VelvatroFloorplanHudV3 : UiScreen
    {
        /// <summary>
        /// The three waypoint icons are loaded once in the constructor. They are passed to every
        /// filterWaypointVisibility call, and getSpriteForWaypoint and triggerPhotoWithoutPreview
        /// choose among the same three sprites.
        /// </summary>
        Sprite hotspotSprite;
        Sprite hotspotDoneSprite;
        Sprite hotspotLocationMarkerSprite;

        Project project;
        SlideContainer slideContainer;
        Slide currentFloorplanSlide;
        /// <summary>
        /// Two-way map between marker GameObjects and their waypoint slides. The Reverse side lets
        /// getWaypointGOFromList find a marker from its slide. It is cleared every time the
        /// container's children are destroyed, so both sides stay in step with what is on screen.
        /// </summary>
        BidirectionalDictionary<GameObject, Slide> waypointListGO = new BidirectionalDictionary<GameObject, Slide>();

        UiInjectionLinkMap map;

        /// <summary>
        /// The waypoint slide currently selected on the sheet, or null. deleteOldWaypointClicked
        /// always resets it to null, so each new selection first passes through that method.
        /// </summary>
        Slide waypointSelected;

        /// <summary>
        /// Assigned at the start of createUi. isLargeScreen and switchFooter compare against it, so
        /// no layout-dependent method may run before it is set.
        /// </summary>
        string prefabName;
        const string PREFAB_BIG_SCREEN = "VelvatroFloorplanHudV3_BigScreen";
        const string PREFAB_SMALL_SCREEN = "VelvatroFloorplanHudV3_SmallScreen";
        /// <summary>
        /// Child name of the selection frame added under a marker. handleClickOnFloorplanV2 also
        /// gives its provisional marker the literal name "selected", which is the same text, so
        /// deleteOldWaypointClicked removes both with one lookup.
        /// </summary>
        static string WAYPOINT_SELECTED_NAME = "selected";
        /// <summary>
        /// Marker for the user's GPS position on the sheet. It is created lazily by
        /// setupGpsLogicIfNeeded and destroyed when the sheet has no GPS coordinates. It is also
        /// the marker the location-marker capture path updates.
        /// </summary>
        GameObject userPosGo;

        string CAM_CONNECTED_TEXT = "360 camera connected";
        string CAM_NOT_CONNECTED_TEXT = "360 camera not connected";
        string USER_POS_GAMEOBJECT = "User Position";

        /// <summary>
        /// Stores the project, its slide container and the sheet to open first. It also sets the
        /// shared time-travel start time to the current time in UTC, and getSpriteForWaypoint and
        /// triggerPhotoWithoutPreview measure capture times against that value.
        /// </summary>
        public VelvatroFloorplanHudV3(Project project, SlideContainer slideContainer, Slide currentFloorplanSlide)
        {
            this.project = project;
            this.slideContainer = slideContainer;
            this.currentFloorplanSlide = currentFloorplanSlide;
            this.hotspotSprite = IO.loadAsset<Sprite>("UcHoloplayer/Icons/white/ic_waypoint");
            this.hotspotDoneSprite = IO.loadAsset<Sprite>("UcHoloplayer/Icons/white/ic_waypoint_checked");
            this.hotspotLocationMarkerSprite = IO.loadAsset<Sprite>("UcHoloplayer/Icons/white/ic_white_selected_360");

            // The start time is static on FloorplanManagerV2, so building a new screen moves the
            // reference point for every user of it.
            FloorplanManagerV2.timeTravelStartTime = ServerDate.getLocalDateTime().ToUniversalTime();
        }

        /// <summary>
        /// Label/checked pairs for the filter popup. The property stays null until
        /// initFilterManager runs with usable labels. The popup callback flips the second value in
        /// place.
        /// </summary>
        List<Pair<Label, bool>> filterLabels {
            get;
            set;
        }

        /// <summary>
        /// Builds the screen under target. The order matters: map must exist before any setupButton
        /// call, prefabName must be set before isLargeScreen is used, and setCurrentSlide runs only
        /// after every button is bound because it reads those controls.
        /// </summary>
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            // Reference resolution above 500 selects the big-screen prefab, otherwise the small
            // one. Every later large/small branch depends on this choice.
            prefabName = DisplayMetricsExtensions.calculateRefResolutionBasedOnScreenSizeAndDpi() > 500 ? PREFAB_BIG_SCREEN  : PREFAB_SMALL_SCREEN;

            GameObject go = target.aEx_addChild(IO.loadPrefab(prefabName), false, false);
            map = go.createUiInjectionLinkMap();

            map.setupButton("BackButton", (a) =>
            { 
                backToProjectDetailsScreen(ui);
            });

            // Leaves the floorplan first and then starts the upload flow with the user's
            // Wi-Fi-only setting. The callback schedules the upload to start when internet is
            // available.
            map.setupButton("UploadButton", (a) =>
            {
                GameObject clickedButton = map.getTargetComp<Button>("UploadButton").gameObject;
                backToProjectDetailsScreen(ui);
                ProjectDetails.OnUploadClicked(project, JobWalkSettings.getUploadSettingsWiFiOnlyEnabled(), () =>
                     {

                         TourSyncHelper.startUploadWhenInternetAvailableV2();
                     }, null);
            });

            map.setupButton("MoreButton", (a) =>
            {
                // The location-marker count is passed so the options popup can show it.
                // onFilterUpdate recomputes waypoint visibility with the current
                // FloorplanManagerV2 mode.
                int locationMarkerSum = currentFloorplanSlide.getLocationMarkerSum();
                MenuOverlayV2.show<PopupFloorplanHudOptions>(
                    new PopupFloorplanHudOptions(ui, project, locationMarkerSum)
                    {
                        onFilterUpdate = () =>
                        {
                            AlgoFloorplanManager.filterWaypointVisibility(slideContainer, waypointListGO, fpm.getMode(), hotspotDoneSprite, hotspotSprite, hotspotLocationMarkerSprite);
                        }
                    }, "MenuOverlayV2");
            });

            map.setupButton("SheetsButton", (a) =>
            {
                // Whichever sheet the user picks goes to setCurrentSlide, which reloads the image,
                // the markers and the location-marker hint for that sheet.
                MenuOverlayV2.show<PopupSelectSheet>(
                        new PopupSelectSheet(slideContainer, (selectedSheet) =>
                        {
                            setCurrentSlide(ui, target, selectedSheet);
                        }), "MenuOverlayV2");
                
            });

            // Starts in browse mode. On small screens the capture footer is hidden, and the
            // tutorial or time-travel footer is shown depending on the current mode.
            switchFooter(false);

            // These two handlers only log an error. onWaypointItemClicked,
            // setupWaypointOptionsPrefab and handleClickOnFloorplanV2 set both buttons up again
            // with their real actions once a waypoint or spot is chosen.
            map.setupButton("CaptureButton", (a) =>
            {
                Log.e("CaptureButton clicked! this is wrong!");
            });
            map.setupButton("OptionsButton", (a) =>
            {
                Log.e("OptionsButton clicked! this is wrong!");
            });
            // History stays disabled until a waypoint is selected. setupWaypointOptionsPrefab then
            // enables it only for 360 slides.
            map.setupButton("HistoryButton", (a) =>
            {
                //do nothing
            }).interactable = false;

            // Opens the location-marker how-to. The button starts hidden and is shown only when
            // the selected waypoint carries a location-marker label.
            map.setupButton("HelpButton", (a) =>
             {
                 ui.show(new HowToLocationMarker());
             }).gameObject.aEx_SetActive(false);
            
            map.getTargetComp<Text>("Filter-icon");

            if (isLargeScreen())
            {
                map.getTargetComp<GameObject>("CaptureButtonParent");
                map.getTargetComp<GameObject>("WaypointOptions");

                map.getTargetComp<GameObject>("button-sitestream");

                // activateSiteStreamButtonIfNeeded always hides the site-stream button.
                activateSiteStreamButtonIfNeeded();
                map.getTargetComp<GameObject>("button-move");
                map.getTargetComp<Text>("Label-move");
            }


            // Opening the filter hides the location-marker notification and arrow. filterLabels is
            // built lazily on first use. The popup is shown only when the container has usable
            // labels, and the button's interactable flag uses the same condition.
            map.setupButton("FiltersButton", (a) =>
            {
                map.getTargetComp<GameObject>("HorizontalPanelNotification").aEx_SetActive(false);
                map.getTargetComp<GameObject>("Arrow").aEx_SetActive(false);

                if(slideContainer.labels != null && !slideContainer.labels.allowedToUse.isNullOrEmpty()) {
                    if (filterLabels == null)
                    {
                        initFilterManager();
                    }

                    int locationMarkerSum = currentFloorplanSlide.getLocationMarkerSum();
                    MenuOverlayV2.show<PopupSelectFilter>(
                        new PopupSelectFilter(filterLabels, locationMarkerSum, (selectedFilter, isChecked) =>
                        {
                            // Finds the toggled label by reference. An index of -1 leaves the list
                            // unchanged, but visibility is still recomputed.
                            var indexOfFilter = filterLabels.FindIndex(x => x.first == selectedFilter);
                            if (indexOfFilter >= 0)
                            {
                                filterLabels[indexOfFilter].setSecond(isChecked);
                            }
                            AlgoFloorplanManager.filterWaypointVisibility(slideContainer, waypointListGO, fpm.getMode(), hotspotDoneSprite, hotspotSprite, hotspotLocationMarkerSprite);
                                var selectedFilters = filterLabels.Where(x => x.second == true).ToList();

                                
                            // Filters count as active unless every label is checked. With 5 labels
                            // and 4 checked, the icon gets the highlight colour; with all 5
                            // checked, it returns to white.
                            bool areFiltersActive = selectedFilters != null && selectedFilters.Count != filterLabels.Count;
                            map.getTargetComp<Text>("Filter-icon").color = areFiltersActive ? ColorUtil.HexToColor("F4E83E") : Color.white;
                        }, "Filter"), "MenuOverlayV2");
                }
            }).interactable = slideContainer.labels != null && !slideContainer.labels.allowedToUse.isNullOrEmpty();

            // The tutorial and time-travel footer buttons both open the help and feedback screen.
            map.setupButton("TutorialButton", (a) => { ui.show(new GalroLia.JWUi.VelvatroHelpFeedbackUI()); });
            map.setupButton("TimeTravelButton", (a) => { ui.show(new GalroLia.JWUi.VelvatroHelpFeedbackUI()); });
            

            // Sets the initial camera status text. Later changes arrive through the connect
            // callback and the EVENT_CAM_CONNECT listener registered in the lifecycle callback.
            string camConnectionStatus = Cam360Manager.getConnection().isConnectedToCamera() ? CAM_CONNECTED_TEXT : CAM_NOT_CONNECTED_TEXT;
            setCamConnectionStatusText(camConnectionStatus);
            // Loads the first sheet. Image sizing, marker creation and GPS setup happen in the
            // image-load callbacks, not synchronously here.
            setCurrentSlide(ui, target, currentFloorplanSlide);

            // Runs every time the UI is built, so the filter pairs are reset to the default
            // category labels even if a popup had set them before.
            initFilterManager();

            // When less than 15% of the floorplan image is visible, onFloorplanNotVisible stops
            // the drag and moves the plan back to its centred position.
            IsVisibleOnScreenListener vis = getFloorplanImage().gameObject.aEx_GetOrAddComponent<IsVisibleOnScreenListener>();
            vis.visiblePercentage = 0.15f;
            vis.onVisibilityChecked = onFloorplanNotVisible;

            // The first callback clears the photo sphere, makes sure a camera connection exists,
            // registers the event listeners again and reconciles markers with the container. The
            // second callback only hides the large-screen waypoint options.
            target.aEx_GetOrAddComponent<LifecycleListener>().setup(
                 () =>
                 {
                     PhotoSphereUIV2.getSphereObjSingleton().aEx_destroyAllChildren();

                     // An existing connection is reused, and a new one is created only when none
                     // exists. connect is called only when no camera is attached, and a successful
                     // connect updates the status text.
                     var osc = Cam360Manager.getConnection();
                     if (osc == null)
                     {
                         osc = Cam360Manager.createNewConnection(unregisterOldProviders: false, camConnectionTypeToUse: "osc connection");
                     }
                     if (!osc.isConnectedToCamera())
                     {
                         osc.connect(() =>
                         {
                             setCamConnectionStatusText(CAM_CONNECTED_TEXT);
                         });
                     }

                     // Each listener is removed before it is added, so running this callback
                     // repeatedly leaves one handler per event on target.
                     EventBus.RemoveEventListener(target, AlgoFloorplanManagerHud.EVENT_ON_ITEM_SELECTED_PLACEHOLDER);
                     EventBus.AddEventListener(target, AlgoFloorplanManagerHud.EVENT_ON_ITEM_SELECTED_PLACEHOLDER, (IEnumerable<Pair<TagItem, bool>> selectedItems) =>
                     {
                         // Only updates the filter list while the floorplan image object still
                         // exists. Visibility is recomputed either way.
                         if (getFloorplanImage().gameObject != null)
                         {
                             FilterManager.instance(false).updateList(selectedItems);
                         }
                         AlgoFloorplanManager.filterWaypointVisibility(slideContainer, waypointListGO, fpm.getMode(), hotspotDoneSprite, hotspotSprite, hotspotLocationMarkerSprite);
                     });
                     // add eventlistener for Camera360:
                     EventBus.RemoveEventListener(target, Cam360Manager.EVENT_CAM_CONNECT);
                     System.Action<bool> onCamera360ConnectionChanged = (connected) =>
                     {
                         string connectionStatus = connected ? CAM_CONNECTED_TEXT : CAM_NOT_CONNECTED_TEXT;
                         setCamConnectionStatusText(connectionStatus);
                     };
                     EventBus.AddEventListener(target, Cam360Manager.EVENT_CAM_CONNECT, onCamera360ConnectionChanged);

                     // Markers whose slides were deleted elsewhere are removed first.
                     // loadWaypoints then adds missing markers and refreshes the icons of existing
                     // ones. Without the removal step, a deleted waypoint would stay on the plan.
                     removeWaypointGOwithNoSlide();
                     loadWaypoints(ui, target, currentFloorplanSlide);

                     if (isLargeScreen())
                     {
                         map.getTargetComp<GameObject>("CaptureButtonParent").aEx_SetActive(false);
                     }

                     //bei Wegpunktentfernung Liste und Wegpunktstatus überprüfen
                     AlgoFloorplanManager.filterWaypointVisibility(slideContainer, waypointListGO, fpm.getMode(), hotspotDoneSprite, hotspotSprite, hotspotLocationMarkerSprite);

                 },
                () =>
                {
                    if (isLargeScreen())
                    {
                        map.getTargetComp<GameObject>("WaypointOptions").aEx_SetActive(false);
                    }
                }
                );

            // On teardown, the marker container and the marker map are dropped together, and the
            // camera connection is destroyed if one exists.
            target.aEx_GetOrAddComponent<OnDestroyListener>().onDestroy = () =>
            {
                GetWaypointContainer().aEx_destroy();
                waypointListGO.Clear();
                if (Cam360Manager.getConnection() != null)
                {
                    Cam360Manager.destroyInstance(Cam360Manager.getConnection());
                }
            };
        }

        /// <summary>
        /// The hint and arrow are shown only when the sheet has location markers, and the count is
        /// always written. With 3 markers, both are visible and the text is "3"; with 0, both are
        /// hidden and the text is "0".
        /// </summary>
        private void activateLocationMarkerTooltipIfneeded()
        {
            var locationMarkerSum = currentFloorplanSlide.getLocationMarkerSum() ;

                map.getTargetComp<GameObject>("HorizontalPanelNotification").aEx_SetActive(locationMarkerSum > 0);
                map.getTargetComp<GameObject>("Arrow").aEx_SetActive(locationMarkerSum > 0);
                map.setupText("locationMarker-number", locationMarkerSum.ToString());
        }

        bool isLargeScreen()
        {
            return prefabName == PREFAB_BIG_SCREEN;
        } 

        /// <summary>
        /// Pops screens until a project details or project list screen is on top. If the list is
        /// what remains, details for this project are pushed, so the user always ends on project
        /// details.
        /// </summary>
        void backToProjectDetailsScreen(SimpleUiScreen ui)
        {
            ui.clearHistoryUntilScreenFound(false, (x) => x is VelvatroProjDetailScreenV3 || x is VelvatroProjectListV3);

            var projectListScreenIsShown = ui.getCurrentScreenAs<VelvatroProjectListV3>() != null;
            if (projectListScreenIsShown)
            {
                ui.show(new VelvatroProjDetailScreenV3(project));
            }
        }

        /// ends dragging and sets floorplan back into the screen
        void onFloorplanNotVisible(bool isVisibleOnScreen, bool changedStateFromShownToNotShown)
        {
            GameObject floorplanGo = getFloorplanImage().gameObject;
            // The drag is ended first so DraggableV3 stops moving the plan before
            // setFloorplanPosition writes its localPosition. Only the position changes; the
            // current localScale is kept.
            if (!isVisibleOnScreen)
            {
                floorplanGo.GetComponent<DraggableV3>().OnEndDrag(null);
                setFloorplanPosition(floorplanGo.GetComponent<RectTransform>());
            }

        }
        /// <summary>
        /// Setup filter items and use app defaults
        /// </summary>
        void initFilterManager()
        {
            // Uses the same label condition as the Filters button. Without usable labels,
            // filterLabels is left as it was.
            if (slideContainer.labels != null && !slideContainer.labels.allowedToUse.isNullOrEmpty())
            {
                var filterManager = FilterManager.instance(true);
                filterManager.init(project, slideContainer);

                // The pairs are reset before the category labels are set, so the returned list
                // always starts from the app defaults and never from an earlier selection.
                filterManager.resetFilterLabelPairs();
                filterLabels = filterManager.setFilterLabels(filterManager.createCategoryLabels(true));
            }
        }

        /// <summary>
        /// Switches the displayed sheet. The large-screen capture tooltip and options are hidden
        /// because they point at markers of the previous sheet. The field is updated before loading
        /// because the GPS setup and the hint read currentFloorplanSlide.
        /// </summary>
        void setCurrentSlide(SimpleUiScreen ui, GameObject target, Slide newCurrentSlide)
        {
            if (isLargeScreen())
            {
                map.getTargetComp<GameObject>("WaypointOptions").aEx_SetActive(false);
                map.getTargetComp<GameObject>("CaptureButtonParent").aEx_SetActive(false);
            }
            


            currentFloorplanSlide = newCurrentSlide;
            setSheetNameText(currentFloorplanSlide.slideName);
            loadCurrentFloorplanIntoUi(ui, target, currentFloorplanSlide);

            //check for location marker slide:
            activateLocationMarkerTooltipIfneeded();
            
            
        }

        void loadCurrentFloorplanIntoUi(SimpleUiScreen ui, GameObject target, Slide floorplanSlide)
        {
            Image floorplanImage = getFloorplanImage();
            // The floorplan file comes from the slide's floorplan details inside the project
            // folder.
            FileX floorplanFile = LoadProjectExtension.getFloorplanToShow(floorplanSlide.floorplanDetails, LoadProjectExtension.getProjectFolder(project, true));

            // Two callbacks are passed. The first sizes the image and also sets minimum zoom, the
            // click handler, the markers and GPS. The second only sizes the image and loads the
            // markers. Both rebuild the markers from scratch through loadInitWaypoints.
            floorplanImage.loadImageFullProgressive(floorplanFile, (floorplanSprite) =>
            {
                RectTransform floorImgRt = initFloorplanImgRectTransform(floorplanImage);

                // The fitted scale becomes the minimum zoom, so the user cannot zoom out below the
                // size where the plan fills the canvas. For example, a fitted scale of 0.27 gives
                // a minZoom of 0.27.
                float minZoom = floorImgRt.transform.localScale.x;
                floorplanImage.gameObject.GetComponent<ZoomableViaScale>().minZoom = minZoom;
                          
                floorplanImage.gameObject.aEx_GetOrAddComponent<OnClickCommand>().onClick = (PointerEventData e) =>
                {
                    // The tap is converted to a position local to the floorplan's RectTransform
                    // before being handed to the placement logic.
                    var clickedPosOnSheet = e.getLocalPositionOnClickedRectTransform();
                    handleClickOnFloorplanV2(ui, target, floorplanSlide, clickedPosOnSheet, floorplanImage);
                };
                loadInitWaypoints(ui, target, floorplanSlide);
                                
                setupGpsLogicIfNeeded(floorplanImage);
            }, true, (sprite) =>
            {
                initFloorplanImgRectTransform(floorplanImage);
                loadInitWaypoints(ui, target, floorplanSlide);
            });
        }

        /// <summary>
        /// Shows the user's position only when the current sheet has GPS coordinates. Otherwise the
        /// position marker is removed.
        /// </summary>
        private void setupGpsLogicIfNeeded(Image floorplanImage)
        {
            // add user location to floorplan:
            if (currentFloorplanSlide.floorplanDetails.gpsCoords == null)
            {
                userPosGo.aEx_destroy();
                return;
            }
            //if slide has gps, floorplan must always have gps info, too - otherwise floorplan adjustment doesn't work
            var userLocationOnSheetComp = floorplanImage.gameObject.aEx_GetOrAddComponent<UserLocationOnSheetVisualizer>();
            // The visualizer reads the sheet's GPS data from currentFloorplanSlide, so it is
            // reassigned whenever the sheet changes.
            userLocationOnSheetComp.currentFloorplanSlide = this.currentFloorplanSlide;
            // The position marker is created only once and reused across sheets. With
            // raycastTarget off, taps on it fall through to the floorplan's click handler.
            if (userPosGo == null)
            {
                userPosGo = newItemOnCurrentSheet(
                                    USER_POS_GAMEOBJECT,
                                    Resources.Load<Sprite>("UcMaps/Icons/ic_user_location"),
                                    240);
                userPosGo.aEx_GetOrAddComponent<Image>().raycastTarget = false;
                floorplanImage.gameObject.aEx_addChild(userPosGo, true, false);
            }
            // The marker starts at the sheet centre until the first position update arrives.
            setItemPositionOnCurrentSheet(userPosGo, new Vector2(0.5f, 0.5f));
            userLocationOnSheetComp.userPosGo = userPosGo;
            // Each update moves the marker to the new relative position and rotates it over 0.3 s.
            // The rotation is about the negative z axis, so a positive heading turns it clockwise
            // on screen.
            userLocationOnSheetComp.onUserPositionChanged = (newRelativePos, heading) =>
            {
                //only run if floorplan contains gps coordinates:
                setItemPositionOnCurrentSheet(userPosGo, newRelativePos);
                userPosGo.transform.rotationTo(0.3f, Quaternion.Euler(-Vector3.forward * heading)).autoRemoveOnComplete = true;
            };
        }

        /// <summary>
        /// Full rebuild: every child of the container is destroyed and the map cleared before
        /// loading, so no stale markers or map entries remain. Visibility is applied once all
        /// markers exist.
        /// </summary>
        void loadInitWaypoints(SimpleUiScreen ui, GameObject target, Slide floorplanSlide)
        {
            GetWaypointContainer().aEx_destroyAllChildren();
            waypointListGO.Clear();
            loadWaypoints(ui, target, floorplanSlide);
            //nach Laden von Waypoints, sichtbarkeit/Farbe filtern
            AlgoFloorplanManager.filterWaypointVisibility(slideContainer, waypointListGO, fpm.getMode(), hotspotDoneSprite, hotspotSprite, hotspotLocationMarkerSprite);
        }

        /// <summary>
        /// Incremental load: each hotspot gets a new marker if it has none, otherwise its icon and
        /// scale limits are refreshed. An exception on one hotspot is logged and the loop continues
        /// with the next one.
        /// </summary>
        void loadWaypoints(SimpleUiScreen ui, GameObject target, Slide floorplanSlide)
        {
            if (floorplanSlide == null || floorplanSlide.floorplanDetails == null || floorplanSlide.floorplanDetails.hotspotsV2.isNullOrEmpty())
            {
                return;
            }

            var floorPlanItemCount = floorplanSlide.floorplanDetails.hotspotsV2.Count;
            if (floorPlanItemCount == 0)
            {
                return;
            }
            foreach (FloorplanItem wp in floorplanSlide.floorplanDetails.hotspotsV2)
            {
                try {
                    
                    // The hotspot's sId is resolved to its waypoint slide, and the map tells
                    // whether a marker for it already exists.
                    Slide wpForItem = slideContainer.getSlideForId(wp.sId);
                    GameObject go = getWaypointGOFromList(wpForItem);
                    Sprite icon = getSpriteForWaypoint(wpForItem);
                    if (go == null)
                    {
                        // go is captured by the lambdas and holds the returned marker by the time
                        // any of them fires. A tap goes to normal selection, a finished long press
                        // stores the new position, and a double tap selects the waypoint and
                        // starts a time-travel capture.
                        go = addNewWaypointOnPlan(wp, icon, floorPlanItemCount, (waypointItemClicked) => {
                        
                            onWaypointItemClicked(ui, target, floorplanSlide, waypointItemClicked, wpForItem, go);                            
                        
                        },
                        (newWpPosGo)                =>
                        {
                            onWaypointMovedOnSheet(newWpPosGo, floorplanSlide, wpForItem);
                        },
                        (wpDoubleClicked)           =>
                        {
                            // A double tap clears any previous selection and marks this waypoint
                            // selected without adding a selection frame, then starts a time-travel
                            // capture if the marker is still mapped.
                            deleteOldWaypointClicked();
                            waypointSelected = wpForItem;
                            AlgoFloorplanManager.filterWaypointVisibility(slideContainer, waypointListGO, fpm.getMode(), hotspotDoneSprite, hotspotSprite, hotspotLocationMarkerSprite);

                            var wpItem = getWaypointGOFromList(wpForItem);

                            if (wpItem != null)
                            {
                                addNewTimeTravelChildToSelectedWaypoint(ui, floorplanSlide, wpForItem, go);
                            }

                        });

                        // Only newly created markers are registered. Existing ones are already in
                        // the map.
                        AlgoFloorplanManager.addtoWPList(waypointListGO, go, wpForItem);
                    }
                    else
                    {
                        // The icon is refreshed because time-travel state or marker type may have
                        // changed since the marker was created.
                        go.aEx_GetOrAddComponent<Image>().sprite = icon;
                        setupMaxScaleIfNeeded(floorPlanItemCount, go);
                    }

                    // After a reload, the selection frame is added back to the selected waypoint
                    // unless one is already there. The capture tooltip is repointed on large
                    // screens; on small screens the Help or History parent is shown by marker
                    // type.
                    if (waypointSelected == wpForItem)
                    {
                        if (go != null && go.aEx_GetChild(WAYPOINT_SELECTED_NAME) == null)
                        {

                            addBlockSelectedGameObject(go);

                            if (isLargeScreen())
                            {
                                TooltipPlacer tooltip = getCaptureButtonTooltip();
                                tooltip.targetRt = go.GetComponent<RectTransform>();
                                tooltip.enabled = true;
                            }
                            else
                            {
                                map.getTargetComp<Button>("HelpButton").gameObject.aEx_GetParent().aEx_SetActive(waypointSelected.hasLocationMarkerLabel());
                                map.getTargetComp<Button>("HistoryButton").gameObject.aEx_GetParent().aEx_SetActive(!waypointSelected.hasLocationMarkerLabel());

                            }
                        }
                    }


                }
                catch (Exception ex)
                {
                    Log.e(ex);
                }
                
            }
        }

        /// <summary>
        /// Tapping the waypoint that is already selected (same sId) deselects it and returns. Any
        /// other tap makes it the new selection and switches the footer to capture mode.
        /// </summary>
        private void onWaypointItemClicked(SimpleUiScreen ui, GameObject target, Slide floorplanSlide, GameObject waypointItemClicked, Slide wpForItem, GameObject go)
        {
            if(waypointSelected != null && waypointSelected.sId == wpForItem.sId)
            {
                onWaypointDeselected();
                return;
            }

            if (isLargeScreen())
            {
                map.getTargetComp<GameObject>("WaypointOptions").aEx_SetActive(false);
            }
            // The old frame is removed before the new selection is stored, because
            // deleteOldWaypointClicked looks up the frame through waypointSelected.
            deleteOldWaypointClicked();
            waypointSelected = wpForItem;
            AlgoFloorplanManager.filterWaypointVisibility(slideContainer, waypointListGO, fpm.getMode(), hotspotDoneSprite, hotspotSprite, hotspotLocationMarkerSprite);

            var wpItem = getWaypointGOFromList(wpForItem);

            if (wpItem != null)
            {
                addBlockSelectedGameObject(wpItem);

                    map.getTargetComp<Button>("HelpButton").gameObject.aEx_SetActive(waypointSelected.hasLocationMarkerLabel());
                    map.getTargetComp<Button>("HistoryButton").gameObject.aEx_SetActive(!waypointSelected.hasLocationMarkerLabel());

                // For a location marker, Capture stamps the time, runs the camera check and
                // capture flow, and in its callback drops the marker flag and takes the photo,
                // updating userPosGo's icon and colour. For any other waypoint, it adds a
                // time-travel capture instead.
                map.setupButton("CaptureButton", (a) =>
                {
                    map.getTargetComp<GameObject>("HorizontalPanelNotification").aEx_SetActive(false);
                    map.getTargetComp<GameObject>("Arrow").aEx_SetActive(false);
                    if (waypointSelected.hasLocationMarkerLabel())
                    {
                        waypointSelected.setTimeStamp(ServerDate.getLocalDateTime());

                        onNewSlideCreated(ui, floorplanSlide, waypointSelected, () =>
                        {
                            waypointSelected.removeLocationMarker();

                                triggerPhotoWithoutPreview(waypointSelected, userPosGo);

                            //set icon color
                            userPosGo.GetComponent<Image>().sprite = this.getSpriteForWaypoint(waypointSelected);
                            userPosGo.GetComponent<Image>().color = AlgoFloorplanManager.getActiveWaypointColor(slideContainer); 
                            AlgoFloorplanManager.filterWaypointVisibility(slideContainer, waypointListGO, fpm.getMode(), hotspotDoneSprite, hotspotSprite, hotspotLocationMarkerSprite);
                        
                        });

                            // With preview enabled, userPosGo is destroyed and the selection
                            // cleared right after the capture flow starts, without waiting for its
                            // callback.
                            if (!JobWalkSettings.isPreviewDisabled())
                            {
                                
                                userPosGo.aEx_destroy();
                                onWaypointDeselected();
                            }

                    }
                    else
                    {
                        addNewTimeTravelChildToSelectedWaypoint(ui, floorplanSlide, wpForItem, go);
                    }
                });
                // Shows the capture footer on small screens and hides the tutorial and time-travel
                // footers on both sizes.
                switchFooter(true);
                if (isLargeScreen())
                {
                    TooltipPlacer tooltip = getCaptureButtonTooltip();
                    tooltip.targetRt = waypointItemClicked.GetComponent<RectTransform>();
                    tooltip.enabled = true;
                }
                else
                {
                    map.getTargetComp<Button>("HelpButton").gameObject.aEx_SetActive(waypointSelected.hasLocationMarkerLabel());
                    map.getTargetComp<Button>("HistoryButton").gameObject.aEx_SetActive(!waypointSelected.hasLocationMarkerLabel());

                }
                
                // Binds Options and History to this waypoint. They must be rebound on every
                // selection because their lambdas capture wpForItem.
                setupWaypointOptionsPrefab(ui, target, floorplanSlide, wpForItem);
            }
          
            
        }

        /// <summary>
        /// Options toggles the inline panel on large screens and opens a popup on small ones. In
        /// both cases, the follow-up removes orphaned markers and reloads the sheet's waypoints.
        /// History opens the waypoint's captures and is usable only for 360 slides.
        /// </summary>
        private void setupWaypointOptionsPrefab(SimpleUiScreen ui, GameObject target, Slide floorplanSlide, Slide wpForItem)
        {
            map.setupButton("OptionsButton", (a) =>
            {
                if (isLargeScreen())
                {
                    
                    // Toggles the panel based on whether it is active in the hierarchy at the
                    // moment of the click.
                    map.getTargetComp<GameObject>("WaypointOptions").aEx_SetActive(!map.getTargetComp<GameObject>("WaypointOptions").activeInHierarchy);

                    setupWaypointOptionsForLargeScreen(ui, target, wpForItem, () =>
                    {

                        removeWaypointGOwithNoSlide();
                        loadWaypoints(ui, target, floorplanSlide);
                        map.getTargetComp<GameObject>("WaypointOptions").aEx_SetActive(false);
                        map.getTargetComp<GameObject>("CaptureButtonParent").aEx_SetActive(false);
                    });
                }
                else {
                    
                    MenuOverlayV2.show<PopupWaypointOptions>(
                            new PopupWaypointOptions(ui, project, slideContainer, wpForItem, () =>
                            {
                                removeWaypointGOwithNoSlide();
                                loadWaypoints(ui, target, floorplanSlide);
                            }), "MenuOverlayV2");
                }
            }).gameObject.aEx_SetActive(true);

            map.setupButton("HistoryButton", (a) =>
            {
                AlgoFloorplanManagerHud.onWaypointClickedNoTimetravel(ui, project, slideContainer, wpForItem);
            }).interactable = wpForItem.is360Slide();
        }

        /// <summary>
        /// Binds the large-screen options panel for the selected waypoint. Site stream starts
        /// discovery and sets up streaming only if the camera Wi-Fi client still exists. Move only
        /// shows a hint, because moving is done by the long-press drag set up in
        /// addNewWaypointOnPlan.
        /// </summary>
        private void setupWaypointOptionsForLargeScreen(SimpleUiScreen ui, GameObject target, Slide selectedWaypoint, Action onDeleted)  
        {
            map.getTargetComp<GameObject>("button-sitestream").GetComponent<Button>().setOnClickAction((a) => {
                AlgoFloorplanManagerHud.startSiteStreamDiscovery(ui, target, () =>
                { 

                    if(CameraWiFiClientConnection.instance(false) != null)
                    {
                        AlgoSiteStream.setupSiteStream(ui, project, selectedWaypoint);
                    }else
                    {
                        Log.e("CameraWiFiClientConnection has been destroyed");
                    }

                });
                               
            });

            // The site-stream button is hidden again right after being bound.
            activateSiteStreamButtonIfNeeded();

            map.getTargetComp<GameObject>("button-move").GetComponent<Button>().setOnClickAction((a) => {
                RenraVo.SimpleUi.UI.Toast.show("Please press & hold the waypoint to move it", 16);
                map.getTargetComp<GameObject>("WaypointOptions").aEx_SetActive(false);

            });
            // The label wording depends on whether the waypoint carries a location-marker label.
            string text = selectedWaypoint.hasLocationMarkerLabel() ? "Move location marker" : "Move waypoint";
            map.setupText("Label-move", text);
        }


        void activateSiteStreamButtonIfNeeded()
        {
            map.getTargetComp<GameObject>("button-sitestream").aEx_SetActive(false);
        }


        /// <summary>
        /// Activates the capture button's parent before returning its TooltipPlacer. Callers then
        /// point targetRt at a marker and enable the tooltip.
        /// </summary>
        TooltipPlacer getCaptureButtonTooltip()
        {
            map.getTargetComp<GameObject>("CaptureButtonParent").aEx_SetActive(true);
            return map.getTargetComp<GameObject>("CaptureButtonParent").GetComponent<TooltipPlacer>();
        }

        /// <summary>
        /// Removes the selection frame under the selected marker and any child named
        /// WAYPOINT_SELECTED_NAME directly under the container, which is the provisional marker
        /// from a sheet tap. A new selection or tap therefore discards an uncaptured placement.
        /// </summary>
        void deleteOldWaypointClicked()
        {
            
            if (waypointSelected != null)
            {
                var wpGo = getWaypointGOFromList(waypointSelected);
                if(wpGo != null)
                {
                    GameObject selectedChild = wpGo.aEx_GetChild(WAYPOINT_SELECTED_NAME);
                    selectedChild.aEx_destroy(immediate: true);
                }
            }

            GameObject selectedGo = GetWaypointContainer().aEx_GetChild(WAYPOINT_SELECTED_NAME);
            selectedGo.aEx_destroy();
            waypointSelected = null;
        }

        /// <summary>
        /// Drops markers whose slide no longer exists in the container. The marker is found by its
        /// GameObject name, which is why markers are named "WP_" + sId.
        /// </summary>
        void removeWaypointGOwithNoSlide()
        {
            for (int i = 0; i < waypointListGO.Count(); i++)
            {
                 var wp = waypointListGO.getForwardElementAt(i);
             
                    if (slideContainer.getSlideForId(wp.Value.sId) == null)
                    {
                        GetWaypointContainer().aEx_GetChild(wp.Key.name).aEx_destroy();
                        waypointListGO.RemoveForwardElement(wp);
                        // Stepping back keeps the index on the entry that moved into the removed
                        // slot. With A, B, C and B orphaned, B is removed at i = 1, i becomes 0
                        // and then 1, so C is still checked.
                        i--;
                    }

            }
        }

        /// <summary>
        /// Looks the marker up through the reverse side of the map, keyed by the slide object.
        /// </summary>
        GameObject getWaypointGOFromList(Slide selectedWpSlide)
        {
            return waypointListGO.Reverse[selectedWpSlide];
        }

        /// <summary>
        /// Adds a frame child named WAYPOINT_SELECTED_NAME. It is sized 1×1 like the marker's own
        /// rect from newItemOnCurrentSheet, so it covers the marker at the marker's scale.
        /// </summary>
        static void addBlockSelectedGameObject(GameObject key)
        {
            GameObject blockSelectedGO = new GameObject(WAYPOINT_SELECTED_NAME);
            blockSelectedGO.aEx_GetOrAddComponent<Image>().sprite = Resources.Load<Sprite>("UcHoloplayer/Icons/white/ic_waypoint_block_selected");
            blockSelectedGO.aEx_GetOrAddComponent<Image>().color = UcHoloplayer.Constants.colorWaypointBlockSelected;
            
            key.aEx_addChild(blockSelectedGO, false, false);
            blockSelectedGO.GetComponent<RectTransform>().SetWidth(1f);
            blockSelectedGO.GetComponent<RectTransform>().SetHeight(1f);
        }

        /// <summary>
        /// AR-without-marker slides with a location-marker label always get the marker icon.
        /// Everything else gets the done icon when isInTimeTravelMode holds for the current mode,
        /// start time and maximum interval, and the plain icon otherwise.
        /// </summary>
        Sprite getSpriteForWaypoint(Slide selectedWpSlide)
        {
            var icon = hotspotSprite;
            Sprite markerIcon = hotspotLocationMarkerSprite;


            if ( selectedWpSlide.isArWithoutMarkerSlide() && selectedWpSlide.hasLocationMarkerLabel())
            {
                icon = markerIcon;
                return icon;
            }

            //grünen Wegpunkt wenn im TimeTravelModus
            bool inTimeTravelMode = AlgoFloorplanManager.isInTimeTravelMode(selectedWpSlide, fpm.getMode(), FloorplanManagerV2.timeTravelStartTime, FloorplanManagerV2.instance(false).getMaxTimetravelIntervalInH());

            icon = inTimeTravelMode ? hotspotDoneSprite : hotspotSprite;

            return icon;
        }

        /// <summary>
        /// Sizes the RectTransform to the sprite's pixel size and moves the pivot to the
        /// bottom-left corner, so localPosition is the plan's lower-left corner. It then fits and
        /// centres the plan and applies the returned factor as its scale.
        /// </summary>
        static RectTransform initFloorplanImgRectTransform(Image floorplanImage)
        {
            Vector2 floorPlanImageSize = floorplanImage.sprite.rect.size;
            RectTransform floorplanRectTransform = floorplanImage.gameObject.aEx_GetOrAddComponent<RectTransform>();
            floorplanRectTransform.SetSize(floorPlanImageSize);
            floorplanRectTransform.pivot = new Vector2(0, 0);
           
            float scaleFactor = setFloorplanPosition(floorplanRectTransform);
            floorplanRectTransform.localScale = default(Vector3).setTo(scaleFactor);
            return floorplanRectTransform;
        }

        /// <summary>
        /// Calculates the ratio of image size to rt size, and sets the image into its center.
        /// </summary>
        /// <param name="rt">floorplan image</param>
        /// <returns>scale factor</returns>
        static float setFloorplanPosition(RectTransform rt)
        {
            var floorplanSize = rt.GetSize();
            var spaceRt = rt.gameObject.aEx_getComponentInParents<Canvas>().GetComponent<RectTransform>();
            var scale = spaceRt.lossyScale;
            var maxSpaceSide = System.Math.Min(spaceRt.GetSize().x, spaceRt.GetSize().y);
            var maxPlanSide = System.Math.Max(floorplanSize.x, floorplanSize.y);
            // Example: a 1080×1920 canvas and a 4000×3000 plan give a shortest canvas side of 1080
            // and a longest plan side of 4000, so the factor is 0.27. The plan becomes 1080×810,
            // and localPosition (-540, -405) centres it on the parent's origin.
            var scaleFactor = maxSpaceSide / maxPlanSide;

            rt.localPosition = new Vector3(-floorplanSize.x * scaleFactor / 2, -floorplanSize.y * scaleFactor / 2);
            return scaleFactor;
        }
        
        [Obsolete("use V2", true)]
        void handleClickOnFloorplan(SimpleUiScreen ui, Slide floorplanSlide, Vector2 clickedPosOnSheet, Image floorplanImage)
        {
            // Creates a slide at the tapped absolute position through the overload below, adds its
            // marker and starts a time-travel capture straight away.
            handleClickOnFloorplan(floorplanImage.gameObject, clickedPosOnSheet, (newWaypoint) =>
            {
                if (newWaypoint != null)
                {
                    FloorplanItem waypointItem = newWaypoint.getFloorplanItem();
                    GameObject wpItemGo = null;
                    Sprite icon = this.getSpriteForWaypoint(newWaypoint);

                    wpItemGo = addNewWaypointOnPlan(waypointItem, icon, floorplanSlide.floorplanDetails.hotspotsV2.Count, (newWaypointCreated) =>
                    {
                                //Add timetravel children

                                addNewTimeTravelChildToSelectedWaypoint(ui, floorplanSlide, newWaypoint, wpItemGo);

                                }, (newWpPosGo) =>
                    {
                                //May be called, also when a single click is detected
                                onWaypointMovedOnSheet(newWpPosGo, floorplanSlide, newWaypoint);
                            },
                            (wpDoubleClicked) =>
                            {
                                addNewTimeTravelChildToSelectedWaypoint(ui, floorplanSlide, newWaypoint, wpItemGo);

                            });


                    addNewTimeTravelChildToSelectedWaypoint(ui, floorplanSlide, newWaypoint, wpItemGo);
                }
            });
        }
        /// <summary>
        /// A tap on the sheet clears any selection and places a provisional marker at the tapped
        /// point. No slide exists yet: Capture or a double tap creates it at the marker's current
        /// position. A single tap on the provisional marker deselects until the slide exists, after
        /// which it selects like any waypoint.
        /// </summary>
        void handleClickOnFloorplanV2(SimpleUiScreen ui, GameObject target, Slide floorplanSlide, Vector2 clickedPosOnSheet, Image floorplanImage)
        {
            deleteOldWaypointClicked();
            AlgoFloorplanManager.filterWaypointVisibility(slideContainer, waypointListGO, fpm.getMode(), hotspotDoneSprite, hotspotSprite, hotspotLocationMarkerSprite);
            //place yourself on WP_scene button starts waypoint capture
            var userPosGo = newItemOnCurrentSheet(
                                "selected",
                                //here you can change the icon on the floorplan
                                Resources.Load<Sprite>("UcHoloplayer/Icons/white/ic_waypoint_placed"),
                                240);

            // The local userPosGo shadows the field, so from here on it means the provisional
            // marker, not the GPS position marker.
            GameObject newWp = GetWaypointContainer().aEx_addChild(userPosGo, true, false);

            //adapt size of new waypoint object to the others
            if (GetWaypointContainer().aEx_GetChildCount() > 20)
            {
                // Above 20 markers, the scale and scale limits are copied from the first marker so
                // the new one matches neighbours that setupMaxScaleIfNeeded has shrunk.
                GameObject exWaypoint = GetWaypointContainer().aEx_GetChild(0);
                newWp.transform.localScale = exWaypoint.transform.localScale;
                var newWpLSTSComp = newWp.GetComponent<LockToScreenSizeV2>();
                var oldWpLSTSComp = exWaypoint.GetComponent<LockToScreenSizeV2>();
                if(oldWpLSTSComp != null) {
                    newWpLSTSComp.maxScaleFactor = oldWpLSTSComp.maxScaleFactor;
                    newWpLSTSComp.initialLocalScale = oldWpLSTSComp.initialLocalScale;
                    newWpLSTSComp.initialGlobalScale = oldWpLSTSComp.initialGlobalScale;
                }
                
            }
            
            // The tap is stored as a sheet-relative position and then turned back into an anchored
            // position, so the marker sits exactly where loaded waypoints with the same relative
            // position would.
            Float4 relativePosOnSheet = AlgoFloorplanManager.toRelativeV2(clickedPosOnSheet, getSheetSize().x, getSheetSize().y);
            setItemPositionOnCurrentSheet(userPosGo, new Vector2(relativePosOnSheet.x, relativePosOnSheet.y));

            // Until a slide exists, a tap on the provisional marker only clears the selection.
            DraggableV3 allowMovingWaypointOnLongPress = userPosGo.AddComponent<DraggableV3>() as DraggableV3;
            allowMovingWaypointOnLongPress.onClick.AddListener(() => {

                    onWaypointDeselected();
                    
            });

            // Runs after a photo is taken for the new slide. It gives the slide the default label
            // if needed, binds Options and History to it, and replaces the tap handler so the
            // marker now selects like any saved waypoint.
            Action<Slide> onImageCapturePreviewDisabled = (Slide selectedWaypoint) =>
            {
                slideContainer.copyDefaultLabelIfNeeded(selectedWaypoint);
                setupWaypointOptionsPrefab(ui, target, floorplanSlide, selectedWaypoint);

                allowMovingWaypointOnLongPress.onClick.RemoveAllListeners();
                allowMovingWaypointOnLongPress.onClick.AddListener(() =>
                {
                    var waypointSelected = selectedWaypoint;
                    onWaypointItemClicked(ui, target, floorplanSlide, newWp, waypointSelected, newWp);
                });
            };

            allowMovingWaypointOnLongPress.isDoubleClickEnabled = true;
            allowMovingWaypointOnLongPress.onDoubleClick.AddListener(() =>
            {
                // The position is read again from the marker because it may have been dragged
                // since it was placed.
                relativePosOnSheet = AlgoFloorplanManager.toRelativeV2(userPosGo.transform.localPosition, getSheetSize().x, getSheetSize().y);
                triggerNewWaypoint(ui, floorplanSlide, userPosGo, relativePosOnSheet, onImageCapturePreviewDisabled);
            });


            // On large screens the capture tooltip is anchored to the provisional marker and any
            // open options panel is closed.
            if (isLargeScreen()) {
                TooltipPlacer tooltip = getCaptureButtonTooltip();
                tooltip.targetRt = newWp.GetComponent<RectTransform>();
                tooltip.enabled = true;
                map.getTargetComp<GameObject>("WaypointOptions").aEx_SetActive(false);
            }

            map.setupButton("CaptureButton", (a) =>
            {
                map.getTargetComp<GameObject>("HorizontalPanelNotification").aEx_SetActive(false);
                map.getTargetComp<GameObject>("Arrow").aEx_SetActive(false);
                // Capture does the same as a double tap and also hides the location-marker
                // notification.
                relativePosOnSheet = AlgoFloorplanManager.toRelativeV2(userPosGo.transform.localPosition, getSheetSize().x, getSheetSize().y);
                triggerNewWaypoint(ui, floorplanSlide, userPosGo, relativePosOnSheet, onImageCapturePreviewDisabled);

            });

            // Options and History have nothing to act on until the slide is created, so Options is
            // hidden and History disabled.
            map.setupButton("OptionsButton", (a) =>
            {
                return;
            }).gameObject.aEx_SetActive(false);


            
            map.setupButton("HistoryButton", (a) =>
            {
                return;
            }).interactable = false ;

            switchFooter(true);
        }

        /// <summary>
        /// Clears the selection and hides the capture controls. On small screens only the capture
        /// footer is turned off; the tutorial and time-travel footers are not touched here.
        /// </summary>
        private void onWaypointDeselected()
        {
            deleteOldWaypointClicked();
            if (isLargeScreen()) {
                map.getTargetComp<GameObject>("WaypointOptions").aEx_SetActive(false);
                map.getTargetComp<GameObject>("CaptureButtonParent").aEx_SetActive(false);

            } else
            {
                map.getTargetComp<GameObject>("CaptureFooter").aEx_SetActive(false);

            }
        }

        /// <summary>
        /// Creates the waypoint slide at the given relative position. A null result stops
        /// everything. After the camera check and capture flow, the callback takes the photo,
        /// recolours the marker and renames it "WP_" + sId so removeWaypointGOwithNoSlide can find
        /// it, registers it and reapplies filters.
        /// </summary>
        void triggerNewWaypoint(SimpleUiScreen ui, Slide floorplanSlide, GameObject userPosGo, Float4 relativePosOnSheet,
            Action<Slide> onImageCaptured)
        {
            AlgoFloorplanManager.createSlideWithRelativePos(floorplanSlide, slideContainer, relativePosOnSheet, (selectedWaypoint) =>
            {
                if (selectedWaypoint != null)
                {
                    onNewSlideCreated(ui, floorplanSlide, selectedWaypoint, () =>
                    {
                        triggerPhotoWithoutPreview(selectedWaypoint, userPosGo);
                        //set icon color
                        userPosGo.GetComponent<Image>().sprite = this.getSpriteForWaypoint(selectedWaypoint);
                        userPosGo.GetComponent<Image>().color = AlgoFloorplanManager.getActiveWaypointColor(slideContainer);

                        //set name of the waypoint
                        userPosGo.name = "WP_" + selectedWaypoint.sId;

                        AlgoFloorplanManager.addtoWPList(waypointListGO, userPosGo, selectedWaypoint);
                        AlgoFloorplanManager.filterWaypointVisibility(slideContainer, waypointListGO, fpm.getMode(), hotspotDoneSprite, hotspotSprite, hotspotLocationMarkerSprite);

                        onImageCaptured?.Invoke(selectedWaypoint);
                    });

                    // With preview enabled, the marker is destroyed and the selection cleared as
                    // soon as the flow starts. The marker added in the callback then refers to a
                    // destroyed object.
                    if (!JobWalkSettings.isPreviewDisabled())
                    {
                        userPosGo.aEx_destroy();
                        onWaypointDeselected();
                    }
                }

            });

        }

        /// <summary>
        /// The capture footer exists only in the small-screen prefab. The info footers are switched
        /// on both sizes.
        /// </summary>
        private void switchFooter(bool isCaptureMode)
        {
            if (prefabName == PREFAB_SMALL_SCREEN) { 
                map.getTargetComp<GameObject>("CaptureFooter").aEx_SetActive(isCaptureMode);
            }
            switchInfoFooter(isCaptureMode);
        }

        /// <summary>
        /// In capture mode both info footers are hidden. Otherwise exactly one is shown: the
        /// time-travel footer in timetravel mode and the tutorial footer in any other mode.
        /// </summary>
        private void switchInfoFooter(bool isCaptureMode)
        {
            var isTimeTravelMode = FloorplanManagerV2.instance(true).getMode() == FloorplanManagerV2.Mode.timetravel;

            map.getTargetComp<GameObject>("TutorialFooter").aEx_SetActive(!isCaptureMode && !isTimeTravelMode);
            map.getTargetComp<GameObject>("TimeTravelFooter").aEx_SetActive(!isCaptureMode && isTimeTravelMode);
        }

        /// <summary>
        /// Stores a dragged marker's new sheet-relative position on the waypoint for the current
        /// sheet. It then sets the project back to TOUR_STATUS_INIT and updates the container
        /// status.
        /// </summary>
        void onWaypointMovedOnSheet(GameObject newWpPosGo, Slide floorplanSlide, Slide waypoint)
        {

            float floorWp_w = getSheetSize().x;
            float floorWp_h = getSheetSize().y;

            var oldPos = waypoint.getPositionOnFp(currentFloorplanSlide);

            var newPos = AlgoFloorplanManager.toRelativeV2(newWpPosGo.transform.localPosition, floorWp_w, floorWp_h);

            waypoint.setPositionOnFp(newPos, currentFloorplanSlide);

            project.setStatus(HoloStatus.TOUR_STATUS_INIT);

            slideContainer.updateStatus(project);
        }

        /// <summary>
        /// Nothing happens for users restricted from time travel; they see the upgrade dialog
        /// instead. Allowed users go through the camera check, a new time-travel child slide is
        /// created, and the photo is taken for it on marker go.
        /// </summary>
        void addNewTimeTravelChildToSelectedWaypoint(SimpleUiScreen ui, Slide floorplanSlide, Slide selectedWpSlide, GameObject go)
        {
            if (!showErrorIfUserIsNotAllowedToDoTimetravel(ui, project))
            {
                AlgoFloorplanManagerHud.checkIfCameraConnected(() => {

                    AlgoFloorplanManagerHud.createNewTimetravelChildSlide(ui, project, slideContainer, selectedWpSlide, (wp) =>
                    {
                        triggerPhotoWithoutPreview(wp, go);
                    });
                 });
            }
        }

        /// <summary>
        /// Returns true when the user is restricted and shows the upgrade dialog in that case. With
        /// no logged-in user, it returns false and shows nothing.
        /// </summary>
        static bool showErrorIfUserIsNotAllowedToDoTimetravel(SimpleUiScreen ui, Project proj)
        {
            var loggedInUser = UcHoloplayer.UI.UserManager.InstanceV2(ui).loggedInUser;
            var hasUserTimetravelRestirction = loggedInUser != null && !loggedInUser.timetravelAllowed(proj);
            if (hasUserTimetravelRestirction)
            {
                ProjectDetails.showTimeTravelUpgradeDialogBox(proj.name, ui, loggedInUser.isInactiveUser());
            }
            return hasUserTimetravelRestirction;
        }

        /// <summary>
        /// The parameter named triggerPhotoWithoutPreview shadows the method of the same name. It
        /// is the callback handed to onWaypointClickedNoTimetravel after the camera check, with
        /// false as the extra argument.
        /// </summary>
        void onNewSlideCreated(SimpleUiScreen ui, Slide floorplanSlide, Slide selectedWpSlide, Action triggerPhotoWithoutPreview)
        {
            
            AlgoFloorplanManagerHud.checkIfCameraConnected(() =>
            {
                Slide selectedWp = selectedWpSlide;
                
                AlgoFloorplanManagerHud.onWaypointClickedNoTimetravel(ui, project, slideContainer, selectedWpSlide, false, triggerPhotoWithoutPreview);
            });
            
        }

        /// <summary>
        /// Takes the photo for wp and, in timetravel mode, may switch go to the done icon. The last
        /// callback calls this method again with the same arguments, so a repeat starts a full new
        /// capture.
        /// </summary>
        void triggerPhotoWithoutPreview(Slide wp, GameObject go)
        {
            Action processCompleted = () => { };

            OscApiHelper.takePhotoOscV3(slideContainer, project, wp, true, () =>
            {
                var mode = FloorplanManagerV2.instance(false).getMode();
                var maxHours = FloorplanManagerV2.instance(false).getMaxTimetravelIntervalInH();


                if(mode == FloorplanManagerV2.Mode.timetravel) {
                    // The hours from the time-travel start to the capture decide the icon. With
                    // maxHours 24, timeDiff 2 sets the done sprite through the second test;
                    // timeDiff -5 leaves the icon unchanged, since neither test holds.
                    var timeDiff = wp.calcTimeDiffInHTo(FloorplanManagerV2.timeTravelStartTime);
                    if (maxHours < timeDiff || timeDiff > 0)
                    {
                        go.aEx_GetOrAddComponent<Image>().sprite = hotspotDoneSprite;
                    }
                }

            }, ref processCompleted,null, () =>
            {
                //repeat now
                triggerPhotoWithoutPreview(wp, go);
            });
        }

        //wp adding
        void handleClickOnFloorplan(GameObject parent, Vector2 clickedPosOnSheet,  Action<Slide> onWaypointCreated)
        {
            // Creates the slide from the absolute tap position and the sheet size, then hands it
            // to the callback right away. A null slide is passed on as is.
            Slide wp = AlgoFloorplanManager.createSlideWithAbsolutePos(this.currentFloorplanSlide, slideContainer, clickedPosOnSheet, getSheetSize());
            onWaypointCreated?.Invoke(wp);
            
        }

        /// <summary>
        /// Creates a marker named "WP_" + sId at the hotspot's relative position with the active
        /// colour and scale limits. Any existing DraggableV3 is removed first, so the fresh
        /// component carries only these listeners. A long press vibrates and starts dragging, and
        /// its end reports the move.
        /// </summary>
        GameObject addNewWaypointOnPlan(FloorplanItem wp, Sprite waypointIcon, int wpCount, Action<GameObject> onWpClick, Action<GameObject> onWaypointMoved, Action<GameObject> onWpDoubleClick)
        {
            GameObject waypointItemGo = newItemOnCurrentSheet(
                                "WP_" + wp.sId,
                                waypointIcon,
                                240);

            GetWaypointContainer().aEx_addChild(waypointItemGo, true, false);
            setItemPositionOnCurrentSheet(waypointItemGo, wp.GetPosition());
            waypointItemGo.GetComponent<Image>().color = AlgoFloorplanManager.getActiveWaypointColor(slideContainer);



            setupMaxScaleIfNeeded(wpCount, waypointItemGo);

            waypointItemGo.aEx_RemoveComponent<DraggableV3>();
            DraggableV3 draggable = waypointItemGo.AddComponent<DraggableV3>() as DraggableV3;
            draggable.onClick.AddListener(() =>
            {
                onWpClick(waypointItemGo);
            });
            draggable.isDoubleClickEnabled = true;
            draggable.onDoubleClick.AddListener(() =>
            {
                onWpDoubleClick(waypointItemGo);
            });
            draggable.startDragAfterLongpress = true;
            draggable.onLongPressStart.AddListener(() => {

                CommandDeviceVibrate.vibrateOnce();
            });
            draggable.onLongPressEnd.AddListener(() => {
                onWaypointMoved(waypointItemGo);
            });

            return waypointItemGo;
        }

        /// <summary>
        /// Below 20 waypoints, the maximum scale is the marker's current largest scale component;
        /// from 20 upward it comes from getMaxScale. If the lock script has no initial scale yet
        /// and the map holds more than one entry, both initial scales are copied from the
        /// container's first child.
        /// </summary>
        private void setupMaxScaleIfNeeded(int wpCount, GameObject waypointItemGo)
        {
            float maxScaleFactor = waypointItemGo.GetComponent<RectTransform>().localScale.getMax();
            if (wpCount >= 20)
            {
                maxScaleFactor = getMaxScale(wpCount);
            }

            var lockToScreenScript = waypointItemGo.aEx_GetOrAddComponent<LockToScreenSizeV2>();
            lockToScreenScript.maxScaleFactor = maxScaleFactor;
            
            if(lockToScreenScript.initialLocalScale == 0f && waypointListGO.Count() > 1)
            {
                //take over from other waypoints if not set
                var lockToScreenScriptExisting = GetWaypointContainer().aEx_GetChild(0).GetComponent<LockToScreenSizeV2>();
               
                lockToScreenScript.initialLocalScale = lockToScreenScriptExisting.initialLocalScale;
                lockToScreenScript.initialGlobalScale = lockToScreenScriptExisting.initialGlobalScale;
               
            }
        }

        /// <summary>
        /// Quadratic in the waypoint count: 20 gives about 0.859, 50 about 0.596 and 100 about
        /// 0.279. The curve falls to its lowest value near 179 (about 0.088) and rises again beyond
        /// that, for example about 0.531 at 300.
        /// </summary>
        static float getMaxScale(int wpCount)
        {
            return 1.065325f - 0.01090952f * wpCount + 0.00003043290f * Mathf.Pow(wpCount, 2);
        }

        /// <summary>
        /// Every marker is a 1×1 rect scaled by iconSize times the user's waypoint-size setting;
        /// for example 240 × 0.5 gives a scale of 120. Bottom-left anchors make anchoredPosition
        /// measure from the sheet's lower-left corner.
        /// </summary>
        GameObject newItemOnCurrentSheet(string goName, Sprite icon, int iconSize = 240)
        {
            GameObject go = new GameObject(goName);
            RectTransform rt = go.aEx_GetOrAddComponent<RectTransform>();
            rt.SetSize(Vector2.one);
            rt.localScale = default(Vector3).setTo(iconSize * JobWalkSettings.getWpSize());
            rt.anchorMin = new Vector2(0, 0);
            rt.anchorMax = new Vector2(0, 0);
            go.aEx_GetOrAddComponent<UnityEngine.UI.Image>().sprite = icon;
            go.aEx_GetOrAddComponent<LockToScreenSizeV2>();
            return go;
        }

        /// <summary>
        /// Relative coordinates are scaled by the sheet size: (0.5, 0.5) on a 2000×1000 sheet gives
        /// an anchored position of (1000, 500).
        /// </summary>
        void setItemPositionOnCurrentSheet(GameObject itemGo, Vector2 relativePosition)
        {
            itemGo.GetComponent<RectTransform>().anchoredPosition = Vector2.Scale(relativePosition, getSheetSize());
        }

        /// <summary>
        /// The sheet size is the waypoint container's rect size. Relative and absolute positions
        /// are converted with it, so markers only line up if the container matches the image.
        /// </summary>
        Vector2 getSheetSize()
        {
            return GetWaypointContainer().GetComponent<RectTransform>().GetSize();
        }
        /// <summary>
        /// The container is looked up by name on each call rather than cached.
        /// </summary>
        GameObject GetWaypointContainer()
        {
            return map.getGameObject("WaypointContainer");
        }

        //setUiText

        public Image getFloorplanImage()
        {
            return map.getTargetComp<Image>("FloorplanImage");
        }
        void setSheetNameText(string sheetName)
        {
            map.setupText("SheetNameCaption", sheetName);
        }

        void setCamConnectionStatusText(string camConnectionStatus)
        {
            map.setupText("CamConnectionStatusText", camConnectionStatus);
        }
        
        /// <summary>
        /// Each read returns FloorplanManagerV2.instance(true); calls such as fpm.getMode() always
        /// ask the manager for the current mode.
        /// </summary>
        FloorplanManagerV2 fpm {
            get {
                return FloorplanManagerV2.instance(true);
            }
        }
    }
}
