/*
 * Shows a floorplan image as a sprite child of this object and places one draggable waypoint
 * sprite for each slide that has a position on that floorplan. It also keeps the image and
 * waypoints on screen and moves a GPS location marker across the map. setProjContainerTT and
 * setCurrentFloorplan must supply the project, slide container and floorplan slide before loading.
 * initFloorplan then removes all children and defers loading the texture to the next update;
 * waypoints are placed only after fpSize is known. OnDisable saves the camera pose and field of
 * view, and the next load restores them unless the floorplan is placed from scratch.
 */
using ZentaFen;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using UcCamera;
using UcHoloplayer;
using UcHoloplayer.Controller;
using UcHoloplayer.DataModel;
using UcInput;
using GalroLia;
using GalroLia.Algorithms;
using GalroLia.Osc;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Commands;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Event = UnityEngine.Event;

namespace GalroLia
{
    // Not used anymore since new VelvatroFloorplanHudV3
    [Obsolete("Not used anymore by VelvatroFloorplanHudV3")]
    public class FloorplanManager : MonoBehaviour
    {
        /// <summary>
        /// Set only through setProjContainerTT; supplies the folder the floorplan image is read
        /// from and is passed to slideContainer.updateStatus after a waypoint drag ends.
        /// </summary>
        private Project project;

        // all proj images are stored here
        private SlideContainer slideContainer;

        // all hotspots are stored here too
        private Slide currentFloorplanSlide;

        /// <summary>
        /// The child named "FloorplanImage"; every waypoint and the location marker are parented to
        /// it, so waypoint local positions are in this sprite's space.
        /// </summary>
        private GameObject floorplanImgSpriteGO;

        /// <summary>
        /// Used both to name new waypoints and to pick them out of DragableObjectOldEventSystem
        /// children, because the floorplan image itself carries that component too.
        /// </summary>
        private string waypointGoName = "Waypoint";
        /// <summary>
        /// Stays -1 until initFloorplan measures it after the texture has loaded; it is then passed
        /// to normalizeWPSize for each waypoint.
        /// </summary>
        private float waypointFirstScale = -1f;

        /// <summary>
        /// World-space rectangle in x and z around the floorplan centre, rebuilt by
        /// calculateFloorplanBoundaries; LateUpdate clamps waypoints into it and ignores y.
        /// </summary>
        private Vector3 lowerBounds;
        private Vector3 upperBounds;

        private float aspOfFloorplan;
        private float aspOfScreen;

        /// <summary>
        /// World size of the floorplan sprite, zero until loadNewFloorplanIntoMemory runs;
        /// toAbsolute and toRelative use its x and y to map relative positions to local ones.
        /// </summary>
        private Vector3 fpSize;

        // used to prevent accidental long clicks
        private DateTime currentTimeStamp;
        /// <summary>
        /// Milliseconds, compared against the time since currentTimeStamp in
        /// timeElapsedSinceLastClick.
        /// </summary>
        private const double MIN_ELAPSED_TIME_SINCE_LAST_CLICK = 5000;

        /// <summary>
        /// Waypoints and the location marker use order 1, while the floorplan sprite renderer keeps
        /// the default order 0, so they draw on top of it.
        /// </summary>
        private const int WAYPOINT_SORTING_ORDER = 1;

        // physics values to decide whether someone makes a longclick
        private const float MIN_LONG_PRESS_DURATION_IN_SEC = 0.35f;

        // camera settings for showing floorplans, in that way we do not see an orb behind the floorplan
        private const float CAMERA_NEAR_CLIPPING = 0.3f;

        /// <summary>
        /// Applied together with the near plane by defaultCameraClippingPlane each time the
        /// component is enabled.
        /// </summary>
        private const float CAMERA_FAR_CLIPPING = 1000f;

        /// <summary>
        /// Frame rate in effect before OnEnable forces 60; OnDisable puts it back.
        /// </summary>
        private int currentTargetFrameRate;

        /// <summary>
        /// Either saved from the previous image in destroyFloorplanImageGoAndResetCam or computed
        /// by initLocalPos; loadNewFloorplanIntoMemory applies it so a newly loaded floorplan
        /// appears where the previous one was.
        /// </summary>
        private Vector3 floorplanImageGOlocalPos;
        /// <summary>
        /// Camera pose and field of view captured in OnDisable; resetCamPose restores the pose, and
        /// initFloorplan restores the field of view when the position is not being initialised.
        /// </summary>
        private Quaternion savedCamRotation;
        private Vector3 savedCamPosition;
        private float floorplanKnownFOV;
        private Quaternion floorplanImageGOlocalRotation;

        private Sprite hotspotGreySprite;
        private Sprite hotspotDoneSpriteGrey;

        /// <summary>
        /// Called by each waypoint's OnClickCommand with that waypoint's slide and renderer, and
        /// only when a handler is set.
        /// </summary>
        public Action<Slide, SpriteRenderer> onWaypointClicked;

        //fct is invoked when a slideNode (and thereby a slide) is added to the floorplan
        public Action<Slide, Slide> onNewSlideAddedOnFloorplan;

