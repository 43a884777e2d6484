/*
 * Loads a zipped project, reads its slides.json into a SlideContainer and shows one slide at a
 * time as children of this GameObject, then drives navigation, node click commands and camera
 * input modes for it. showHoloProject unzips and loads the container, and showFirstSlide builds
 * the shared HoloConfig before the first showSlide call. Every later switch (gotoSlide,
 * next/previous, jumpBackInSlideHistory) goes through switchToSlideX into showSlide, which pushes
 * the slide being left onto slideHistory, broadcasts EventBus events, loads the new slide and sets
 * input modes. The useSensors, useRotationViaTouch and stereoMode properties read and write camera
 * components and depend on each other. The floorplan region draws a floorplan sprite with
 * clickable hotspots in front of the camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UcCamera;
using UcGoogleAnalytics;

using UcInput;
using UcModelLoader;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Commands;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;

using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using UcHoloplayer.UI;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

using Debug = UnityEngine.Debug;


namespace UcHoloplayer
{
    /**
     * Core component to create a holo experience.
     * Important: switching between slides
     */
    public class Zenterio : MonoBehaviour
    {
        /// <summary>
        /// Used for the project folder lookups and the window title; showHoloProject and
        /// showHoloProjectV2 set it before showFirstSlide reads it.
        /// </summary>
        public Project project;
        /// <summary>
        /// showSlide pushes the slide being left, before the new slide is loaded;
        /// jumpBackInSlideHistory pops from it.
        /// </summary>
        private Stack<Slide> slideHistory = new Stack<Slide>();
        /// <summary>
        /// Filled by loadSlideJson; showHoloProjectV2 expects it to be set already.
        /// </summary>
        public SlideContainer slideContainer;
        public SimpleUiScreen ui;

        public bool isFreshDownloaded;
        /// <summary>
        /// ORed with the stereo flag in the stereoMode setter to decide whether the auto cursor
        /// clicker is on.
        /// </summary>
        public bool alwaysUseHandsfreeClick;


        /// <summary>
        /// One loader shared by every HoloConfig built here, including the download-only config in
        /// loadAssetsForNeighbourSlidesOf.
        /// </summary>
        private ModelLoader modelLoader = new ModelLoader();
        /// <summary>
        /// Created anew in showFirstSlide; showSlide writes config.show, so it must exist before
        /// any slide is shown.
        /// </summary>
        public HoloConfig config;


        #region Slide EventHandling

        /// <summary>
        /// EventBus names; floorplanChanged carries the new parent floorplan slide and openHolo
        /// carries the Project.
        /// </summary>
        public const string EVENT_FLOORPLAN_CHANGED = "floorplanChanged";
        public const string EVENT_SHOW_LAYER = "showLayer";
        public const string EVENT_OPENHOLO = "openHolo";


        [Obsolete("Normally use EVENT_SLIDE_CHANGED_FROM_OLD_TO_NEW instead which fires which fires after the slide change and also passed the old active slide")]
        public const string EVENT_LEAVING_CURRENT_SLIDE = "leftOldSlide";

        [Obsolete("Use EVENT_SLIDE_CHANGED_FROM_OLD_TO_NEW instead which fires at the same time but also passed the old active slide")]
        public const string EVENT_ENTERED_NEW_SLIDE = "enteredNewSlide";
        /// <summary>
        /// Broadcast with (old, new) after the slide has loaded; on the first slide the old value
        /// is null.
        /// </summary>
        public const string EVENT_SLIDE_CHANGED_FROM_OLD_TO_NEW = "slideChanged";
        #endregion

        /// <summary>
        /// Loaded in OnEnable; addHotspotGO uses the active variant for the hotspot whose sId
        /// matches activeSlide and the plain one for all others.
        /// </summary>
        public Sprite hotspotSprite { get; private set; }
        public Sprite hotspotSpriteActive { get; private set; }
        /// <summary>
        /// The floorplan sprite uses sorting order 1, so hotspots at 2 draw above it.
        /// </summary>
        private const int WAYPOINT_SORTING_ORDER = 2;
        public Slide activeSlide { get; private set; }
        /// <summary>
        /// Cached floorplan slide; filled lazily from activeSlide and replaced only through
        /// setActiveFloorplanSlide.
        /// </summary>
        private Slide activeFloorplanslide;

        /// <summary>
        /// Finds or creates the singleton GameObject named holoName and returns its Zenterio,
        /// adding one if missing, so repeated calls with one name give the same component.
        /// </summary>
        public static Zenterio getOrAddInstance(string holoName)
        {
            return Singleton.aEx_GetOrAddGOSingleton(holoName).aEx_GetOrAddComponent<Zenterio>();
        }

        /// <summary>
        /// The parent floorplan is read once and then cached; showSlide compares against this cache
        /// but never updates it.
        /// </summary>
        internal Slide getActiveFloorplanSlide()
        {
            if (activeFloorplanslide == null)
            {
                activeFloorplanslide = activeSlide.getParentFloorplan();
            }
            return activeFloorplanslide;
        }

        internal void setActiveFloorplanSlide(Slide floorplanSlide)
        {
            this.activeFloorplanslide = floorplanSlide;
        }

        /// <summary>
        /// Returns the live stack, so changes made by callers affect jumpBackInSlideHistory.
        /// </summary>
        internal Stack<Slide> getSlideHistory()
        {
            return slideHistory;
        }



        /**
         * doesn't work with multiple holo objects on screen at once
         */
        [Obsolete("use getComponent instead, might be possible to have multiple holos shown at once in the future!")]
        public static Zenterio instance { get; private set; }

        #region com.unity3d.player.UnityPlayerActivity
        /**
          * Create empty zenterio instance
          */
        public void Awake()
        {
            // The static instance points to the most recently awakened component; closeFloorplan
            // and destroyFloorplanGameobject read it.
            instance = this;
        }

        public void OnEnable()
        {
            QrCodeScanner.instance(false).aEx_setEnabled(false);//prevent the qr scancomponent interferes with comunication to android activity

            // Both sprites are reloaded on every enable and used later for floorplan hotspots.
            hotspotSprite = IO.loadAsset<Sprite>("UcHoloplayer/Icons/white/ic_waypoint");
            hotspotSpriteActive = IO.loadAsset<Sprite>("UcHoloplayer/Icons/white/ic_waypoint_block_selected");

            Application.targetFrameRate = 60;
            
            // Runs on each enable and attaches the light render settings object under the main
            // camera.
            UserHead.mainCamera.aEx_addChild(LightSettingsHelper.getLightRenderSettings());
        }
        #endregion

        #region MenuHelper calls

        /**
         * download holo file (.hfb) and show it
         */
        [Obsolete]
        public bool showHoloFromWeb(Project p, FileX folderToExtractTo, Action<bool> onProjectLoaded = null)
        {
            // The same task name keys the progress screen, which is set to 0 here and to 100 in
            // the download callback.
            string taskName = "downloadHoloFile";
            ProgressScreen.showProgress(taskName, 0);
            // The returned bool comes from the download helper; the project is shown later in the
            // callback, and onProjectLoaded receives whether the first slide was displayed.
            return LoadProjectExtension.downloadZippedSlideContainerFile(p, folderToExtractTo, projectPath =>
            {
                AnalyticsHelper.TrackEvent("LoadHolo", "from web");

                ProgressScreen.showProgress(taskName, 100);
                var isShownNow = showHoloProject(projectPath, folderToExtractTo, p);
                // openHolo is broadcast whether or not the first slide could be shown.
                EventBus.Broadcast(EVENT_OPENHOLO, p);
                if (onProjectLoaded != null)
                    onProjectLoaded(isShownNow);
            });
        }

        internal SlideContainer getHoloProject()
        {
            return slideContainer;
        }
        /**
         * show the following holo file (.hfb) and show it
         */
        [Obsolete]
        public bool showHoloProject(FileX zippedHoloFilePath, FileX folderForAllCachedHolos, Project p)
        {
            // The project is assigned before the file check, so it stays set even when this
            // returns false.
            project = p;
            var processHoloFile = "processHoloFile";
            ProgressScreen.showProgress(processHoloFile, 0);

            AnalyticsHelper.TrackScreen("Show Holo");

            // A missing file returns false before progress reaches 100.
            if (!zippedHoloFilePath.exists)
            {
                Log.e("The file " + zippedHoloFilePath + " does not exist!");
                return false;
            }

            // Each project is extracted into a child named after its id, e.g. id 42 gives folder
            // "42" under the cache folder.
            var targetProjectFolder = folderForAllCachedHolos.getChild("" + p.id, false);
            ZipHelper.unzip(zippedHoloFilePath, targetProjectFolder);

            LoadProjectExtension.saveProjectToJson(p, targetProjectFolder);

            ProgressScreen.showProgress(processHoloFile, 80);
            bool successfullyShownFirstSlide = false;
            // The first slide is shown only when slides.json produced a container.
            if (loadSlideJson(p, targetProjectFolder))
            {
                successfullyShownFirstSlide = showFirstSlide(slideContainer);
            }
            ProgressScreen.showProgress(processHoloFile, 100);
            return successfullyShownFirstSlide;
        }

        internal bool showFirstSlide(SlideContainer container)
        {
            // Returns false before creating a config when the container has no start slide.
            Slide slideToStartWith = ZenterioV2Helper.getSlideToStartWith(container);
            if (slideToStartWith == null)
                return false;

            bool isFirstSlideDisplayed = false;
            
            // A fresh config per call, with a new download queue and the shared model loader; it
            // has to exist before showSlide.
            config = new HoloConfig(modelLoader, newDownloadQueue());
            // Node commands become click actions through createCommandDelegate when slides are
            // built.
            config.onCreateCommandForNode = createCommandDelegate;

            isFirstSlideDisplayed = showSlide(slideToStartWith);
            setupFlyingMenuContainer();
            // Head-mounted displays get the network factory; otherwise the 2D HUD path runs only
            // outside stereo mode.
            if (RenraVo.SimpleUi.Util.VRHelper.IsHmd())
                ZenterioNetworkFactory.instance(true);
            else if (!stereoMode)
                show2dHUD();

            gameObject.aEx_GetOrAddComponent<KeyboardInputControl>();
            if (isFirstSlideDisplayed)
            {
                // Title only on success, e.g. "Project Demo (ID: 7)".
                SystemHelper.setWindowTitle("Project " + project.name + " (ID: " + project.id + ")");
            }

            return isFirstSlideDisplayed;
        }

        private void setupFlyingMenuContainer()
        {
            // GetOrAdd and the current-modifier check keep repeated calls from stacking a second
            // FlyingRadialMenu.
            var flyingMenuContainer = getFlyingMenuContainer();
            var uiScreen = flyingMenuContainer.aEx_GetOrAddComponent<SimpleUiScreen>();
            if (uiScreen.getCurrentUiModifier<FlyingRadialMenu>() == null)
                uiScreen.show(ScriptableObject.CreateInstance<FlyingRadialMenu>());

            flyingMenuContainer.aEx_GetOrAddComponent<RenraVo.SimpleUi.Controls.FlyingMenuController>().aEx_setEnabled(true);
        }

        private bool loadSlideJson(Project p, FileX targetProjectFolder)
        {
            // slides.json is expected at the root of the extracted project folder.
            FileX slidesJsonFile = targetProjectFolder.getChild("slides.json", true);
            this.slideContainer = slidesJsonFile.loadJsonFile<SlideContainer>();

            // When the container was migrated to the latest data model, the file is rewritten so
            // later loads read the migrated form.
            if (slideContainer.updateToLatestDatamodel(p))
            {
                IO.saveToJsonFile(slideContainer, slidesJsonFile);
            }

            return slideContainer != null;
        }

        /**
        * version without Slide object, need to load Holoconfig
        */
        internal void showHoloProjectV2(Project project)
        {
            // Skips unzipping and JSON loading; slideContainer must already be loaded.
            this.project = project;
            showFirstSlide(slideContainer);
        }

        private void show2dHUD()
        {
        }

        public GameObject getFlyingMenuContainer()
        {
            // GetOrAddChild returns the same child on every call.
            return this.gameObject.aEx_GetOrAddChild("FlyingMenuContainer");
        }

      

        internal void closeHolo()
        {
            // The useSensors setter ignores false while stereo mode is on, so in stereo the
            // sensors stay enabled here.
            useSensors = false;
            UserHead.transform.localRotation = Quaternion.identity;

            // Children are destroyed first, then this GameObject, and unused assets are unloaded
            // afterwards.
            gameObject.aEx_destroyAllChildren();
            this.gameObject.aEx_destroy();
            Resources.UnloadUnusedAssets();
        }

        #endregion

        /**
         * Show scene for the given slide
         * hide current scene
         */
        private bool showSlide(Slide newSlideToShow)
        {
            // Returns false for a null slide or the already active slide; otherwise true only when
            // loading did not throw.
            if (newSlideToShow == null)
            {
                Log.e("Passed slide was null, cant show slide");
                return false;
            }
            // show=true makes loadSlide build visible objects, unlike the show=false download-only
            // config.
            config.show = true;
            var curSlide = activeSlide;
            bool isShownNow = false;
            if (curSlide != null)
            {
                if (curSlide == newSlideToShow)
                {
                    Log.e("Cant switch to already active slide");
                    return false;
                }

                // The first slide pushes nothing because activeSlide is still null.
                slideHistory.Push(curSlide);
            }

            if (activeFloorplanslide == null)
            {
                activeFloorplanslide = activeSlide.getParentFloorplan();
            }

            // The leaving event fires with (current, new) before activeSlide changes.
            EventBus.Broadcast(EVENT_LEAVING_CURRENT_SLIDE, curSlide, newSlideToShow);

            // Compares against the cached floorplan, which this method leaves unchanged.
            if (newSlideToShow.getParentFloorplan() != getActiveFloorplanSlide())
            {
                EventBus.Broadcast<Slide>(EVENT_FLOORPLAN_CHANGED, newSlideToShow.getParentFloorplan());
            }
            // activeSlide changes before loading, so loadSlide and listeners already see the new
            // slide; if loading throws, it stays set and false is returned.
            activeSlide = newSlideToShow;

            try
            {
                // Load errors passed to the callback are only logged; gameObject is handed to
                // loadSlide as well.
                LoadProjectExtension.loadSlide(newSlideToShow, config, LoadProjectExtension.getProjectFolder(project, true), (e) =>
                {
                    Log.e(e);
                }, gameObject);
                // Activates the object that loadSlide stored on the slide.
                newSlideToShow.createdSlideObject.aEx_SetActive(true);
                setPlayerStateForSlide(newSlideToShow);
                // Camera rotation and FOV come from the slide and run after
                // setPlayerStateForSlide, so they see the sensor state it chose.
                ZenterioV2Helper.applyCamRotationAndFovFromSlide(newSlideToShow, useSensors);

                // Both the older entered event and the combined changed event fire on every
                // successful switch.
                EventBus.Broadcast(EVENT_ENTERED_NEW_SLIDE, newSlideToShow);
                EventBus.Broadcast(EVENT_SLIDE_CHANGED_FROM_OLD_TO_NEW, curSlide, newSlideToShow);

                return true;
            }
            catch (Exception e)
            {
                // An exception is logged and the method falls through to return false.
                Log.e("failed loadSlide: " + e);
            }
            return isShownNow;
        }

        private void setPlayerStateForSlide(Slide newSlideToShow)
        {
            // Checks slide kinds in order: 360, AR without marker, AR with marker; anything else
            // is only logged.
            if (newSlideToShow.is360Slide())
            {
                // In a 360 slide the flying menu is visible only in stereo mode.
                getFlyingMenuContainer().aEx_SetActive(stereoMode);
                useRotationViaTouch = true;
                showMarker3dModel = true;
            }
            else if (newSlideToShow.isArWithoutMarkerSlide())
            {
                setupFor3dSlideWithoutMarker(newSlideToShow);
            }
            else if (newSlideToShow.isArWithMarkerSlide())
            {
                setupForArWithMarkerSlide(newSlideToShow);
            }
            else
            {
                Log.e("Can't handle slide: markerType=" + newSlideToShow.markerType + ", slideType=" + newSlideToShow.slideType);
            }
        }

        private void setupFor3dSlideWithoutMarker(Slide newSlideToShow)
        {
            // In stereo the setter refuses false, so useSensors stays true and touch rotation is
            // then set false; outside stereo sensors go off and touch rotation on.
            useSensors = false;
            newSlideToShow.createdSlideObject.aEx_GetOrAddComponent<ObjectGrabber>();
            useRotationViaTouch = !useSensors;
        }

        private void setupForArWithMarkerSlide(Slide newSlideToShow)
        {
            // Both marker types hide the flying menu; any other markerType leaves it as it was.
            switch (newSlideToShow.markerType)
            {
                case "TYPE_2D":
                    this.getFlyingMenuContainer().SetActive(false);
                    break;
                case "TYPE_3D":
                    this.getFlyingMenuContainer().SetActive(false);
                    break;
            }
            // Marker slides show marker UI and turn off both sensor and touch rotation, with
            // sensors still kept on in stereo by the setter.
            showMarker3dModel = true;
            useSensors = false;
            useRotationViaTouch = false;
        }


        [Obsolete("use extension instead")]
        public void loadThumnailForSlide(Slide s, Action<FileX> onLoaded)
        {
            LoadProjectExtension.loadThumnailForSlide(s, LoadProjectExtension.getProjectFolder(project, true), onLoaded);
        }

        [Obsolete("use extension instead")]
        public void loadBrandingLogo(Branding b, int slideId, Action<FileX> onLoaded)
        {
            LoadProjectExtension.loadBrandingLogo(b, slideId, LoadProjectExtension.getProjectFolder(project, true), onLoaded);
        }

        /// <summary>
        /// Commands whose value parses as JSON instructions become an animation action; all others
        /// become a closure that calls executeCommand at click time with the captured command.
        /// </summary>
        private UnityAction createCommandDelegate(Node n, FileX extractTo, GameObject nodeObj)
        {
            HoloCommand cmd = n.command;
            InfoTextTables animKeyFrames = cmd.valueIsJsonInstructions();
            if (animKeyFrames != null)
            {
                return AnimationController.createAnimationForJsonCommand(animKeyFrames, nodeObj);
            }
            else
            {
                return new UnityAction(() =>
                {
                    executeCommand(cmd, nodeObj, extractTo);
                });
            }
        }

        public void executeCommand(HoloCommand command, GameObject goWithCommand, FileX extractTo)
        {
            // In stereo mode only commands that ZenterioV2Helper allows for stereo clicks run.
            if (stereoMode && !ZenterioV2Helper.shouldEnableOnClickInStereoMode(command))
                return;

            // Dispatch on the command name string; unknown names are logged and ignored.
            switch (command.name)
            {
                case "gotoSlide":
                    // An id without a matching slide ends with
                    // switchToSlideWithSimilarTimestampToCurrentSlide returning false.
                    gotoSlide(command.value.getGotoCmdTargetSlideId());
                    break;
                case "openUrl":
                    ShareHelper.openUrl(command.value.url);
                    break;
                case "showInfoText":
                    // The close callbacks are empty; the dialogs only display text.
                    DialogBoxOverlayV2.showInfo("Info", command.value.info, "Close", () =>
                    {
                    });
                    break;
                case "showWarningText":
                    DialogBoxOverlayV2.showError("Warning", command.value.warningText, "Close", () =>
                    {
                    });
                    break;
                case "showHide":
                    // Each listed group is toggled, so an id listed twice toggles back to its
                    // starting visibility.
                    foreach (string groupID in command.value.groupIDs)
                    {
                        showHideGroupNode(this.activeSlide, groupID);
                    }
                    break;
                case "attachFile":
                    // The file name is resolved through a callback, then looked up in the project
                    // folder.
                    LoadProjectExtension.getFileNameForCommandFile(command, (fileName) =>
                    {
                        HoloCommandShowFileHelper.showFile(LoadProjectExtension.getProjectFolder(project, true).getChild(fileName, true), goWithCommand);
                    });
                    break;
                case "sendMail":
                    // Opens a mail to the stored address with an empty subject and body.
                    ShareHelper.sendMail(command.value.mailAddress, "", "", null);
                    break;
                case "callNumber":
                    // Builds a tel: URI, e.g. "tel:123".
                    Application.OpenURL("tel:" + command.value.telNumber);
                    break;
                case "addSound":
                    playAudioCommand(command, extractTo, goWithCommand);
                    break;
                default:
                    Log.e("Can't handle command " + command.name);
                    break;
            }
        }

        /// <summary>
        /// Toggles the visibility of the outer group node with that id on the active slide; unknown
        /// ids do nothing.
        /// </summary>
        private static void showHideGroupNode(Slide activeSlide, string groupId)
        {
            var group = activeSlide.getOuterGroupNode(groupId);
            if (group != null)
            {
                group.setGroupVisibility(!group.getGroupVisibility());
            }
        }

        /// <summary>
        /// Acts as a toggle: a second click while the node's sound is playing stops it instead of
        /// restarting it.
        /// </summary>
        private void playAudioCommand(HoloCommand c, FileX extractTo, GameObject nodeObj)
        {
            var soundPlayerGo = nodeObj.aEx_GetOrAddChild("SoundPlayer");
            var sp = soundPlayerGo.aEx_GetOrAddComponent<SoundPlayer>();
            if (sp.isPlaying())
            {
                sp.stopSound();
                return;
            }
            LoadProjectExtension.getFileNameForCommandFile(c, fallbackFileName =>
            {
                // Configures and plays on the main thread, since the file name arrives in a
                // callback and SoundPlayer is a Unity component.
                MainThread.InvokeAsync(() =>
                {
                    FileX soundFileOnDisk = extractTo.getChild(fallbackFileName, false);

                    sp.config(c.value.repeat, c.value.autoplay, c.value.urlToAudio, extractTo, fallbackFileName);
                    // Autoplay sounds are only configured here; non-autoplay sounds are started by
                    // this click.
                    if (!c.value.autoplay)
                    {
                        bool hasAlreadyBeenPlayed = sp.playSound();
                        // On desktop, when playSound returns false, the file is opened with
                        // showFile instead.
                        if (!hasAlreadyBeenPlayed && SystemHelper.isDesktop())
                        {
                            HoloCommandShowFileHelper.showFile(LoadProjectExtension.getProjectFolder(project, true).getChild(fallbackFileName, true), nodeObj);
                        }
                    }
                });
            });
        }

        public void gotoSlide(long sId)
        {
            switchToSlideWithSimilarTimestampToCurrentSlide(LoadProjectExtension.getSlideForId(this.slideContainer, sId));
        }

        /// <summary>
        /// For a time-travel parent, and when the current slide has a valid timestamp, it switches
        /// to the variant whose timestamp is closest to the current one, unless that variant is the
        /// active slide itself, in which case the parent is kept.
        /// </summary>
        public bool switchToSlideWithSimilarTimestampToCurrentSlide(Slide slideToSwitchTo)
        {
            if (slideToSwitchTo == null)
            {
                return false;
            }
            if (slideToSwitchTo.isTimetravelParent() && activeSlide.hasValidTimeStamp())
            {
                var slideVariantToShow = LoadProjectExtension.getSlideWithSimilarTimestamp(slideToSwitchTo, activeSlide);
                if (slideVariantToShow != activeSlide)
                    slideToSwitchTo = slideVariantToShow;
            }

            bool switchedToSlide = switchToSlideX(slideToSwitchTo);

            return switchedToSlide;
        }

        /// <summary>
        /// Null, the active slide, or an exception all give false; exceptions are logged.
        /// </summary>
        public bool switchToSlideX(Slide slideToSwitchTo)
        {
            if (slideToSwitchTo == null)
            {
                return false;
            }
            bool switchedToSlide = false;
            try
            {
                Slide oldSlide = activeSlide;
                if (oldSlide == slideToSwitchTo)
                {
                    Debug.LogWarning("cant switch to already current slide");
                    return false;
                }
                Slide slideToShow = slideToSwitchTo;
                // A floorplan slide with children shows its first child, e.g. slideNodesV2 [A, B]
                // shows A; with no children the floorplan slide itself is shown.
                if (slideToSwitchTo.isFloorplanSlide() && slideToSwitchTo.slideNodesV2.isNullOrEmpty() == false)
                {
                    slideToShow = slideToSwitchTo.slideNodesV2[0];
                }
                switchedToSlide = showSlide(slideToShow);
                if (switchedToSlide)
                {
                    // The old slide fades out only after the new one has been shown successfully.
                    fadeOudOldSlide(oldSlide);
                }
            }
            catch (Exception e)
            {
                Log.e("switchToSlideX: " + e);
            }
            return switchedToSlide;
        }

        private void enableCurrentScene(bool enable)
        {
            // Looks up the active slide's scene as the direct child named by its slideName.
            this.gameObject.aEx_GetChild(activeSlide.slideName).aEx_SetActive(enable);
        }

        /// <summary>
        /// Returns false when there is no slide or no created object; otherwise it shrinks the
        /// inner content, attaches a fade-out animation and returns true.
        /// </summary>
        private bool fadeOudOldSlide(Slide slideToFadeOut)
        {
            if (slideToFadeOut != null && slideToFadeOut.createdSlideObject != null)
            {
                var outerGo = slideToFadeOut.createdSlideObject;
                var innerSlideContent = outerGo.aEx_GetChild(0);
                // Runs when the fade animation reports completion and ends by unloading unused
                // assets.
                Action<GameObject> onSlideContentDestroyed = (slideContentObject) =>
                {
                    if (outerGo == null)
                    {
                        innerSlideContent.aEx_destroy();
                        outerGo.aEx_destroy();
                        outerGo = null;
                    }
                    Resources.UnloadUnusedAssets();
                };
                if (!RenraVo.SimpleUi.Util.VRHelper.IsHmd())
                {
                    // Outside an HMD the inner content is moved under the main camera, its outer
                    // object is destroyed and the slide's reference is cleared.
                    innerSlideContent.transform.parent = Camera.main.transform;
                    bool ds = slideToFadeOut.createdSlideObject.aEx_destroy();
                    slideToFadeOut.createdSlideObject = null;
                }
                // Shrinks the content to 80%, e.g. a scale of 1 becomes 0.8.
                innerSlideContent.transform.localScale *= .8f;
                innerSlideContent.AddComponent<SlideFadeOutAnimation>().onFadeOutComplete = onSlideContentDestroyed;
                return true;
            }
            return false;
        }


        /** 
        * Try load the next and the previous sheet to buffer them for a fast switch
        */
        [Obsolete("Will not work correctly at the moment because it uses .getNextSlide and .getPreviousSlide")]
        private void loadAssetsForNeighbourSlidesOf(Slide currentSlide)
        {
            // Builds a download-only config (show=false) and cancels pending tasks, then queues
            // the next slide, every goto target of the current nodes and the previous slide.
            var onlyDownload = new HoloConfig(config.modelLoader, newDownloadQueue());
            onlyDownload.show = false;
            clearExistingDownloadCacheTasks();

            downloadSlidesTasks.addTask(() => LoadProjectExtension.loadSlide(LoadProjectExtension.getNextSlide(slideContainer.slides, currentSlide), onlyDownload, LoadProjectExtension.getProjectFolder(project, true), (e) => Log.e(e), null));

            foreach (Node n in currentSlide.nodes)
            {
                Slide targetSlide = ZenterioV2Helper.getTargetSlideInGotoCommand(slideContainer, n.command);
                if (targetSlide != null)
                {
                    downloadSlidesTasks.addTask(() => LoadProjectExtension.loadSlide(targetSlide, onlyDownload, LoadProjectExtension.getProjectFolder(project, true), (e) => Log.e(e), null));
                }
            }

            downloadSlidesTasks.addTask(() => LoadProjectExtension.loadSlide(LoadProjectExtension.getPreviousSlide(slideContainer.slides, currentSlide), onlyDownload, LoadProjectExtension.getProjectFolder(project, true), (e) => Log.e(e), null));
        }

        #region fresh download code

        /// <summary>
        /// A new queue per call, so each HoloConfig gets its own.
        /// </summary>
        private static TaskQueueV3<System.Boolean> newDownloadQueue()
        {
            var queue = new TaskQueueV3<System.Boolean>(5);
            return queue;
        }


        /// <summary>
        /// Shared queue for prefetching; clearExistingDownloadCacheTasks aborts everything queued
        /// in it.
        /// </summary>
        TaskQueueV3<System.Boolean> downloadSlidesTasks = new TaskQueueV3<bool>(2);

        private void clearExistingDownloadCacheTasks()
        {
            downloadSlidesTasks.AbortAndCancelAllTasks();
        }

        /// <summary>
        /// Neighbours are taken from the active floorplan's slideNodesV2 order.
        /// </summary>
        public bool hasPreviousSlide()
        {
            return getPreviousSlidesToShow() != null;
        }

        /// <summary>
        /// Vibrates whenever the switch fails, including when there is no previous slide.
        /// </summary>
        public bool switchToPreviousSlide()
        {
            Slide slideToShow = getPreviousSlidesToShow();
            if (!switchToSlideWithSimilarTimestampToCurrentSlide(slideToShow))
            {
                CommandDeviceVibrate.vibrateOnce();
                return false;
            }
            return true;
        }

        public bool hasNextSheet()
        {
            return GetNextSlideToShow() != null;
        }

        public bool switchToNextSlide()
        {
            Slide slideToShow = GetNextSlideToShow();
            if (!switchToSlideWithSimilarTimestampToCurrentSlide(slideToShow))
            {
                CommandDeviceVibrate.vibrateOnce();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null when there is no active floorplan; otherwise the slide after activeSlide in
        /// that floorplan's slideNodesV2.
        /// </summary>
        private Slide GetNextSlideToShow()
        {
            Slide floorplanSlide = getActiveFloorplanSlide();
            if (floorplanSlide == null)
            {
                return null;
            }
            Slide curloorplanSlide = LoadProjectExtension.getNextSlide(floorplanSlide.slideNodesV2, activeSlide);
            return curloorplanSlide;
        }

        private Slide getPreviousSlidesToShow()
        {

            Slide floorplanSlide = getActiveFloorplanSlide();
            if (floorplanSlide == null)
            {
                return null;
            }
            Slide curSlide = LoadProjectExtension.getPreviousSlide(floorplanSlide.slideNodesV2, activeSlide);
            return curSlide;
        }

        /// <summary>
        /// The switch pushes the slide being left, so it is popped again. E.g. history [A] with B
        /// active: pop A, show A pushes B, pop B, leaving history empty and A active.
        /// </summary>
        public bool jumpBackInSlideHistory()
        {
            if (slideHistory.Count < 1)
            {
                return false;
            }
            var prevSlide = slideHistory.Pop();

            // On failure the popped slide is not put back.
            bool success = switchToSlideX(prevSlide);
            if (success) slideHistory.Pop(); //the slide that the switch pushed
            return success;
        }
        #endregion

        /// <summary>
        /// The getter only reads the existing touch component's enabled state; the setter enables
        /// or disables touch rotation and zoom together, then passes both flags to
        /// updateRotationFuserState.
        /// </summary>
        public bool useRotationViaTouch
        {
            get
            {
                return RotationByTouchV2.instance(false).aEx_isEnabled();
            }
            set
            {
                RotationFuser.instance(value);
                RotationByTouchV2.instance(value).aEx_setEnabled(value);
                ZoomableV2.instance(value).aEx_setEnabled(value);
                ZenterioV2Helper.updateRotationFuserState(useSensors, useRotationViaTouch);
            }
        }


        public bool useSensors
        {
            get
            {
                // Always false on devices without a gyroscope, whatever the component state.
                return SystemInfo.supportsGyroscope && GyroControllerV3.instance(false).aEx_isEnabled();
            }
            set
            {
                // Sensors are kept on while stereo mode is active; the call just logs a warning.
                if (value == false && stereoMode == true)
                {
                    Debug.LogWarning("Will not turn of sensors while cardboard mode is active");
                    return;
                }
                RotationFuser.instance(value);
                GyroControllerV3.instance(value).aEx_setEnabled(value);
                ZenterioV2Helper.updateRotationFuserState(useSensors, useRotationViaTouch);
            }
        }

        public void blockPitchUpDown(bool block)
        {
            RotationFuser.instance(true).blockPitchUpDown = block;
        }

        /// <summary>
        /// The getter is true when any object tagged MarkerUiTag is active in the hierarchy.
        /// </summary>
        public bool showMarker3dModel
        {
            get
            {
                var markerUis = SimpleUiExtensions.aEx_FindGameObjectsWithTagSmart("MarkerUiTag");
                foreach (GameObject i in markerUis)
                {
                    if (i.activeInHierarchy)
                    {
                        return true;
                    }
                }
                return false;
            }
            set
            {
                try
                {
                    var markerUis = SimpleUiExtensions.aEx_FindGameObjectsWithTagSmart("MarkerUiTag");
                    if (markerUis != null && markerUis.Length > 0)
                        foreach (GameObject i in markerUis)
                        {
                            // Only tagged objects whose parent is active are switched; exceptions
                            // are logged.
                            if (i.aEx_GetParent().activeInHierarchy)//dont disable for siblings
                            {
                                i.SetActive(value);
                            }
                        }
                }
                catch (System.Exception e)
                {
                    Log.e(e);
                }
            }
        }

        public bool stereoMode
        {
            get
            {
                return StereoView.instance(false).aEx_isEnabled();
            }
            set
            {
                // StereoView is switched first, so when leaving stereo the useSensors=false below
                // already sees stereoMode false and is not refused.
                StereoView.instance(value).aEx_setEnabled(value);
                if (value)
                {
                    useSensors = true;//calls instance creater, so need to make sure camera object present
                    resetPossibleTouchRotation();
                    // Entering stereo removes the Holo2dHUD child and resets touch rotation.
                    this.gameObject.aEx_GetChild("Holo2dHUD").aEx_destroy();
                }
                else
                {
                    useSensors = false;
                    show2dHUD();
                }
                // The cursor clicker is on in stereo or whenever alwaysUseHandsfreeClick is set.
                HandsfreeClick.useAutoCursorClicker(alwaysUseHandsfreeClick || value);
            }
        }

        private static void resetPossibleTouchRotation()
        {
            // Resets only when the main camera has a RotationFuser.
            var camCtr = Camera.main.gameObject.GetComponent<RotationFuser>();
            if (camCtr != null)
            {
                camCtr.resetTouchRotation();
            }
        }


        #region Floorplan Logic
        [Obsolete("3d floorplan logic outdated by VelvatroFloorplanHudV3")]
        private void destroyFloorplanGameobject()
        {
            // Uses the static instance, not this, to reach the Floorplan child.
            GameObject container = instance.gameObject.aEx_GetOrAddChild("Floorplan");
            this.closeFloorplan(container);
        }

        [Obsolete("3d floorplan logic outdated by VelvatroFloorplanHudV3")]
        internal void showActiveFloorplan(GameObject fpWrapper, Slide floorplanSlide)
        {
            if (floorplanSlide == null)
            {
                return;
            }


            // Hides the flying menu and the current scene, sets the camera for floorplan viewing,
            // then downloads and shows the plan image.
            this.getFlyingMenuContainer().aEx_SetActive(false);
            enableCurrentScene(false);
            Zenterio.resetCamComponentsForFloorplan(true);
            this.showFloorplanSprite(fpWrapper, floorplanSlide.floorplanDetails);
        }
        [Obsolete("3d floorplan logic outdated by VelvatroFloorplanHudV3")]
        internal void showActiveFloorplan(GameObject fpWrapper)
        {
            // Needs the container to have floorplan slides and an active floorplan slide;
            // otherwise it logs and returns.
            if (HoloModelExtensions.getFloorplanSlides(slideContainer).isNullOrEmpty() || getActiveFloorplanSlide() == null)
            {
                Log.e("showFirstFloorplan::slide doesn't have floorplan slide");
                return;
            }

            showActiveFloorplan(fpWrapper, getActiveFloorplanSlide());
        }

        [Obsolete("3d floorplan logic outdated by VelvatroFloorplanHudV3")]
        private void showFloorplanSprite(GameObject fpWrapper, Floorplan plan)
        {
            // The sprite is set up inside the download callback, after the image is on disk.
            LoadProjectExtension.downloadFloorplan(plan, LoadProjectExtension.getProjectFolder(project, true), (floorplanImgFile) =>
            {
                this.setupFloorplanSprite(fpWrapper, plan);
            }, 30);
        }

        [Obsolete("3d floorplan logic outdated by VelvatroFloorplanHudV3")]
        internal void showFloorplan(GameObject fpWrapper, Floorplan floorplan)
        {

            // The menu is hidden before the check, so it stays hidden when the check fails.
            this.getFlyingMenuContainer().aEx_SetActive(false);
            if (HoloModelExtensions.getFloorplanSlides(slideContainer).isNullOrEmpty())
            {
                Log.e("showFirstFloorplan::slide doesn't have floorplan slide");
                return;
            }
            setupFloorplanSprite(fpWrapper, floorplan);
        }

        [Obsolete("3d floorplan logic outdated by VelvatroFloorplanHudV3")]
        private void setupFloorplanSprite(GameObject fpWrapper, Floorplan floorplan)
        {
            // Loads the uploaded plan image from the floorplan folder into a SpriteRenderer on the
            // fpImg child.
            var filename = LoadProjectExtension.getUploadedFloorplanFilename(floorplan, LoadProjectExtension.getFloorplanFolder(floorplan, LoadProjectExtension.getProjectFolder(project, true)));
            GameObject planGo = fpWrapper.aEx_GetOrAddChild("fpImg");
            SpriteRenderer sprRenderer = planGo.aEx_GetOrAddComponent<SpriteRenderer>();
            var sprite = IO.loadAsset<Sprite>(filename);
            sprRenderer.sprite = sprite;
            sprRenderer.sortingOrder = 1;

            // The plan texture is destroyed together with the plan object.
            planGo.AddComponent<OnDestroyListener>().onDestroy = () =>
            {
                Texture2D tex = sprRenderer.sprite.texture;
                if (tex != null)
                {
                    tex.destroy();
                }
            };


            // Bounds are read here and used by the deferred positioning and hotspot placement.
            float height = sprRenderer.bounds.size.y;
            float width = sprRenderer.bounds.size.x;
            planGo.transform.localScale = new Vector3(1, 1, 1);
            planGo.aEx_GetOrAddComponent<DragableObjectOldEventSystem>().aEx_setEnabled(true);
            // Positioning and hotspot creation wait for the next update.
            fpWrapper.execOnNextUpdate(() =>
             {
                 initLocalPos(planGo, height, width);

                 if (floorplan.hotspotsV2 != null)
                 {
                     // Existing hotspots are removed first, so repeated setups do not duplicate
                     // them.
                     planGo.aEx_destroyAllChildren();
                     foreach (FloorplanItem spot in floorplan.hotspotsV2)
                     {
                         addHotspotGO(spot, height, width, fpWrapper, planGo);
                     }
                 }
             });
        }

        [Obsolete("3d floorplan logic outdated by VelvatroFloorplanHudV3")]
        private static void resetCamComponentsForFloorplan(bool floorplanIsActive)
        {
            GyroControllerV3.instance(false).aEx_setEnabled(!floorplanIsActive);
            RotationFuser.instance(true).aEx_setEnabled(!floorplanIsActive);
            RotationByTouchV2.instance(true).aEx_setEnabled(!floorplanIsActive);
            var erm = ZoomableV2.instance(true);
            erm.aEx_setEnabled(true);
            erm.minFov = 2;
            erm.maxFov = 90;
            erm.resetZoom();
        }

        [Obsolete("3d floorplan logic outdated by VelvatroFloorplanHudV3")]
        private void initLocalPos(GameObject planGO, float height, float width)
        {

            Camera cam = UserHead.mainCamera.GetComponent<Camera>();
            Vector3 worldCoordinatesOfScreenCenter;
            Vector2 screenDimensions;

            cam.calcWorldSpaceCoordsToCenterObject(out worldCoordinatesOfScreenCenter, out screenDimensions);

            float factX = screenDimensions.x / width;
            float factY = screenDimensions.y / height;


            float targetScaleFactor = factX < factY ? factX : factY;

            var offset = worldCoordinatesOfScreenCenter - cam.transform.position;
            offset *= (1 / targetScaleFactor);

            planGO.transform.localPosition = cam.transform.position + offset;

            planGO.transform.localRotation = cam.transform.rotation;
        }

        [Obsolete("3d floorplan logic outdated by VelvatroFloorplanHudV3")]
        private void addHotspotGO(FloorplanItem spot, float height, float width, GameObject fpWrapper, GameObject planGo)
        {

            GameObject wpGo = planGo.aEx_addChild(new GameObject("hotspot"));
            SpriteRenderer wpSprRenderer = wpGo.AddComponent<SpriteRenderer>();
            wpSprRenderer.sortingOrder = WAYPOINT_SORTING_ORDER;


            Sprite sprite;
            if (spot.sId.Equals(activeSlide.sId))
            {
                sprite = hotspotSpriteActive;
            }
            else
            {
                sprite = hotspotSprite;
            }

            wpSprRenderer.sprite = sprite;
            var b = wpGo.aEx_GetOrAddComponent<OnClickCommand>();
            b.onClick = (a) => closeFloorplan(fpWrapper);

            normalizeWPSize(wpGo, planGo);

            float z = -0.1f;
            wpGo.transform.localPosition = new Vector3(width * spot.x - width / 2, height * spot.y - height / 2, z);
        }

        [Obsolete("3d floorplan logic outdated by VelvatroFloorplanHudV3")]
        private void normalizeWPSize(GameObject go, GameObject fpGo)
        {
            // The target size is the screen-size average divided by the plan's lossy scale
            // magnitude, times 0.1; e.g. 1920x1080 gives 1500, divided by 1.732 (scale 1,1,1) is
            // about 866, so about 86.6.
            float desiredSize = (Screen.height + Screen.width) / 2f;
            desiredSize /= fpGo.transform.lossyScale.magnitude;
            desiredSize *= .1f;

            LockToScreenSize size = go.aEx_GetOrAddComponent<LockToScreenSize>();
            size.sizeOnScreen = desiredSize;
            size.maxScaleFactor = 1;

            Log.e("waypointFirstScale: " + waypointFirstScale);

            // setFirstScale runs only for a positive value, so the initial -1 skips it.
            if (waypointFirstScale > 0)
                size.setFirstScale(waypointFirstScale);

            size.resize();
        }

        /// <summary>
        /// -1 keeps setFirstScale from being called in normalizeWPSize.
        /// </summary>
        private float waypointFirstScale = -1;

        [Obsolete("3d floorplan logic outdated by VelvatroFloorplanHudV3")]
        internal void closeFloorplan(GameObject fpWrapper)
        {
            resetCamComponentsForFloorplan(false);
            fpWrapper.aEx_destroy();
            if (instance.stereoMode)
            {
                getFlyingMenuContainer().aEx_SetActive(true);
            }
            enableCurrentScene(true);

        }
        [Obsolete("3d floorplan logic outdated by VelvatroFloorplanHudV3")]
        private GameObject getFloorplanViewerSingleton()
        {
            // The FloorplanViewer singleton GameObject is created if missing.
            GameObject floorplanViewerSingleton = Singleton.aEx_GetOrAddGOSingleton("FloorplanViewer");
            return floorplanViewerSingleton;
        }
        #endregion Floorplan logic
    }
}
