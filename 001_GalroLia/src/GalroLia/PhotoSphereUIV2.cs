/*
 * Drives a screen that shows one slide's 360° photo sphere. On it the user can take or retake that
 * photo over a camera connection, rename the slide, pick its categories, attach photos and add
 * links to other rooms. createUi builds the view from the PhotoSphereUIV2 prefab through a
 * UiInjectionLinkMap. It then either renders the existing sphere with showPhotosphere or starts a
 * capture with triggerTakePhoto, whose finish callback renders it. Nodes added later go through
 * showNodeInSphere, and node objects built by the HoloConfig loader are made draggable and get a
 * delete dialog on click. The constructor raises the target frame rate and cleanUp restores it;
 * the root's destroy listener runs onDisable, which cancels camera requests and empties the shared
 * sphere object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.UI.Tooltips;
using UcHoloplayer.DataModel;
using UcHoloplayer.Controller;
using UnityEngine;
using UnityEngine.UI;
using RenraVo.SimpleUi.Commands;
using UnityEngine.EventSystems;
using RenraVo.SimpleUi.Controls;
using GalroLia.Algorithms;
using UnityEngine.Events;
using UcInput;
using UcCamera;
using UcGoogleAnalytics;
using GalroLia.Osc;
using UcHoloManager.UI;

namespace GalroLia
{
    /// <summary>
    /// A UiScreen whose fields hold the slide being edited and the widgets found in the prefab.
    /// Most methods assume createUi has already filled uiMap, toolbarVertical and the other prefab
    /// lookups.
    /// </summary>
    public class PhotoSphereUIV2 : UiScreen
    {
        /// <summary>
        /// Edge length used to scale the sphere in resetSpherePose, and also passed as the last
        /// argument to every TransparentOverlay.showOverlay call in this class.
        /// </summary>
        private const  int    SPHERE_SIZE             = 200;
        private const  int    SPHERE_SUBDIVISIONS     = 4;
        private const  float  SPHERE_RADIUS           = 1f;
        /// <summary>
        /// Key of the user value that addLinkSuggestion sets on each suggestion object, so
        /// destroyAllExitingLinkSuggestions can find those objects among the slide's children.
        /// </summary>
        private const  string LINK_SUGGESTION_GO      = "LinkSuggestionGo";
        /// <summary>
        /// Distance from the origin at which new links and suggestions are placed:
        /// getPosInCurrentSphere and estimateLinkPosition both scale a unit direction by this
        /// value.
        /// </summary>
        private const  float  LINK_DISTANCE           = 25f;
        private const  float  LINK_SCALE              = 1f;

        private Slide              currentSlide;
        private SlideContainer     slideContainer;
        /// <summary>
        /// Frame-rate target that was active before this screen raised it; cleanUp writes it back.
        /// </summary>
        private int                currentTargetFrameRate;
        private UnityAction<GameObject> onRetakeFirstWaypointImage;
        private UnityAction<GameObject> onConfirmFirstWaypointImage;
        private GameObject         infoTextGO;

        /// <summary>
        /// Cancel action that OscApiHelper.takePhotoOscV3 can store through its ref parameter.
        /// onCancelCurrentOscRequest invokes it if it is set.
        /// </summary>
        private Action currentOscCancelCmd;

        private GameObject          northVec;
        private UcHoloplayer.DataModel.Project project;
        private Slide               currentFloorplanSlide;
        private bool                showTooltipText;

        private Text categoriesSumTextComp;
     
        /// <summary>
        /// Static, so it is shared by every instance. showLinkToOtherSlideUi clears it only for the
        /// duration of its ui.show call, which keeps DestroyPreviewSingletonGO from destroying the
        /// sphere while that call runs.
        /// </summary>
        private static bool destroyPrewievOnDisable = true;
        /// <summary>
        /// Set only when createUi opens a slide that has no photo yet. When the screen's lifecycle
        /// listener ends, this flag decides whether the slide's used labels are copied back into
        /// the FilterManager defaults.
        /// </summary>
        private        bool newPictureTakenMode;
        private        GameObject tooltipParent;
        private        GameObject uiGo;
        private        UiInjectionLinkMap uiMap;
        private        GameObject toolbarVertical;
        private        CameraWiFiClientConnection camWifiClientConnection;

        /// <summary>
        /// Only stores its arguments and fetches the camera connection; all UI work waits for
        /// createUi. The frame rate is raised first so that cleanUp always has a value to restore.
        /// </summary>
        public PhotoSphereUIV2(Slide slideToShow, Slide currentFloroplanSlide, SlideContainer tour, UcHoloplayer.DataModel.Project proj, bool showTooltipText)
        {
            this.upgradeFrameRate();
            this.project = proj;
            this.currentSlide = slideToShow;
            this.slideContainer = tour;
            this.currentFloorplanSlide = currentFloroplanSlide;
            this.showTooltipText = showTooltipText;
            // May be null. onDisable treats null as the case in which it decides whether the slide
            // is removed or queued for slicing.
            this.camWifiClientConnection = CameraWiFiClientConnection.instance(false);
        }

        private void trackEvent(string eventName) {
            AnalyticsHelper.TrackScreenEvent(this.getScreenName(), eventName);
        }

        /// <summary>
        /// Saves the current Application.targetFrameRate before forcing 60, so that cleanUp can
        /// undo the change.
        /// </summary>
        private void upgradeFrameRate()
        {
            this.currentTargetFrameRate = Application.targetFrameRate;
            Application.targetFrameRate = 60;
        }

        /// <summary>
        /// Renders currentSlide into the shared sphere singleton. retake decides whether the header
        /// retake button may become interactable once the slide object is live, and target is the
        /// object that carries the deferred error handling.
        /// </summary>
        private void showPhotosphere(SimpleUiScreen ui, SimpleUiFactory f, bool retake, GameObject target){
            HoloConfig holoConfig = new HoloConfig(new UcModelLoader.ModelLoader(), this.newDownloadQueue());
            holoConfig.show = true;
    
            // Additions: taken photos and goto slide buttons
            var clickCommands = new Dictionary<Node, UnityAction<GameObject>>();
            // Builds a click command ahead of time for every node on the slide. The loader
            // callback below then only has to look one up for the node it is creating.
            for (int i = 0; i < currentSlide.nodes.Count; i++) {
                Node node = currentSlide.nodes[i];

                // If this is a ModelGroup, we need to apply the command to each
                // of the child nodes, which is what the holoConfig loader needs
                if (node.type.Equals("ModelGroup")) {
                    // ModelGroup has child nodes
                    foreach(Node child in node.nodes) {
                        clickCommands[child] = this.addOnClickCommandToNode(child, f);
                    }
                }
                // Otherwise, just normal addOnClickCommands
                else {
                    clickCommands[node] = this.addOnClickCommandToNode(node, f);
                }
            }

            // TryGetValue leaves cmd null for a node that has no entry.
            // enableDraggingOfGeneratedNodeObject accepts that and only skips the click wiring, so
            // such nodes are still draggable.
            holoConfig.onCreateCommandForNode = (n, file, go) => {
                UnityAction<GameObject> cmd;
                clickCommands.TryGetValue(n, out cmd);
                return enableDraggingOfGeneratedNodeObject(n, cmd)(n, file, go);
            };

            // The error callback defers to the next update on target. It swaps the loading text
            // for the "no sphere" message instead of changing the UI from inside the loader.
            LoadProjectExtension.loadSlideV2(this.currentSlide, holoConfig, this.project.getProjectFolder(true), 
                (ex) => { MonoCommandFactory.execOnNextUpdate(target, () => {
                    uiMap.getTargetComp<GameObject>("infoTextGO").SetActive(false);
                    uiMap.getTargetComp<GameObject>("noSphereText").aEx_SetActive(true);
                }); 
            }, 
                getSphereObjSingleton()
            );
                
            // Without a created slide object none of the camera setup, lifecycle hooks or compass
            // below apply, and the screen keeps showing its loading state.
            if (currentSlide.createdSlideObject != null) {
                MonoCommandFactory.execOnNextUpdate(currentSlide.createdSlideObject, () => {
                    setupCam();
                });

                currentSlide.createdSlideObject.SetActive(true);
                // The first callback, checked on the next update, shows the "no sphere" message
                // when the slide has neither slice objects nor local photos. It also reveals the
                // toolbar and back button. The retake header becomes clickable only when this is a
                // retake view and the camera reports a connection.
                currentSlide.createdSlideObject.aEx_GetOrAddComponent<LifecycleListener>().setup(() => {
                    MonoCommandFactory.execOnNextUpdate(this.currentSlide.createdSlideObject, () => {
                        // No slice and no photos -> no sphere, show error for that case
                        if(!this.currentSlide.hasSlicesGO() && !currentSlide.hasOneOrMoreLocalPhotos()) {
                            uiMap.getTargetComp<GameObject>("noSphereText").aEx_SetActive(true);
                        }
                    });

                    this.infoTextGO.aEx_SetActive(false);
                    this.toolbarVertical.aEx_SetActive(true);
                    uiMap.getTargetComp<Button>("button-back").gameObject.aEx_SetActive(true);
                    uiMap.getTargetComp<Button>("retake-header").interactable = retake && Cam360Manager.getConnection().isConnectedToCamera();
                }, 
                () => {
                    if(this.northVec != null) {
                        this.northVec.aEx_destroy();
                    }
                });

                // The compass is added a frame after the other setup, so it reads the main camera
                // pose only after setupCam has reset it.
                MonoCommandFactory.execOnNextUpdate(currentSlide.createdSlideObject, () => {
                    showNorthDirection(currentSlide.createdSlideObject);
                }, 1, 1);
            }
        }

        /// <summary>
        /// Every screen instance shares the one object named "PhotoSphereGO", obtained through the
        /// Singleton helper. onDisable empties its children when the screen goes away.
        /// </summary>
        public static GameObject getSphereObjSingleton() {
            return Singleton.aEx_GetOrAddGOSingleton("PhotoSphereGO");
        }

        /// <summary>
        /// Builds a compass marker 5 units below the main camera with the camera's rotation. The
        /// icon is turned 90° about x so it lies flat, and the marker is parented to the slide
        /// object so it is destroyed along with it.
        /// </summary>
        private void showNorthDirection(GameObject currentSlideGO) {
                GameObject northVec = new GameObject("north direction");

                GameObject mainCam = UserHead.mainCamera;

                northVec.transform.localPosition = mainCam.transform.localPosition + new Vector3(0,-5,0);
                northVec.transform.localRotation = mainCam.transform.localRotation;
                Sprite compassIc = IO.loadAsset<Sprite>("UcHoloplayer/Icons/ic_compass_north");
                GameObject compass = IO.newImage("compass", compassIc, new Vector3(1, 1, 1), true);

                compass.transform.localRotation = Quaternion.Euler(90, 0, 0);
                compass.transform.localScale = new Vector3(1, 1, 1);

                northVec.aEx_addChild(compass);

            currentSlideGO.aEx_addChild(northVec);
        }

        [Obsolete("Will be obsolete in the futre when the slide load logic will use the normal HoloLoader.cs")]
        private void showLinksInSphere(List<Node> nodes, SimpleUiFactory f){
            if(nodes == null) { return; }
            foreach(Node slideWp in nodes) {
                showNodeInSphere(slideWp, f);
            }
        }

        private void loadSphereRotation() {
            // Applies the marker's stored rotation to the whole slide object, which turns every
            // child with it.
            currentSlide.createdSlideObject.transform.rotation = currentSlide.markerV3.getUnityRotation();
        }

        private void resetSpherePose(GameObject sphere){
            // The negative x scale mirrors the 200-unit sphere along x, and the position is reset
            // to the local origin.
            sphere.transform.localScale = new Vector3(-SPHERE_SIZE, SPHERE_SIZE, SPHERE_SIZE);
            sphere.transform.localPosition = new Vector3(0, 0, 0);
        }

        /// <summary>
        /// Entry point that builds the screen under target. The prefab must be loaded and uiMap
        /// created first, because every later lookup goes through uiMap. Which of the new-slide and
        /// existing-slide setups runs depends on whether the slide already has a photo at this
        /// point.
        /// </summary>
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            this.uiGo = target.aEx_addChild(IO.loadPrefab("PhotoSphereUIV2"));
            this.uiMap = this.uiGo.createUiInjectionLinkMap();

            this.toolbarVertical = uiMap.getTargetComp<GameObject>("toolbarVertical");

            // add hotspot on click
            uiMap.setupButton("button-goTo", (a) => {
                this.trackEvent("button-goTo");
                this.addGoToSceneLink(ui, f);
            });

            var requestGoToBtn = uiMap.getTargetComp<Button>("button-goTo");
            // Linking needs a second hotspot to link to, so the button works only when the current
            // floorplan has more than one.
            requestGoToBtn.interactable = currentFloorplanSlide.floorplanDetails.hotspotsV2.Count > 1;

            // Add 2DImage Item button click
            uiMap.setupButton("button-2dImage", (a) => {
                this.trackEvent("button-2dImage");
                // The sphere is hidden while the capture UI runs. The callback shows it again
                // whether or not a photo came back.
                this.currentSlide.createdSlideObject.aEx_SetActive(false);
                // The file name is the local time down to the second, for example
                // 2024-03-05-14-07-09.jpg, so two captures within the same second map to the same
                // file.
                FileX photo = this.project.getProjectFolder(true).getChild(DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".jpg");

                UcCamera.TakePhoto.TakePhoto.startCapturePhotoProcess(ui, photo, delegate(SimpleUiScreen tui, FileX takenPhoto)
                    {
                        if (takenPhoto.isNotNullAndExists())
                        {
                            // The new image node is placed 25 units out along the current view
                            // direction, then loaded into the sphere like any other added node.
                            Vector3 positionForNode = getPosInCurrentSphere();
                            Node newNode = this.currentSlide.addShowImageActionObject(positionForNode, takenPhoto, this.project.getProjectFolder(true), 5f);

                            showNodeInSphere(newNode, f);
                        }

                        this.currentSlide.createdSlideObject.aEx_SetActive(true);

                    }, true);
            });
            
            // Declared before it is assigned so that the click lambda can capture the variable and
            // hide the button once the plugin reports DONE.
            GameObject jobwatchActivatedButton = null;
            jobwatchActivatedButton = uiMap.setupButton("button-theta-active", (a) => {
                this.camWifiClientConnection.deleteAuthHeader();
                this.camWifiClientConnection.startOrStopPlugin(false, (resp) => {
                    if(resp.state == CameraWiFiClientConnection.DONE) {
                        jobwatchActivatedButton.aEx_SetActive(false);
                    } else {
                        RenraVo.SimpleUi.UI.Toast.show("Can't stop plugin!");
                    }
                }, (e) => {
                    Log.e(e);
                });
            }).gameObject;
              
            // This button gets an empty handler and is hidden at once.
            GameObject cameraBtn = uiMap.setupButton("button-theta", (a) => {}).gameObject;
            cameraBtn.aEx_SetActive(false);

            // Stays hidden until showPhotosphere's lifecycle callback shows it again once the
            // sphere object is live.
            this.toolbarVertical.aEx_SetActive(false);

            // show WP Content / Photosphere
            if(this.currentSlide.hasOneOrMorePhotos()) {
                this.showPhotosphere(ui, f, true, target);
            } 
            else if (!JobWalkSettings.isPreviewDisabled() && Cam360Manager.getConnection().isConnectedToCamera())
            {
                this.triggerTakePhoto(ui, f, false, target);
            }
            
            // Retake Action
            this.onRetakeFirstWaypointImage = delegate(GameObject a)
            {
                this.trackEvent("button-retake-bottom");
                this.changeToRetakeUi();
            };

            Button btnY = uiMap.setupButton("retake-header", (a) => {
                this.trackEvent("button-retake-header");
                // Retaking deletes the latest local photo in changeToRetakeUi, so the header
                // button asks for confirmation first.
                DialogBoxOverlayV2.show("Delete old image", "The old image will be deleted if you choose to take a new picture. Do you really want to take a new 360° picture?", "RETAKE IMAGE", changeToRetakeUi);
            });

            this.onConfirmFirstWaypointImage = delegate(GameObject a)
            {
                this.trackEvent("button-confirm-button");
                // Confirming saves the container state before the screen is saved and closed.
                this.slideContainer.updateStatus(this.project);
                ui.saveAndCloseScreen();
            };

            uiMap.setupButton("bottom-ic-retake", this.onRetakeFirstWaypointImage);
            uiMap.setupButton("bottom-ic-confirm", this.onConfirmFirstWaypointImage);

            if (!this.currentSlide.hasOneOrMorePhotos()) {
                this.newPictureTakenMode = true; // only needed for a new picture.
                // The label lists are seeded only when a FilterManager exists and the container
                // defines allowed labels. Null lists are created so that the copy of the default
                // labels has somewhere to go.
                if(UcHoloplayer.Controller.FilterManager.instance(false) != null && this.slideContainer.labels != null && this.slideContainer.labels.allowedToUse != null) {
                    if (this.currentSlide.labels == null)
                    {
                        this.currentSlide.labels = new Labels();
                    }

                    if (this.currentSlide.labels.used == null)
                    {
                        this.currentSlide.labels.used = new List<Label>();
                    }

                    if (this.currentSlide.labels.allowedToUse == null)
                    {
                        this.currentSlide.labels.allowedToUse = new List<Label>();
                    }

                    if(!FilterManager.instance(true).listOfDefaultLabels.isNullOrEmpty())
                    {
                        UcHoloplayer.Controller.FilteringExtensions.deepCopyLabels(this.currentSlide.labels.used, FilterManager.instance(true).listOfDefaultLabels);
                    }
                }

                this.createUiNewWP(ui, f, target);
            }
            else
            {
                this.createUiExistingWP(ui, f, target);
            }

            // The link hint overlay appears only when the whole container holds exactly two
            // hotspots.
            if (isAllHotspotsSumTwo(this.slideContainer)) {
                TransparentOverlay.showOverlay(showLinkInfoText, true, true, SPHERE_SIZE);
            }

            // remove all children from singleton cause we want to update the spheres with new wp data
            target.aEx_GetOrAddComponent<OnDestroyListener>().onDestroy = () => {
                this.onDisable();
                this.showTooltipText = false;
            };

            target.AddComponent<OnCancelListener>().onCancel = delegate()
            {
                this.slideContainer.updateStatus(this.project);
                return true;
            };
               
            // The event listener is registered under this instance in the first callback and
            // removed in the second, so selection events reach only a live screen. Each selection
            // updates the slide's labels and then the count in the header.
            target.aEx_GetOrAddComponent<LifecycleListener>().setup(() => {
                EventBus.AddEventListener<IEnumerable<Pair<TagItem, bool>>>(this, AlgoFloorplanManagerHud.EVENT_ON_ITEM_SELECTED_PLACEHOLDER, (selectedItems) =>
                {
                    this.currentSlide.onItemsSelectedEventListener(selectedItems);
                    if (this.categoriesSumTextComp != null)
                        this.categoriesSumTextComp.text = this.currentSlide.labels.used.isNullOrEmpty() ? "0" : this.currentSlide.labels.used.Count.ToString();

                });
            }, () => {
               EventBus.RemoveEventListener(this, AlgoFloorplanManagerHud.EVENT_ON_ITEM_SELECTED_PLACEHOLDER);
                // For a new slide, the same deepCopyLabels call runs with its arguments swapped,
                // copying the slide's used labels into the FilterManager defaults. The user's
                // project settings are updated only when someone is logged in.
                if (this.newPictureTakenMode && this.slideContainer.labels != null && this.currentSlide.labels != null)
                {
                    FilteringExtensions.deepCopyLabels(FilterManager.instance(true).listOfDefaultLabels, this.currentSlide.labels.used);

                    if (UcHoloplayer.UI.UserManager.Instance.loggedInUser != null)
                    {
                        FilterManager.instance(true).updateUserSettingsForProject(this.project, UcHoloplayer.UI.UserManager.Instance.loggedInUser.userId);
                    }
                }
                this.slideContainer.updateStatus(this.project);
            });

            // if there is a connection we should upload slice images automatically
            if (CameraWiFiClientConnection.instance(false) != null ) {
                AlgoSiteStream.setupSiteStream(ui, this.project, this.currentSlide);
            }
        }

        /// <summary>
        /// Switches the view to its loading state and starts a capture through OscApiHelper. The
        /// callbacks decide what happens afterwards: show the sphere, close the screen, or restart
        /// this same method.
        /// </summary>
        private void triggerTakePhoto(SimpleUiScreen ui, SimpleUiFactory f, bool retake, GameObject target){
            this.infoTextGO.aEx_SetActive(true);
            this.toolbarVertical.aEx_SetActive(false);

            uiMap.getTargetComp<Button>("retake-header").interactable = false;
            uiMap.getTargetComp<GameObject>("noSphereText").aEx_SetActive(false);
            uiMap.getTargetComp<GameObject>("bottom-panel-confirm").aEx_SetActive(false);

            Action onCaptureFinishedCmd = () =>
            {
                Pair<UiScreen, GameObject> screenAndUi = ui.getCurrentScreenAndUi();
                UiScreen scr = (UiScreen)screenAndUi.first;

                // The capture can finish after the user has left. The sphere is rendered only if
                // this screen is still the current one.
                if (scr == this) {
                    this.showPhotosphere(ui, f, retake, target);

                    // Only a first capture shows the confirm panel. A retake goes straight back to
                    // the normal view.
                    if (!retake) {
                        uiMap.getTargetComp<GameObject>("bottom-panel-confirm").aEx_SetActive(true);
                    }
                }
            };

            Action onConnectErrorCmd = () => {
                ui.cancelAndCloseScreen();
            };
            // Clears the old preview and calls this method again with the same arguments, so the
            // next capture starts from a clean state.
            Action onFinishedAndReconnectCmd = () =>
            {
                uiMap.getTargetComp<Button>("retake-header").interactable = false;
                this.infoTextGO.aEx_SetActive(true);
                this.DestroyPreviewSingletonGO();
                this.triggerTakePhoto(ui, f, retake, target);
            };
                
            Action onCaptureAndAlreadyConnectedErrorCmd = () => { ui.cancelAndCloseScreen(); };

            // currentOscCancelCmd is passed by ref so that the helper can store a cancel action,
            // which onCancelCurrentOscRequest runs later.
            OscApiHelper.takePhotoOscV3(slideContainer, project, currentSlide, false, onCaptureFinishedCmd, ref currentOscCancelCmd, onConnectErrorCmd, onFinishedAndReconnectCmd, onCaptureAndAlreadyConnectedErrorCmd);
        }

        /// <summary>
        /// Runs from the root's destroy listener. It empties the shared sphere object, cancels any
        /// camera request and, when there is no camera connection, settles what happens to the
        /// slide before cleanUp runs.
        /// </summary>
        private void onDisable() {
            GameObject sphere = getSphereObjSingleton();
            sphere.aEx_destroyAllChildren();

            onCancelCurrentOscRequest();

            if(this.camWifiClientConnection == null) {
                // A slide with no photo, or one that is not a 360 slide, is removed from the
                // container. A 360 slide with local photos but missing slices gets slicing tasks
                // on a queue instead, but only when background processing is enabled.
                if(!this.currentSlide.hasOneOrMorePhotos() || !this.currentSlide.is360Slide()) {
                    this.currentSlide.removeSlideFromHolo();
                    this.slideContainer.updateStatus(this.project);
                } else if( 
                    JobWalkSettings.getProcessingOnBgEnabled() &&
                    !this.currentSlide.hasAllSlicesCreated() && 
                    this.currentSlide.hasOneOrMoreLocalPhotos()
                ) {
                    TaskQueueV3<bool> queue = new TaskQueueV3<bool>(1);
                    SlicingExtensions.addSlicingTasksIfNeeded(this.currentSlide.markerV3, queue);

                    // The container status is saved each time a slicing task starts.
                    queue.newTaskStarted = () => {
                        this.slideContainer.updateStatus(this.project);
                    };
                }
            }
            
            this.cleanUp();
        }

        /// <summary>
        /// Counts the hotspots of every Floorplan the walker visits. The callback returns false as
        /// soon as the running sum passes 2, since the result can then only be false. Example:
        /// floorplans with 1 and 1 hotspots give true; 1 and 3 give 4 and therefore false.
        /// </summary>
        private static bool isAllHotspotsSumTwo(SlideContainer self) {
            int sum = 0;
            VisitorSlideContainerWalker.visit(self, delegate(object e) {
                if (e is Floorplan && e != null && !((Floorplan) e).hotspotsV2.isNullOrEmpty())
                {
                    sum += ((Floorplan) e).hotspotsV2.Count;
                }

                if (sum > 2)
                    return false;

                return true;
            });


            return sum == 2;
        }

        /// <summary>
        /// Deletes the newest local 360 photo and the rendered sphere, then switches the widgets to
        /// the retake state. In that state button-retake, set up in addRetakeUIComponents, starts
        /// the new capture.
        /// </summary>
        private void changeToRetakeUi()
        {
            this.currentSlide.removeLatestLocal360Photo();
            this.slideContainer.updateStatus(this.project);

            if(currentSlide.createdSlideObject != null) {
                currentSlide.createdSlideObject.aEx_destroy();
            }

            uiMap.getTargetComp<Button>("button-back").gameObject.aEx_SetActive(false);
            uiMap.getTargetComp<Image>("bg-image").enabled = true;
            uiMap.getTargetComp<Button>("button-retake").gameObject.aEx_SetActive(true);
            uiMap.getTargetComp<GameObject>("retakeActionText").aEx_SetActive(true);
            uiMap.getTargetComp<GameObject>("bottom-panel-confirm").aEx_SetActive(false);
            uiMap.getTargetComp<Button>("retake-header").interactable = false;
            uiMap.getTargetComp<GameObject>("noSphereText").aEx_SetActive(false);
            toolbarVertical.aEx_SetActive(false);
            tooltipParent.aEx_SetActive(false);
        }

        private void showConfirmLinkSuggestionDialog(SimpleUiScreen ui, SimpleUiFactory f, 
                                                     GameObject dialogBox, 
                                                     Slide slideToLinkTo, GameObject go) 
        {
            // Fills an overlay dialog. On "Add Link" it creates a goto-slide node at the
            // suggestion's position, removes the suggestion object and may store a floorplan north
            // vector.
            dialogBox.aEx_addChild(f.newTextCaption("Insert link to room " + slideToLinkTo.slideName + "?"));
            dialogBox.aEx_addChild(f.newCancelOkButtonsV2(ui, "Add Link", () =>
                {
                    trackEvent("button-addLink");
                    this.showNodeInSphere(this.currentSlide.addGotoSlideActionObject(go.transform.localPosition, slideToLinkTo, this.project.getProjectFolder(true), 5f), f);

                    go.aEx_destroy();

                    if(this.currentFloorplanSlide.floorplanDetails.addFloorplanNorthVector(calcFloorplanNorthVec(currentSlide, slideToLinkTo, go.transform.localPosition, this.currentFloorplanSlide))) {
                        this.slideContainer.updateStatus(this.project);
                    }
                }));
        }

        /// <summary>
        /// Derives the floorplan's north direction from one link. It takes the floorplan vector
        /// from the current slide to the linked slide and rotates it clockwise by the angle between
        /// the link's horizontal position in the sphere (x, z) and straight ahead (0, 1). Example:
        /// a link placed at (0, 0, 25) gives angle 0, so the result equals the floorplan vector.
        /// </summary>
        private static Vector2 calcFloorplanNorthVec(/*in*/ Slide currentSlide, /*in*/ Slide linkedSlide, Vector3 pos3dOfLinkedSlideInCurrentSlide, Slide currentFloorplanSlide) {
            var posOfLinkedSlideOnFp = linkedSlide.getPositionOnFp(currentFloorplanSlide);
            var currentSlidePosInFp = currentSlide.getPositionOnFp(currentFloorplanSlide);

            // Either slide may have no position on this floorplan. The method then returns
            // Vector2.zero rather than a direction.
            if(posOfLinkedSlideOnFp == null || currentSlidePosInFp == null) {
                return Vector2.zero;
            }

            Vector2 fpVecCurrentSlideToLinkedSlide = (Vector2)(posOfLinkedSlideOnFp - currentSlidePosInFp).toVector3();

            Vector2 w3dVecSlideToLinkedSlide = new Vector2(pos3dOfLinkedSlideInCurrentSlide.x, pos3dOfLinkedSlideInCurrentSlide.z);
            float degDirLinkedSlideInWp3d = MathExtensions.AngleTo(w3dVecSlideToLinkedSlide, Vector2.up);

            Vector2 newVecToNoth = MathExtensions.RotateClockwise(fpVecCurrentSlideToLinkedSlide, degDirLinkedSlideInWp3d);

            return newVecToNoth;
        }

        // UI handling for existing WPs
        private void createUiExistingWP(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            // Sets up the header and panels for a slide that already has a photo: back, name
            // editing without automatic focus, tags, delete and the retake overlay.
            var vertPanelUiNewWP = uiMap.getTargetComp<GameObject>("vertPanel-uiNewWP");
            var inputSlideName = uiMap.getTargetComp<InputField>("input-slideName");

            inputSlideName.text = this.currentSlide.slideName;

            uiMap.setupButton("button-back", (a) => { 
                trackEvent("button-arrow-back");

                ui.cancelAndCloseScreen(); 
            });

            var editNameButton = uiMap.getTargetComp<Button>("button-edit").gameObject;

            // The header input is built on the next update, after the prefab's layout has run
            // once.
            MonoCommandFactory.execOnNextUpdate(target, () =>
                {
                    this.addInputTextOnHeader(f, false);
                });

            // Retaking from the header needs a live camera connection.
            uiMap.getTargetComp<Button>("retake-header").interactable = Cam360Manager.getConnection().isConnectedToCamera();

            uiMap.getTargetComp<GameObject>("noSphereText").aEx_SetActive(false);
            this.infoTextGO = uiMap.getTargetComp<GameObject>("infoTextGO");
            this.infoTextGO.aEx_SetActive(true);

            this.addTagsButtOnHeader(ui, f, target, 0.12f);

            uiMap.getTargetComp<GameObject>("bottom-panel-confirm").aEx_SetActive(false);

            addDeleteButtOnHeader(ui, f);

            addRetakeUIComponents(ui, f, target);
        }

        /// <summary>
        /// Wires button-retake to start a capture as a retake, then hides the retake overlay.
        /// changeToRetakeUi is what shows that overlay.
        /// </summary>
        private void addRetakeUIComponents(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            // Request another 360 photo
            uiMap.setupButton("button-retake", (a) => {
                uiMap.getTargetComp<Image>("bg-image").enabled = false;
                uiMap.getTargetComp<Button>("button-retake").gameObject.aEx_SetActive(false);
                uiMap.getTargetComp<GameObject>("retakeActionText").aEx_SetActive(false);
                uiMap.getTargetComp<Button>("retake-header").interactable = false;
                this.infoTextGO.aEx_SetActive(true);
                this.triggerTakePhoto(ui, f, true, target);
            });

            // bg image ; retake btn and text
            uiMap.getTargetComp<Image>("bg-image").enabled = false;
            uiMap.getTargetComp<Button>("button-retake").gameObject.aEx_SetActive(false);
            uiMap.getTargetComp<GameObject>("retakeActionText").aEx_SetActive(false);
        }

        /// <summary>
        /// Sets up the header for a slide without a photo. The back button stays hidden, and the
        /// name field gets focus unless the slide is a timetravel child.
        /// </summary>
        private void createUiNewWP(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            this.infoTextGO = uiMap.getTargetComp<GameObject>("infoTextGO");
            this.infoTextGO.aEx_SetActive(true);

            var editNameButton = uiMap.getTargetComp<Button>("button-edit").gameObject;

            setupHeaderNewWP(ui, f, target, !this.currentSlide.isTimetravelChild());

            uiMap.getTargetComp<GameObject>("bottom-panel-confirm").aEx_SetActive(false);

            uiMap.getTargetComp<Button>("button-back").gameObject.SetActive(false);

            var vertPanelUiNewWP = uiMap.getTargetComp<GameObject>("vertPanel-uiNewWP");
            addRetakeUIComponents(ui, f, target);
        }

        /// <summary>
        /// Sets up back, the slide name, header name editing, tags and delete for a new slide.
        /// selectEditButtByDefault is passed on to addInputTextOnHeader, where it decides whether
        /// the name field gets focus automatically.
        /// </summary>
        private void setupHeaderNewWP(SimpleUiScreen ui, SimpleUiFactory f, GameObject target, bool selectEditButtByDefault = true)
        {
            uiMap.setupButton("button-back", (a) => { 
                ui.cancelAndCloseScreen();
            });


            var header = uiMap.getTargetComp<GameObject>("header");
            var inputSlideName = uiMap.getTargetComp<InputField>("input-slideName");
            inputSlideName.text = this.currentSlide.slideName;

            MonoCommandFactory.execOnNextUpdate(target, () =>
            {
                this.addInputTextOnHeader(f, selectEditButtByDefault);
            });

            addTagsButtOnHeader(ui, f, target, 0.1f);

            addDeleteButtOnHeader(ui, f);
        }

        /// <summary>
        /// Sets up the categories button and its tooltip UI. With no container labels the button is
        /// left as the prefab has it. With labels but none allowed, it shows an explanation
        /// overlay. Otherwise it toggles a TagEditorUI list through OnTagsButtonClicked.
        /// </summary>
        private void addTagsButtOnHeader(SimpleUiScreen ui, SimpleUiFactory f, GameObject target, float iconSize = 0.12f)
        {
            var categoriesText = "0";
            var tagsButton = uiMap.getTargetComp<Button>("button-categories").gameObject;
            this.categoriesSumTextComp = uiMap.getTargetComp<Text>("categoriesText");
            var textTooltips = uiMap.getTargetComp<Button>("textTooltips").gameObject;
            this.tooltipParent = uiMap.getTargetComp<GameObject>("tooltipParent");
            GameObject bg = PhotoSphereUIV2.setupBackgroundForTooltip(target, this.tooltipParent, uiMap);

            GameObject tooltipsContainer = uiMap.getTargetComp<GameObject>("tooltipsContainer");

            //tag icon
            if (this.slideContainer.labels != null)
            {
                // enable the button
                tagsButton.SetActive(true);

                if(this.currentSlide.labels != null) {
                    // The count shows "0" for a null or empty used list, or else the number of
                    // used labels, for example "3".
                    this.categoriesSumTextComp.text = this.currentSlide.labels.used.isNullOrEmpty() ? "0" : this.currentSlide.labels.used.Count.ToString();
                }

                if (this.slideContainer.labels.allowedToUse.isNullOrEmpty())
                {
                    uiMap.setupButton("button-categories", (a) =>
                    {
                        TransparentOverlay.showOverlay((sui, sf, starget) =>
                        {
                            var textCaption = starget.aEx_addChild(f.newTextCaption("Your project doesn't have categories.\nPlease go to ZenteRio web editor and add some categories into your project"));
                            sf.initTransformStretchMiddle(textCaption);
                        }, true, true, SPHERE_SIZE);
                    });
                }
                else
                {
                    this.currentSlide.initializeLabelFields();


                    var categoriesLabels = new List<Pair<Label, bool>>();

                    // The editor gets deep copies paired with a selected flag. The flag tests the
                    // original label against the slide's used list with Contains, so it depends on
                    // how Label compares for equality.
                    this.slideContainer.labels.allowedToUse.ForEach((label) =>
                    {
                        var tempLabel = new Label(string.Empty);
                        tempLabel.deepCopyFrom(label);
                        categoriesLabels.Add(new Pair<Label, bool>(tempLabel, this.currentSlide.labels.used.Contains(label)));
                    });

                    categoriesText = this.currentSlide.labels.used.Count.ToString();

                    TagEditorUI tagEditor = new TagEditorUI(categoriesLabels, "Image Categories");


                    if (this.showTooltipText)
                    {
                        var textTooltipImage = textTooltips.aEx_GetOrAddComponent<Image>();
                        textTooltipImage.color = f.usedColors.colorTransparent;

                        uiMap.setupButton("textTooltips", a => { textTooltips.aEx_SetActive(false); });
                    }

                    int listUiWidth = 320;
                    int listUiHeight = 400;
                    // The placer of the tooltip container is switched off on the next update.
                    // OnTagsButtonClicked switches it back on when the list opens.
                    MonoCommandFactory.execOnNextUpdate(tooltipsContainer, () => tooltipsContainer.GetComponent<TooltipPlacer>().enabled = false);
                    GameObject categoryListUI = tooltipsContainer.aEx_addChild(tagEditor.getCrudList(ui, f));
                    UIHelperClass.setContentSizeFitter(categoryListUI, listUiWidth, listUiHeight);
                    categoryListUI.aEx_SetActive(false);

                    var backgroundComp = bg.aEx_GetOrAddComponent<OnClickCommand>();
                    // A click on the background closes the list only while the list is open,
                    // through the same toggle as the button.
                    backgroundComp.onClick = data => { if (categoryListUI.activeInHierarchy) { this.OnTagsButtonClicked(f, tagsButton, this.categoriesSumTextComp, textTooltips, tooltipsContainer, categoryListUI, bg); } };
                    bg.aEx_SetActive(false);

                    uiMap.setupButton("button-categories", (a) =>
                    {
                        this.OnTagsButtonClicked(f, tagsButton, this.categoriesSumTextComp, textTooltips, tooltipsContainer, categoryListUI, bg);
                    });

                    if (showTooltipText) {
                        textTooltips.SetActive(true);
                    }

                    // The text tooltip is pointed at the tags button on the next update, once the
                    // button's RectTransform has its layout.
                    MonoCommandFactory.execOnNextUpdate(target, () =>
                    {
                        if (textTooltips != null)
                        {
                            textTooltips.GetComponent<TooltipPlacer>().targetRt = tagsButton.GetComponent<RectTransform>();
                            textTooltips.GetComponent<TooltipPlacer>().enabled = true;
                        }
                    });
                    var tagsColorComponent = tagsButton.GetComponent<Image>();
                    tagsColorComponent.color = f.usedColors.colorAccent;
                }
            }
        }

        /// <summary>
        /// Toggles the categories list. While the list is open, clicks on the sphere and
        /// touch/fused rotation are off and the click-catching background is shown. When it closes,
        /// the count is refreshed from the slide's used labels.
        /// </summary>
        private void OnTagsButtonClicked(SimpleUiFactory f, GameObject tagsButton, Text categoriesSumTextComp, GameObject textTooltips, GameObject tooltips, GameObject listUI, GameObject backgroundOnClick)
        {
            this.tooltipParent.aEx_SetActive(true);

            var tooltipPlacerComp = tooltips.GetComponent<TooltipPlacer>();

            // The first open has to aim the placer at the tags button before enabling it.
            if (tooltipPlacerComp.enabled == false)
            {
                tooltipPlacerComp.targetRt = tagsButton.GetComponent<RectTransform>();
                tooltipPlacerComp.enabled = true;
            }

            listUI.aEx_SetActive(!listUI.activeInHierarchy);
            // The placer stays enabled only while the list is visible.
            tooltipPlacerComp.enabled = listUI.activeInHierarchy;
            if (this.currentSlide.createdSlideObject != null) {
                this.currentSlide.createdSlideObject.GetComponentInChildren<OnClickCommand>().aEx_setEnabled(!listUI.activeInHierarchy);
            }

            if (!listUI.activeInHierarchy)
            {
                categoriesSumTextComp.text = this.currentSlide.labels.used.isNullOrEmpty() ? "0" : this.currentSlide.labels.used.Count.ToString();
            }

            RotationByTouchV2.instance(true).aEx_setEnabled(!listUI.activeInHierarchy);
            RotationFuser.instance(true).aEx_setEnabled(!listUI.activeInHierarchy);

            if (textTooltips != null)
            {
                textTooltips.aEx_SetActive(false);
            }
            backgroundOnClick.aEx_SetActive(listUI.activeInHierarchy);
        }

        private void addDeleteButtOnHeader(SimpleUiScreen ui, SimpleUiFactory f)
        {
            //add delete action
            var buttonDelete = uiMap.getTargetComp<Button>("button-delete").gameObject;

            uiMap.setupButton("button-delete", (a) =>
            {
                trackEvent("button-delete");
                OnDeleteButtClicked(ui, f);
            });
        }

        /// <summary>
        /// Deletion runs only after the user confirms the dialog.
        /// </summary>
        private void OnDeleteButtClicked(SimpleUiScreen ui, SimpleUiFactory f)
        {
            DialogBoxOverlayV2.show("Delete Scene", "Do you want to delete this scene? This does not delete the whole project.", "DELETE", () => {
                this.deleteWaypointAndCloseUi(ui, true);
            });
        }

        /// <summary>
        /// Cancels any camera request before anything else. The slide is removed only when asked
        /// and when it has a parent slide; a failed removal is logged and the screen still closes.
        /// </summary>
        private void deleteWaypointAndCloseUi(SimpleUiScreen ui, bool deleteCurrentSlide = false)
        {   
            onCancelCurrentOscRequest();

            if(deleteCurrentSlide && this.currentSlide.getParentSlide() != null) {
                if (this.currentSlide.removeSlideFromHolo())
                {
                    this.slideContainer.updateStatus(this.project);
                }
                else
                {
                    Log.e("Could not remove slide: " + this.currentSlide);
                }
            }

            cleanUp();
            ui.saveAndCloseScreen();
        }

        /// <summary>
        /// Reports progress 100 and then runs the stored cancel action if the capture call left
        /// one.
        /// </summary>
        private void onCancelCurrentOscRequest() {
            OscApiHelper.updateProgress(100, false);
            this.currentOscCancelCmd.InvokeIfNotNull();
        }

        /// <summary>
        /// Turns the header's Text into an InputField over the same component. Editing ends by
        /// writing the new name and saving the container, but only when the text differs from the
        /// current slide name.
        /// </summary>
        private void addInputTextOnHeader(SimpleUiFactory f, bool selectEditButtByDefault = true)
        {
            var headerTextComp =  uiMap.getTargetComp<GameObject>("header").GetComponentInChildren<Text>();
            var inputField = headerTextComp.gameObject.aEx_GetOrAddComponent<InputField>();
            inputField.textComponent = headerTextComp;

            inputField.onEndEdit.AddListener((text) =>
            {
                if (text != currentSlide.slideName)
                {
                    currentSlide.slideName = text;
                    this.slideContainer.updateStatus(this.project);
                }
            });

            inputField.text = headerTextComp.text;
            inputField.shouldHideMobileInput = false;

            // Select followed by ActivateInputField gives the field focus and starts editing,
            // which the edit button and the optional automatic focus both reuse.
            Action setFocusOnInputFieldCmd = () => {
                inputField.Select();
                inputField.ActivateInputField();
            };

            var editNameButton = uiMap.getTargetComp<Button>("button-edit").gameObject;

            uiMap.setupButton("button-edit", (a) => { 
                trackEvent("button-edit-scene-name");
                setFocusOnInputFieldCmd();
            });

            if(selectEditButtByDefault) {
                // Focus is deferred to the next update of the header object instead of being taken
                // at once.
                MonoCommandFactory.execOnNextUpdate(uiMap.getTargetComp<GameObject>("header"), setFocusOnInputFieldCmd);
            }
        }

        /// <summary>
        /// Content callback for the overlay that createUi shows when the container has exactly two
        /// hotspots.
        /// </summary>
        private static void showLinkInfoText (SimpleUiScreen ui, SimpleUiFactory f, GameObject v){
            v.aEx_addChild(f.newTextCaption("You can create links to other rooms"));
            v.aEx_addChild(f.newText("1. Tap the location in the image where your room leads to another room\n\n" +
                "2. Choose the other room from the room list\n\n" +
                "A link from your room to the other room will be automatically included in your room. You can link as many rooms as you want to by clicking on different locations in your image."
            ));
        }

        // stop preview services 
        private void cleanUp(){
            // Destroying the preview and restoring the frame rate together undo what the
            // constructor and showPhotosphere set up.
            DestroyPreviewSingletonGO();
            Application.targetFrameRate = this.currentTargetFrameRate;
        }


        [Obsolete("Dont use outside of PhotoSphereUI! lifecycle logic will be handled by the photosphereUi itself when created and destroyed", false)]
        public void DestroyPreviewSingletonGO(){
            // Does nothing while the static flag is off, which happens only inside
            // showLinkToOtherSlideUi's ui.show call, or when no slide object exists.
            if(destroyPrewievOnDisable && this.currentSlide.createdSlideObject != null) {
                this.currentSlide.createdSlideObject.aEx_destroy();
            }
        }

        /// <summary>
        /// Puts the camera at the local origin facing rotation zero, resets zoom to its widest
        /// field of view and turns the rotation controllers on with touch rotation cleared.
        /// </summary>
        private void setupCam()
        {
            // Get main camera
            GameObject mainCam = UserHead.mainCamera;

            // Set start position and rotation

            // (Walk mode camera settings v1)
            mainCam.transform.localPosition = new Vector3(0, 0, 0);
            mainCam.transform.localRotation = Quaternion.Euler(0, 0, 0); // nord

            ZoomableV2.instance(true).aEx_setEnabled(true);
            ZoomableV2.instance(true).resetZoom();
            mainCam.GetComponent<Camera>().fieldOfView = ZoomableV2.instance(true).maxFov;

            RotationByTouchV2.instance(true).aEx_setEnabled(true);
            RotationFuser.instance(true).aEx_setEnabled(true);
            RotationFuser.instance(true).resetTouchRotation();

            // after the fuser, which the gyro controller hands its rotation to when it is enabled
            GyroControllerV3.instance(true).aEx_setEnabled(JobWalkSettings.getGyroModeEnabled());
        }
            
        /// <summary>
        /// Only opens the room picker when the floorplan lists at least one slide that can be
        /// linked. The link position is where the user is looking now.
        /// </summary>
        private void addGoToSceneLink(SimpleUiScreen ui, SimpleUiFactory f)
        {
            List<Slide> listOfLinkableWPs = this.currentFloorplanSlide.listOfLinkableSlidesV3(this.currentSlide);

            if (listOfLinkableWPs.Count >= 1)
            {
                Vector3 positionForNewLink = PhotoSphereUIV2.getPosInCurrentSphere();
                this.showLinkToOtherSlideUi(ui, f, positionForNewLink);
            }
        }

        /**
         * returns a vector/rotation pointing from the middle of the sphere towards where the user looks. 
         * The vector is scaled (and normed) to fit in the UIDs sphere.
         */
        private static Vector3 getPosInCurrentSphere() {
            Camera mainCam = UserHead.mainCamera.GetComponent<Camera>();
            var posInWorld = mainCam.ScreenToWorldPoint(
                new Vector3(Screen.width / 2, Screen.height / 2, 66.666664f));
            // With the camera at the local origin the depth only picks a point on the centre ray.
            // Normalizing it and scaling by 25 places the link 25 units out along the view
            // direction.
            posInWorld = posInWorld.normalized * LINK_DISTANCE;

            return posInWorld;
        }

        [Obsolete("use addGoToSceneLink", true)]
        private void onSphereClicked(SimpleUiScreen ui, SimpleUiFactory f, PointerEventData data){
            // Same as getPosInCurrentSphere, but uses the pointer position from the click instead
            // of the screen centre.
            List<Slide> listOfLinkableWPs = this.currentFloorplanSlide.listOfLinkableSlidesV3(this.currentSlide);
            if (listOfLinkableWPs.Count >= 1)
            {
                Camera mainCam = UserHead.mainCamera.GetComponent<Camera>();
                var posInWorld = mainCam.ScreenToWorldPoint(new Vector3(data.position.x, data.position.y, 66.666664f));
                posInWorld = posInWorld.normalized * LINK_DISTANCE;

                this.showLinkToOtherSlideUi(ui, f, posInWorld);
            }
        }

        /// <summary>
        /// Opens the room picker. The chosen room gets a goto-slide node at
        /// posForLinkInCurrentSlide, the floorplan north vector is updated, and the container is
        /// saved only when addFloorplanNorthVector returns true.
        /// </summary>
        private void showLinkToOtherSlideUi(SimpleUiScreen ui, SimpleUiFactory f, Vector3 posForLinkInCurrentSlide) {
            destroyPrewievOnDisable = false;

            ui.show(new SelectRoomForLinkUi(this.currentFloorplanSlide, this.currentSlide, (selectedTargetSlide) => {
                var newNode = this.currentSlide.addGotoSlideActionObject(posForLinkInCurrentSlide, selectedTargetSlide, this.project.getProjectFolder(true), 5f);

                if(this.currentFloorplanSlide.floorplanDetails.addFloorplanNorthVector(calcFloorplanNorthVec(currentSlide, selectedTargetSlide, posForLinkInCurrentSlide, this.currentFloorplanSlide))) {
                    this.slideContainer.updateStatus(this.project);
                }

                this.showNodeInSphere(newNode, f);

            }));

            destroyPrewievOnDisable = true;
        }

        [Obsolete("use createNode", true)]
        private GameObject addLinkGo(Vector3 pos, Slide wp = null)
        {
            // Builds a link icon by hand as a sprite parented to the slide object at pos. It
            // always faces the camera, has a collider for clicks and can be dragged at a fixed
            // distance; with a target slide, a click shows a snackbar that can delete it.
            GameObject linkGo = new GameObject("Link");

            Sprite linkSprite = IO.loadAsset<Sprite>("GalroLia/Icons/ic_gotoSlide");
            SpriteRenderer spriteRenderer = linkGo.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = linkSprite;
            spriteRenderer.sortingOrder = 1;

            linkGo.transform.parent = currentSlide.createdSlideObject.transform;
            linkGo.transform.localPosition = pos;
            linkGo.transform.localScale = new Vector3(LINK_SCALE, LINK_SCALE, LINK_SCALE);

            linkGo.aEx_GetOrAddComponent<LookAtCam>();
            linkGo.aEx_GetOrAddComponent<SphereCollider>();
            linkGo.aEx_GetOrAddComponent<DragableObjectNewEventSystem>().keepDistToCam = true;
            if (wp != null) {
                linkGo.aEx_GetOrAddComponent<OnClickCommand>().onClick = (a) => PhotoSphereUIV2.showUiOverlayForLink(linkGo, wp);
            }

            return linkGo;
        }

        /// <summary>
        /// Renders one node into the slide's "SlideContent" child with the same drag and click
        /// setup that showPhotosphere uses for loaded nodes.
        /// </summary>
        private void showNodeInSphere(Node nodeToAdd, SimpleUiFactory f){
            HoloConfig holoConfig = new HoloConfig(new UcModelLoader.ModelLoader(), this.newDownloadQueue());
            holoConfig.show = true;
            holoConfig.onCreateCommandForNode = enableDraggingOfGeneratedNodeObject(nodeToAdd, this.addOnClickCommandToNode(nodeToAdd, f));

            GameObject parentGo = this.currentSlide.createdSlideObject.aEx_GetChild("SlideContent");
           LoadProjectExtension.addSlideNode(currentSlide, nodeToAdd, holoConfig, parentGo, this.project.getProjectFolder(true));
        }

        /// <summary>
        /// Each call returns a new queue, so separate loads never share one.
        /// </summary>
        private TaskQueueV3<bool> newDownloadQueue()
        {
            return new TaskQueueV3<bool>(5);
        }

        /// <summary>
        /// The returned action does not delete anything. When given the node's object, it installs
        /// an OnClickCommand that opens a delete dialog. The wording is "link?" for a gotoSlide
        /// command and "photo?" for attachFile; any other node gets the bare prefix.
        /// </summary>
        private UnityAction<GameObject> addOnClickCommandToNode (Node nodeToAdd, SimpleUiFactory f)
        {
            return (UnityAction<GameObject>) ((nodeGO) =>
                    {
                        this.trackEvent("onClick-command-node");
                        string commandText = "Do you want to delete this ";
                        if(nodeToAdd.type == "2dModel" && nodeToAdd.command != null && nodeToAdd.command.value != null && nodeToAdd.command.name == "gotoSlide")
                        {
                            commandText += "link?";
                        } 
                        else if(nodeToAdd.type == "2dModel" && nodeToAdd.command != null && nodeToAdd.command.value != null && nodeToAdd.command.name == "attachFile")
                        {
                            commandText += "photo?";
                        }
                        nodeGO.gameObject.aEx_GetOrAddComponent<OnClickCommand>().onClick = (a) => {                    
                            DialogBoxOverlayV2.show("Delete Action Object", commandText, "Delete", () => {
                                // The object is destroyed and the node is removed from the
                                // container, so the deletion covers both the scene and the data
                                // model.
                                nodeGO.aEx_destroy();
                                nodeToAdd.removeFromContainer(this.slideContainer, this.currentSlide);
                            });
                        };

                    });
        }

        /// <summary>
        /// Builds the loader callback. The parent of the generated object is what gets dragged. Its
        /// collider radius is half the node's x scale, so scale 5 gives 2.5. A drag end writes the
        /// local position back into the node, and the optional click action is applied to that same
        /// parent.
        /// </summary>
        private static Func<Node, FileX, GameObject, UnityAction> enableDraggingOfGeneratedNodeObject (Node nodeToadd, UnityAction<GameObject> nodeGO)
        {
            return (n, f, go) =>
            {
                var linkGo = go.aEx_GetParent();
               linkGo.aEx_GetOrAddComponent<SphereCollider>().radius = 0.5f * n.scale.x;
               var dragableComp = linkGo.aEx_GetOrAddComponent<DragableObjectNewEventSystem>();
               dragableComp.keepDistToCam = true;
               dragableComp.onDragEndAction = (() =>
                {
                    n.SetUnityPosition(linkGo.transform.localPosition);
                });
                if (nodeGO != null) {
                    nodeGO(linkGo);
                }
                // The loader gets null, so no extra action runs.
                return null;
            };
        }

        /// <summary>
        /// Shows a snackbar naming the linked slide. Its action destroys the link object and
        /// returns true.
        /// </summary>
        private static void showUiOverlayForLink(GameObject linkGo, Slide wp) {
            SnackBar.showDefaultSnackbar("Link to " + wp.slideName, "UcSimpleUi/SimpleUi/Icons/white/toolbar/can", () => {
                linkGo.aEx_destroy();
                return true;
            }, true, 100);
        }

        /// <summary>
        /// Sizes the click-catching background on the next update, when the RectTransforms have
        /// their layout. It covers the target's height minus the header's and is moved down by the
        /// header height, so a 1000-unit screen with a 100-unit header gives 900.
        /// </summary>
        private static GameObject setupBackgroundForTooltip(GameObject target, GameObject tooltipParent, UiInjectionLinkMap uiMap) {
            GameObject bg = uiMap.getTargetComp<GameObject>("bg");
            GameObject header = uiMap.getTargetComp<GameObject>("header");

            MonoCommandFactory.execOnNextUpdate(target, () => {
                float height = target.GetComponent<RectTransform>().GetHeight() - header.GetComponent<RectTransform>().GetHeight();
                float width  = target.GetComponent<RectTransform>().GetWidth();
                UIHelperClass.setContentSizeFitter(bg, height, width);

                bg.aEx_GetOrAddComponent<RectTransform>().aEx_initStretchStretch();
                var rtRelHeaderHeight = bg.aEx_GetOrAddComponent<RectTransform>().localPosition.y - header.aEx_GetOrAddComponent<RectTransform>().GetHeight();
                bg.aEx_GetOrAddComponent<RectTransform>().aEx_setPosXPosY(bg.aEx_GetOrAddComponent<RectTransform>().localPosition.x, rtRelHeaderHeight);
            });

            return bg;
        }

        /// <summary>
        /// Replaces all link suggestions with one for each floorplan slide the current slide may
        /// link to, each placed at the estimated direction of that slide.
        /// </summary>
        private void showLinkSuggestions()
        {
            
            this.destroyAllExitingLinkSuggestions();

            foreach (var slideY in this.currentFloorplanSlide.slideNodesV2.Where(
                (slideX) => JobWalkExtensionsForDatamodel.isAllowedToLinkToSlideX(this.currentSlide, slideX)))
                {
                    this.addLinkSuggestion(this.estimateLinkPosition(currentSlide, slideY), slideY);
                }
        }

        private void destroyAllExitingLinkSuggestions()
        {
            // since we get an map invalidated error we cannot dirctly destroy in this loop,
            // so we collect all objetcs and then destroy them in the next loop

            var gosToDestroy = new List<Transform>();

            foreach(Transform child in currentSlide.createdSlideObject.transform) {
                // Only objects that addLinkSuggestion flagged with the user value are collected;
                // other children stay.
                var isLinkSuggestion = child.gameObject.aEx_getUserValue<bool>(LINK_SUGGESTION_GO);
                if(isLinkSuggestion) {
                    gosToDestroy.Add(child);
                }   
            }

            foreach(var go in gosToDestroy) {
                go.gameObject.aEx_destroy();
            }
        }

        /// <summary>
        /// Loads the suggestion prefab, labels it with the slide name and puts it at pos under the
        /// slide object at one tenth scale. It can be dragged at a fixed distance, and a click
        /// opens the confirm-link dialog.
        /// </summary>
        private GameObject addLinkSuggestion(Vector3 pos, Slide wp)
        {
            var go = IO.loadPrefab("GalroLia/Prefabs/LinkSuggestion");
            go.aEx_setUserValue(LINK_SUGGESTION_GO, true);

            var text = go.GetComponentInChildren<Text>();
            text.text = wp.slideName;

            go.transform.parent = currentSlide.createdSlideObject.transform;
            go.transform.localPosition    = pos;
            go.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);

            go.aEx_GetOrAddComponent<DragableObjectNewEventSystem>().keepDistToCam = true;

            var eventTrigger = go.aEx_GetOrAddComponent<PointerEventTrigger>();

            eventTrigger.onClick.AddListener( () =>
                {
                    TransparentOverlay.showOverlay((dialogUi, dialogF, dialogBox) => {
                        this.showConfirmLinkSuggestionDialog(dialogUi, dialogF, dialogBox, wp, go);
                    }, false, true, SPHERE_SIZE);
                }
            );

            return go;
        }

        /// <summary>
        /// Turns a floorplan direction into a sphere position. It measures the angle from the
        /// stored floorplan north vector to the direction of the other slide, rotates (0, 1)
        /// clockwise by that angle and maps it to (x, 0, y) at 25 units. Example: a direction equal
        /// to north gives angle 0 and (0, 0, 25).
        /// </summary>
        private Vector3 estimateLinkPosition(Slide currentWp, Slide otherWp)
        {
            Vector2 dirCurrentWpToOtherWp = (Vector2)(otherWp.getPositionOnFp(currentFloorplanSlide) - currentWp.getPositionOnFp(currentFloorplanSlide)).toVector3();            
            dirCurrentWpToOtherWp.Normalize();

            //get deg dir to other wp
            float degDirToNorth = MathExtensions.AngleTo(this.currentFloorplanSlide.floorplanDetails.getFloorplanNorthVector(), dirCurrentWpToOtherWp);

            Vector2 newVecToNorth = MathExtensions.RotateClockwise(Vector2.up, degDirToNorth);

            var vec3 = new Vector3(newVecToNorth.x, 0, newVecToNorth.y).normalized;

            return vec3 * LINK_DISTANCE;
        }
    }
}