        private Vector3 boundMax;
        private Vector3 boundMin;
        /// <summary>
        /// Created lazily in LateUpdate once GPS data is flowing and parented to the floorplan
        /// image; createWaypointAtUserLocation does nothing while it is null.
        /// </summary>
        private GameObject locationMarker;
        /// <summary>
        /// The "unreliable GPS signal" toast appears only after more than this many milliseconds
        /// since startTimerGpsAccuracyChecker. The timer is reset in OnEnable and after each toast.
        /// </summary>
        private int timeToShowGpsWarningInMs = 400;
        private int startTimerGpsAccuracyChecker;
        private Sprite hotspotDoneSprite;
        private Sprite hotspotSprite;
        /// <summary>
        /// Passed to the visibility filter and to the time-travel sprite test; any value other than
        /// timetravel lets waypoints be dragged.
        /// </summary>
        private FloorplanManagerV2.Mode timeTravelMode;

        internal CameraWiFiClientConnection cameraWifiClientConnection;
        /// <summary>
        /// Two-way map between each waypoint GameObject and its slide, filled by setupAsWaypoint
        /// through addtoWPList and read by getSlideFromWPGO and the visibility filter.
        /// </summary>
        private BidirectionalDictionary<GameObject, Slide> waypointListGO = new BidirectionalDictionary<GameObject, Slide>();

        /// <summary>
        /// Delegates to Singleton.instance; createIfNull is passed through unchanged.
        /// </summary>
        public static FloorplanManager instance(bool createIfNull)
        {
            return Singleton.instance<FloorplanManager>(createIfNull);
        }

        public GameObject getFloorplanImageGo()
        {
            return floorplanImgSpriteGO;
        }

        public Slide getCurrentFloorplan()
        {
            return currentFloorplanSlide;
        }
        
        public bool hasAtLeastOneWp()
        {
            // GetComponentsInChildren without the includeInactive flag skips inactive objects, so
            // waypoints that are currently inactive are not counted.
            var allWPs = gameObject.transform.GetComponentsInChildren<DragableObjectOldEventSystem>();
            if (allWPs.isNullOrEmpty()) return false;

            // The name filter excludes the floorplan image, which also has a
            // DragableObjectOldEventSystem.
            var filteredWPs = allWPs.Where(x => x.gameObject.name.Equals(waypointGoName)).ToList();
            if (filteredWPs.isNullOrEmpty()) return false;

            return true;
        }

        private void OnDisable()
        {
            // The camera pose and field of view are captured before the zoom and drag components
            // are switched off, so a later load can return to the same view.
            savedCamRotation = UserHead.mainCamera.transform.rotation;
            savedCamPosition = UserHead.mainCamera.transform.position;
            var cam = UserHead.mainCamera;
            var camComp = UserHead.mainCamera.GetComponent<Camera>();
            floorplanKnownFOV = camComp.fieldOfView;

            ZoomableV2.instance(false).aEx_setEnabled(false);

            Destroy(cam.gameObject.GetComponent<MoveCamByDrag>());
            Application.targetFrameRate = currentTargetFrameRate;
            
            // The map is emptied, and setupAsWaypoint fills it again when waypoints are placed on
            // the next load.
            waypointListGO.Clear();

            //try remove algofloorplamanagerhuds listener when not visible anymore
            EventBus.RemoveEventListener(this, AlgoFloorplanManagerHud.EVENT_ON_ITEM_SELECTED_PLACEHOLDER);
            // Location updates are restarted here with arguments that differ from the ones used in
            // OnEnable.
            AlgoFloorplanManager.startLocation(true, 10, 5);
        }

        private void OnEnable()
        {
            defaultCameraClippingPlane();

            //reset timer when gps level is examined (when waypoint is created)
            startTimerGpsAccuracyChecker = Environment.TickCount;

            // The previous rate is saved before forcing 60 so OnDisable can restore it.
            currentTargetFrameRate = Application.targetFrameRate;
            Application.targetFrameRate = 60;

            hotspotDoneSprite = IO.loadAsset<Sprite>("UcHoloplayer/Icons/white/ic_hotspot_check");
            hotspotSprite = IO.loadAsset<Sprite>("UcHoloplayer/Icons/white/ic_hotspot");
            hotspotGreySprite = IO.loadAsset<Sprite>("UcHoloplayer/Icons/white/ic_hotspot");
            hotspotDoneSpriteGrey = IO.loadAsset<Sprite>("UcHoloplayer/Icons/white/ic_hotspot_check");

            // add filter for visible or invisible hotspots
            EventBus.AddEventListener<IEnumerable<Pair<TagItem, bool>>>(this, AlgoFloorplanManagerHud.EVENT_ON_ITEM_SELECTED_PLACEHOLDER,
                (selectedItems) =>
                {
                   // The filter list is updated only while an image child exists and this
                   // component is enabled, but waypoint visibility is refiltered on every
                   // selection event.
                   if (gameObject.aEx_GetChild("FloorplanImage") != null && enabled)
                    {
                        FilterManager.instance(false).updateList(selectedItems);
                    }
                    
                    AlgoFloorplanManager.filterWaypointVisibility(slideContainer, waypointListGO, timeTravelMode, hotspotDoneSprite, hotspotSprite, hotspotSprite);
                });

            // Applies the current filter once on enable to whatever waypoints the map already
            // holds.
            AlgoFloorplanManager.filterWaypointVisibility(slideContainer, waypointListGO, timeTravelMode, hotspotDoneSprite, hotspotSprite, hotspotSprite);


            // Location updates start only when the floorplan has GPS corner coordinates;
            // LateUpdate makes the same check before it moves the marker.
            if (currentFloorplanSlide != null && currentFloorplanSlide.floorplanDetails != null && currentFloorplanSlide.floorplanDetails.gpsCoords != null)

            {

                AlgoFloorplanManager.startLocation(true, 1, 1);

            }
        }
        
        
        /// <summary>
        /// Sets the near and far clip planes of the main camera from the two constants above.
        /// </summary>
        private void defaultCameraClippingPlane()
        {
            var camComp = UserHead.mainCamera.GetComponent<Camera>();
            camComp.nearClipPlane = CAMERA_NEAR_CLIPPING;
            camComp.farClipPlane = CAMERA_FAR_CLIPPING;
        }

        [Obsolete("not used anymore by VelvatroFloorplanHudV3", true)]
        private bool handleClickOnFloorplan(PointerEventData e)
        {
            // Converts the pointer's raycast hit into floorplan-local space and tries to create a
            // waypoint there; returns whether a slide was created.
            if (!this.aEx_isEnabled()) return false;

            Vector3 localPos = floorplanImgSpriteGO.transform.InverseTransformPoint(e.pointerCurrentRaycast.worldPosition);
            var wPSlide = getWayPoint(localPos);
            return wPSlide != null;
        }

        [Obsolete("not used anymore by VelvatroFloorplanHudV3", true)]
        public bool createWaypointAtUserLocation()
        {
            // Uses the location marker's position as the spot for the new waypoint, so it needs a
            // GPS fix to have created the marker first.
            if (locationMarker != null && this.aEx_isEnabled())
            {

                Vector3 localPos = floorplanImgSpriteGO.transform.InverseTransformPoint(locationMarker.transform.position);

                var wPSlide = getWayPoint(localPos);

                return wPSlide != null;
            }
            return false;
        }

        [Obsolete("not used anymore by VelvatroFloorplanHudV3", true)]
        private Slide getWayPoint(Vector3 localPos)
        {
            // A null slide means nothing is created; otherwise the time is recorded for
            // timeElapsedSinceLastClick and a waypoint object is built.
            Slide slide = AlgoFloorplanManager.createSlideWithAbsolutePos(currentFloorplanSlide, slideContainer, localPos, fpSize);

            if (slide != null)
            {
                currentTimeStamp = ServerDate.getLocalDateTime();

                GameObject wayPoint = new GameObject(waypointGoName);
                floorplanImgSpriteGO.aEx_addChild(wayPoint);
                // setupAsWaypoint runs before the position is set, so normalizeWPSize scales the
                // waypoint while it is still at the local origin.
                setupAsWaypoint(wayPoint, slide);
                wayPoint.transform.localPosition = localPos;

                // if camera was connected, create a waypoint and also inform the camera tracker
                if (Cam360Manager.getConnection().isConnectedToCamera())
                {
                    // Listeners hear about the new slide only while a 360 camera connection is
                    // active.
                    onNewSlideAddedOnFloorplan(slide, currentFloorplanSlide);
                }
            }

            return slide;
        }


        /// <summary>
        /// Stores the references without checking them; initFloorplan and setupAsWaypoint later
        /// read all three.
        /// </summary>
        internal void setProjContainerTT(Project proj, SlideContainer slideContainer, FloorplanManagerV2.Mode timeTravelMode)
        {
            this.project = proj;
            this.slideContainer = slideContainer;
            this.timeTravelMode = timeTravelMode;
        }

        internal Project getProject()
        {
            return project;
        }

        [Obsolete("not used anymore by VelvatroFloorplanHudV3", true)]
        private void setupAsWaypoint(GameObject go, Slide slide)
        {
            // Builds a waypoint from the slide: a hotspot sprite (the check variant when the slide
            // counts as time travel), a renderer tinted by the container colour, a drag component
            // kept off until a long press, and click and long-press handlers. It then registers
            // the pair in the map and normalises the waypoint's size.
            AlgoFloorplanManager.assertIsValidSlide(slide);

            Sprite spriteToLoad = hotspotSprite;

            if (AlgoFloorplanManager.isInTimeTravelMode(slide, timeTravelMode, FloorplanManagerV2.timeTravelStartTime, FloorplanManagerV2.instance(false).getMaxTimetravelIntervalInH()))
            {
                spriteToLoad = hotspotDoneSprite;
            }

            var sprRenderer = go.AddComponent<SpriteRenderer>();
            sprRenderer.color = AlgoFloorplanManager.getActiveWaypointColor(slideContainer);
            sprRenderer.sortingOrder = WAYPOINT_SORTING_ORDER;
            sprRenderer.sprite = spriteToLoad;

            DragableObjectOldEventSystem drag = go.AddComponent<DragableObjectOldEventSystem>();
            // Dragging starts disabled; setupPet enables it only for the length of a long press.
            drag.allowYdrag = false;
            drag.enabled = false;


            AlgoFloorplanManager.addtoWPList(waypointListGO, go, slide);


            go.AddComponent<OnClickCommand>().onClick = (a) =>
            {
                if (onWaypointClicked != null)
                {
                    onWaypointClicked(slide, sprRenderer);

                }
            };

            PointerEventTrigger pet = go.AddComponent<PointerEventTrigger>();

            // only when we are in hotspot editing mode wo want to move hotspots freely around
            // when in tt or hotspot viewing mode, then do NOT allow dragging
            if (timeTravelMode != FloorplanManagerV2.Mode.timetravel)
            {
                // When a long press ends, the waypoint's new position is written back to its slide
                // and the project status is refreshed.
                setupPet(drag, pet, () =>
                {
                    changePosOnFloorplan(drag);
                    slideContainer.updateStatus(project);
                });

            }

            AlgoFloorplanManager.normalizeWPSize(floorplanImgSpriteGO, go, waypointFirstScale, currentFloorplanSlide);

            // Gives the slide a reference back to its on-screen object.
            slide.createdSlideObject = go;
        }


        /// <summary>
        /// A long-press start turns the drag component on, sends it OnMouseDown so the drag begins
        /// from the current pointer, and vibrates once. The press end turns dragging off and runs
        /// the callback if one is given.
        /// </summary>
        private static void setupPet(DragableObjectOldEventSystem drag, PointerEventTrigger pet, Action onGOLongPressedEnd)
        {
            pet.minLongPressDurationInS = MIN_LONG_PRESS_DURATION_IN_SEC;
         

            pet.onLongPressStart.AddListener(() =>
            {
                drag.enabled = true;
                drag.SendMessage("OnMouseDown");
                CommandDeviceVibrate.vibrateOnce();
            });

            pet.onLongPressEnd.AddListener(() =>
            {
                drag.enabled = false;
                onGOLongPressedEnd.InvokeIfNotNull();
            });


        }


        private bool timeElapsedSinceLastClick()
        {
            // Example: 3200 ms after the last waypoint, (5000 - 3200) / 1000 = 1.8 rounds up to 2,
            // giving "Please wait for 2 s" and false.
            var ms = ServerDate.getLocalDateTime().Subtract(currentTimeStamp).TotalMilliseconds;
            if (ms < MIN_ELAPSED_TIME_SINCE_LAST_CLICK)
            {
                int rest = (int)Math.Ceiling((MIN_ELAPSED_TIME_SINCE_LAST_CLICK - ms) / 1000);

                Toast.show("Please wait for " + rest + " s");
                return false;
            }

            return true;
        }

        internal void destroyFloorplanImageGoAndResetCam()
        {
            //save floorplan position before a loading is done, in that way we make loading of multiple floorplans within a project more convenient for the user
            floorplanImageGOlocalPos = gameObject.aEx_GetChild("FloorplanImage").transform.localPosition;
            floorplanImageGOlocalRotation = gameObject.aEx_GetChild("FloorplanImage").transform.rotation;

            // OnDisable is called directly so the camera state is saved and the frame rate and
            // listener are reset before the image goes away.
            OnDisable();

            // Destroying the image also destroys its waypoints and marker as children, and its
            // OnDestroyListener frees the sprite texture.
            floorplanImgSpriteGO.aEx_destroy();
        }

        [Obsolete("not used anymore by VelvatroFloorplanHudV3", true)]
        public void loadFloorplan(bool initFloorplanImgPos = false, Action onTextureLoaded = null)
        {
            //on new project creation we always want to set the init floorplan pos
            if (project == null || currentFloorplanSlide == null)
            {
                // Without a project or floorplan slide there is no earlier position to return to,
                // so the image is always placed from scratch.
                initFloorplanImgPos = true;
            }

            if (!initFloorplanImgPos)
            {
                // The saved camera pose is restored only when the previous floorplan placement is
                // kept; an initial placement sets the camera itself later.
                resetCamPose();
            }

            initFloorplan(initFloorplanImgPos, onTextureLoaded);
        }


        public void setCurrentFloorplan(Slide floorplanSlide)
        {
            this.currentFloorplanSlide = floorplanSlide;
        }

        private void resetCamPose()
        {
            UserHead.mainCamera.transform.rotation = savedCamRotation;
            UserHead.mainCamera.transform.position = savedCamPosition;
        }

        [Obsolete("use changePosOnFloorplan instead", true)]
        private bool applyAllChangesToTour()
        {

            // Includes inactive waypoints (the true flag) and returns true when at least one
            // stored position moved.
            bool hasSomethingChanged = false;
            if (floorplanImgSpriteGO != null)
            {
                var dragableObjAllWaypoints = gameObject.transform.GetComponentsInChildren<DragableObjectOldEventSystem>(true)
                    .Where(x => x.gameObject.name.Equals(waypointGoName))
                    .ToArray();


                foreach (var item in dragableObjAllWaypoints)
                {
                    hasSomethingChanged |= changePosOnFloorplan(item);
                }
            }

            return hasSomethingChanged;
        }

        [Obsolete("not used anymore by VelvatroFloorplanHudV3", true)]
        private bool changePosOnFloorplan(DragableObjectOldEventSystem waypointGO)
        {
            // Converts the waypoint's local position to a relative one using fpSize and always
            // stores it on the slide. It returns true only when a previous position existed and
            // its x or y differs beyond Float4.isWithinMargin; z is not compared.
            var posChanged = false;
            var slide = getSlideFromWPGO(waypointGO.gameObject);
            if (slide != null)
            {
                var pos = waypointGO.gameObject.transform.localPosition;

                Vector3 relPos = AlgoFloorplanManager.toRelative(pos, fpSize.x, fpSize.y);
                Float4 relPosF = new Float4
                {
                    x = relPos.x,
                    y = relPos.y,
                    z = relPos.z

                };

                var threeDModelPosOnFp = slide.getPositionOnFp(currentFloorplanSlide);
                if (threeDModelPosOnFp != null)
                {
                    posChanged |= !Float4.isWithinMargin(threeDModelPosOnFp.x, relPosF.x) || !Float4.isWithinMargin(threeDModelPosOnFp.y, relPosF.y);
                }

                slide.setPositionOnFp(relPosF, currentFloorplanSlide);
            }
            return posChanged;
        }

        private Slide getSlideFromWPGO(GameObject wpGO)
        {
            // Looks up the slide through the map's Forward direction, keyed by the waypoint
            // object.
            var slide = waypointListGO.Forward[wpGO];
            return slide;
        }

        [Obsolete("not used anymore by VelvatroFloorplanHudV3", true)]
        private void initFloorplan(bool initFloorplanPos, Action onTextureLoaded)
        {
            // Removes every child, including the old image, its waypoints and the location marker,
            // before anything new is built.
            gameObject.aEx_destroyAllChildren();
            // The file comes from the floorplan slide's details, resolved against the project
            // folder, so both project and currentFloorplanSlide must be set.
            var floorplanImgFile = currentFloorplanSlide.floorplanDetails.getFloorplanToShow(project.getProjectFolder());



            // A missing file is logged and loading stops with no image child created.
            if (!floorplanImgFile.isNotNullAndExists())
            {
                Log.e($"floorplanImgFile is null or empty: {floorplanImgFile}");
                return;
            }


            // A locked file is only logged; loading carries on.
            if (floorplanImgFile.IsFileLocked())
            {
                Log.e("floorplanImgFile.IsFileLocked");
            }

            floorplanImgSpriteGO = gameObject.aEx_addChild(new GameObject("FloorplanImage"));


            // The destroy callback captures this local copy, so it frees this image's texture even
            // after the field points at a newer image.
            var imgSpriteGO = floorplanImgSpriteGO;
            floorplanImgSpriteGO.AddComponent<OnDestroyListener>().onDestroy = () =>
            {
                var sprite = imgSpriteGO.GetComponent<SpriteRenderer>();
                if (sprite != null && sprite.sprite != null && sprite.sprite.texture != null)
                {
                    sprite.sprite.texture.destroy();
                }
            };


            // The body runs in a deferred update. It loads the sprite, which sets fpSize, then
            // invokes the callback, measures waypointFirstScale and places the waypoints, which
            // need both values, and finally restores the field of view unless the position was
            // initialised.
            MonoCommandFactory.execOnNextUpdate(floorplanImgSpriteGO, () =>
            {

                loadNewFloorplanIntoMemory(initFloorplanPos, floorplanImgFile);

                onTextureLoaded.InvokeIfNotNull();

                waypointFirstScale = getWaypointFirstScale(floorplanImgSpriteGO);


                placeAllWaypointsOnFloorplan();

                if (!initFloorplanPos)
                {
                    var camComp = UserHead.mainCamera.GetComponent<Camera>();
                    camComp.fieldOfView = floorplanKnownFOV;
                }
            }, 1, 1);
        }

        /// <summary>
        /// Projects the floorplan centre to the screen, moves it up by the normalised screen size,
        /// projects that point back at the same depth and returns the world distance between the
        /// two points. The result is the world length that covers that many pixels at the
        /// floorplan's depth.
        /// </summary>
        private static float getWaypointFirstScale(GameObject floorplanImgSpriteGO)
        {
            var camComp = UserHead.mainCamera.GetComponent<Camera>();

            var testWorldPos = floorplanImgSpriteGO.transform.position;
            var rec = camComp.WorldToScreenPoint(testWorldPos);

            var p2 = new Vector3(rec.x, rec.y + AlgoFloorplanManager.getNormalizedScreenSize(floorplanImgSpriteGO), rec.z);
            var res = camComp.ScreenToWorldPoint(p2);
            var result = (testWorldPos - res).magnitude;
            return result;
        }

        [Obsolete("not used anymore by VelvatroFloorplanHudV3", true)]
        private void placeAllWaypointsOnFloorplan()
        {
            // Only slide nodes with a stored position on this floorplan get a waypoint.
            if (currentFloorplanSlide.slideNodesV2.isNullOrEmpty()) return;

            foreach (var item in currentFloorplanSlide.slideNodesV2)
            {

                var threeDModelPosOnFp = item.getPositionOnFp(currentFloorplanSlide);
                if (threeDModelPosOnFp != null)
                {
                    GameObject wayPoint = new GameObject(waypointGoName);
                    floorplanImgSpriteGO.aEx_addChild(wayPoint);
                    setupAsWaypoint(wayPoint, item);
                    // toAbsolute takes a Vector2, so the stored z is dropped and the waypoint's
                    // local z becomes 0.
                    wayPoint.transform.localPosition = toAbsolute(threeDModelPosOnFp.toVector3(), fpSize.x, fpSize.y);
                }
            }

            // Visibility filtering runs after all waypoints exist, so each one starts with the
            // correct state and sprite.
            AlgoFloorplanManager.filterWaypointVisibility(slideContainer, waypointListGO, timeTravelMode, hotspotDoneSprite, hotspotSprite, hotspotSprite);
        }

        #region internal stuff
        [Obsolete("Not used anymore by the new VelvatroFloorplanHudV3")]
        private static Vector2 toAbsolute(Vector2 pos, float width, float height)
        {
            var result = pos;

            // Maps 0..1 to -size/2..size/2 around the centre. Example: relative (0.25, 0.5) with
            // width 4 and height 2 gives x = 1 - 2 = -1 and y = 1 - 1 = 0.
            result.x = result.x * width - width / 2f;
            result.y = result.y * height - height / 2f;

            return result;
        }

        [Obsolete("not used anymore by VelvatroFloorplanHudV3", true)]
        private void loadNewFloorplanIntoMemory(bool initFloorplanLocalPos, FileX floorplanImgFile)
        {

            // Loads the sprite, adds a thin collider for clicks, records the world size, moves the
            // camera components into floorplan mode and places the image.
            var spr = IO.loadSpriteFromFile(floorplanImgFile);
            var sprRenderer = floorplanImgSpriteGO.AddComponent<SpriteRenderer>();
            sprRenderer.sprite = spr;

            var bCollider = floorplanImgSpriteGO.aEx_GetOrAddComponent<BoxCollider>();
            var tempSize = bCollider.size;

            //zero depth collider will cause raytracer issues, will be never hit if we not set a dist > 0
            tempSize.z = 0.01f;
            bCollider.size = tempSize;

            fpSize = sprRenderer.bounds.size;

            // The floorplan's size is filled in from the texture's pixel dimensions only when none
            // is stored yet.
            if (currentFloorplanSlide.floorplanDetails.size == null)
            {
                currentFloorplanSlide.floorplanDetails.size = new FloorplanSize();
                currentFloorplanSlide.floorplanDetails.size.x = spr.texture.width;
                currentFloorplanSlide.floorplanDetails.size.y = spr.texture.height;
            }


            floorplanImgSpriteGO.transform.localScale = new Vector3(1f, 1f, 1f);

            // Enables dragging on the image itself so the user can pan the floorplan.
            floorplanImgSpriteGO.aEx_GetOrAddComponent<DragableObjectOldEventSystem>().aEx_setEnabled(true);
            calculateFloorplanBoundaries();

            resetCamComponentsForFloorplan();

            // For an initial placement the camera is moved to the origin and pitched 90 degrees to
            // look straight down, and initLocalPos computes a position that fits the image on
            // screen.
            if (initFloorplanLocalPos)
            {

                UserHead.mainCamera.transform.rotation = Quaternion.Euler(new Vector3(90, 0, 0));
                UserHead.mainCamera.transform.position = new Vector3(0, 0, 0); // this is why oscFloorplanV2 needs a positive distance offset

                var camComp = UserHead.mainCamera.GetComponent<Camera>();
                initLocalPos(camComp);
            }

            // Applied in both cases: the freshly computed fit position, or the one saved from the
            // previous floorplan.
            floorplanImgSpriteGO.transform.localPosition = floorplanImageGOlocalPos;
            // Matching the camera's rotation makes the image face the camera.
            floorplanImgSpriteGO.transform.rotation = UserHead.mainCamera.transform.rotation;

            // Clicking the floorplan tries to create a waypoint at the hit point.
            floorplanImgSpriteGO.aEx_GetOrAddComponent<OnClickCommand>().onClick = (e) =>
            {
                handleClickOnFloorplan(e);
            };


            floorplanImgSpriteGO.aEx_GetOrAddComponent<DragableObjectOldEventSystem>().allowYdrag = false;
        }

        /// <summary>
        /// Switches the camera from gyro and fused rotation to touch rotation and enables zoom
        /// limited to 2 to 90 degrees of field of view, starting from a reset zoom.
        /// </summary>
        private static void resetCamComponentsForFloorplan()
        {
            GyroControllerV3.instance(false).aEx_setEnabled(false);

            RotationFuser.instance(true).aEx_setEnabled(false);
            RotationByTouchV2.instance(true).aEx_setEnabled(true);

            var z = ZoomableV2.instance(true);
            z.aEx_setEnabled(true);
            z.minFov = 2f;
            z.maxFov = 90f;
            z.resetZoom();
        }

        /// <summary>
        /// Turns off the rotation controllers and stops the GPS listener when this object is
        /// destroyed.
        /// </summary>
        public void OnDestroy()
        {
            GyroControllerV3.instance(false).aEx_setEnabled(false);
            RotationByTouchV2.instance(false).aEx_setEnabled(false);
            RotationFuser.instance(false).aEx_setEnabled(false);
            GpsLocationListener.stopGpsListener();
        }

        /// <summary>
        /// scales the floorplan with respect to the screen height and width to fit on the fplan on the whole screen as far as possible
        /// </summary>
        /// <param name="cam"></param>
        /// <remarks>
        /// this math contained in MapController.cs
        /// </remarks>
        [Obsolete("Same math contained in MapController.cs")]
        private void initLocalPos(Camera cam)
        {
            Vector3 worldPos;
            Vector2 visibleSize;
            // Example: a visible area of 2 by 3 and a floorplan of 4 by 3 give 0.5 and 1, so ratio
            // is 0.5. The offset from the camera is doubled, which puts the image twice as far
            // away so its full width fits.
            cam.calcWorldSpaceCoordsToCenterObject(out worldPos, out visibleSize, 0.5f);

            float fovWidth = visibleSize.x / fpSize.x;
            float fovHeight = visibleSize.y / fpSize.y;
            float ratio = fovWidth < fovHeight ? fovWidth : fovHeight;

            Vector3 vector = worldPos - cam.transform.position;
            vector *= (1 / ratio);

            floorplanImageGOlocalPos = cam.transform.position + vector;
        }

        private void calculateFloorplanBoundaries()
        {
            if (floorplanImgSpriteGO != null)
            {
                // The floorplan lies in the x-z plane, so fpSize.y is used as the z extent.
                // Example: centre (0,0,0) and size 4 by 2 give bounds from (-2,0,-1) to (2,0,1).
                lowerBounds =
                    floorplanImgSpriteGO.transform.position - new Vector3(fpSize.x / 2, 0f, fpSize.y / 2);
                upperBounds =
                    floorplanImgSpriteGO.transform.position + new Vector3(fpSize.x / 2, 0f, fpSize.y / 2);
            }
        }

        private void LateUpdate()
        {
            #region no drag outside floorplan
            if (floorplanImgSpriteGO != null)
            {
                // Each frame the image centre is projected to screen, clamped to the screen
                // rectangle and projected back at the same depth, so panning can never push the
                // centre out of view.
                var cam = Camera.main;
                var pos = cam.WorldToScreenPoint(floorplanImgSpriteGO.transform.position);


                pos.x = Mathf.Clamp(pos.x, 0, Screen.width);
                pos.y = Mathf.Clamp(pos.y, 0, Screen.height);

                floorplanImgSpriteGO.transform.position = cam.ScreenToWorldPoint(pos);

                calculateFloorplanBoundaries();

                #region no drag outside floorplan for waypoints


                // Only active waypoints are clamped, and only in x and z, to keep them within the
                // floorplan rectangle.
                var dragableObjAllWaypoints = gameObject.transform.GetComponentsInChildren<DragableObjectOldEventSystem>()
                    .Where(x => x.gameObject.name.Equals(waypointGoName))
                    .ToArray();

                foreach (var item in dragableObjAllWaypoints)
                {
                    var tempPos = item.gameObject.transform.position;

                    tempPos.x = Mathf.Clamp(tempPos.x, lowerBounds.x, upperBounds.x);
                    tempPos.z = Mathf.Clamp(tempPos.z, lowerBounds.z, upperBounds.z);

                    item.gameObject.transform.position = tempPos;
                }
                #endregion
            }
            #endregion

            #region gps handling


            if (currentFloorplanSlide != null && currentFloorplanSlide.floorplanDetails.gpsCoords != null && floorplanImgSpriteGO != null)
            {


                // Location updates are restarted whenever the service is not running but the user
                // has location enabled.
                if (Input.location.status != LocationServiceStatus.Running && Input.location.isEnabledByUser)
                {

                    AlgoFloorplanManager.startLocation(false, 1, 1);

                }

                // This return ends the frame's update, so the marker stays where it is while GPS
                // is inactive.
                if (!GpsLocationListener.isGpsActive()) return;
                // Calculate spatial boundaries of the map
                if (floorplanImgSpriteGO.GetComponent<Renderer>() != null)
                {
                    boundMax = floorplanImgSpriteGO.GetComponent<Renderer>().bounds.max;
                    boundMin = floorplanImgSpriteGO.GetComponent<Renderer>().bounds.min;
                }

                // Point A is the minimum-x, maximum-z corner and point B the maximum-x, minimum-z
                // corner; they are paired with the top-left and bottom-right GPS coordinates.
                Vector3 tmpPointA = new Vector3(boundMin.x, boundMax.y, boundMax.z);
                Vector3 tmpPointB = new Vector3(boundMax.x, boundMax.y, boundMin.z);

                Vector2 gpsATopLeft = new Vector2(
                    currentFloorplanSlide.floorplanDetails.gpsCoords.topLeftLon,
                    currentFloorplanSlide.floorplanDetails.gpsCoords.topLeftLat);
                Vector2 gpsBBottomRight = new Vector2(
                    currentFloorplanSlide.floorplanDetails.gpsCoords.bottomRightLon,
                    currentFloorplanSlide.floorplanDetails.gpsCoords.bottomRightLat);


                int timerDiff = Environment.TickCount - startTimerGpsAccuracyChecker;
                if (timerDiff > timeToShowGpsWarningInMs)
                {

                    // The toast shows when the last fix's horizontal accuracy is worse than the
                    // listener's desired accuracy, then the timer restarts.
                    if (Input.location.lastData.horizontalAccuracy > GpsLocationListener.instance(true).desiredAccuracyInMeters)
                    {
                        Toast.show("unreliable GPS signal!");
                        startTimerGpsAccuracyChecker = Environment.TickCount;
                    }
                }
                // Calculate ratio between real GPS and the map
                var tmpPositionLat = Input.location.lastData.latitude;
                var tmpPositionLong = Input.location.lastData.longitude;

                // A linear map from degrees to world units. Example: A.x = -2, B.x = 2 and
                // longitudes 10.000 and 10.004 give a ratio of 1000 and an offset of -10002, so
                // longitude 10.002 maps to x = 0, the centre.
                float tmpRatioX = (tmpPointA.x - tmpPointB.x) / (gpsATopLeft.x - gpsBBottomRight.x);
                float tmpRatioZ = (tmpPointA.z - tmpPointB.z) / (gpsATopLeft.y - gpsBBottomRight.y);

                float tmpTranslatePositionX = tmpPointA.x - (gpsATopLeft.x * tmpRatioX);
                float tmpTranslatePositionZ = tmpPointA.z - (gpsATopLeft.y * tmpRatioZ);

                // Transform the gps location of the device into a position on the map

                var positionMarker = new Vector3(tmpPositionLong * tmpRatioX + tmpTranslatePositionX,
                    floorplanImgSpriteGO.transform.position.y,
                    tmpPositionLat * tmpRatioZ + tmpTranslatePositionZ);


                var originalSize = floorplanImgSpriteGO.GetComponent<SpriteRenderer>().sprite.rect.size;
                var maxSize = Mathf.Max(originalSize.x, originalSize.y);
                // Sprites of 1024 pixels or more on their longer side get factor 1, and smaller
                // ones shrink proportionally, for example 512 gives 0.5.
                var spriteFactor = Mathf.Min(1, maxSize / 1024f);

                if (locationMarker == null)
                {
                    // The marker is created once, at full position, semi-transparent, with the
                    // floorplan's rotation and parented to the image.
                    locationMarker = new GameObject();
                    locationMarker.name = "Location Marker";
                    locationMarker.aEx_GetOrAddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("UcMaps/Icons/ic_user_location");
                    locationMarker.aEx_GetOrAddComponent<SpriteRenderer>().sortingOrder = WAYPOINT_SORTING_ORDER;
                    locationMarker.aEx_GetOrAddComponent<SpriteRenderer>().material.SetAlpha(0.75f);
                    locationMarker.transform.rotation = floorplanImgSpriteGO.transform.rotation;
                    locationMarker.transform.position = positionMarker;
                    locationMarker.aEx_SetParent(getFloorplanImageGo());
                    // Example: a field of view of 60 with factor 1 gives a scale of 60 / 240 =
                    // 0.25.
                    locationMarker.transform.localScale = Vector3.one * Camera.main.fieldOfView / 240 * spriteFactor;
                }
                else
                {
                    // Lerping by deltaTime moves the marker only part of the way each frame, which
                    // smooths out GPS jumps.
                    locationMarker.transform.position =
                        Vector3.Lerp(locationMarker.transform.position, positionMarker, Time.deltaTime);
                    // The rotation is reset to the floorplan's and then turned about the
                    // floorplan's up axis by an angle from the marker's y Euler angle and the
                    // compass true heading.
                    locationMarker.transform.rotation = floorplanImgSpriteGO.transform.rotation;
                    locationMarker.transform.Rotate(floorplanImgSpriteGO.transform.up,
                        (locationMarker.transform.eulerAngles.y - (Input.compass.trueHeading + 360f)));
                    // The scale is recomputed every frame so the marker follows zoom changes to
                    // the field of view.
                    locationMarker.transform.localScale = Vector3.one * Camera.main.fieldOfView / 240 * spriteFactor;
                }
            }

            #endregion
        }
        #endregion
    }
}
