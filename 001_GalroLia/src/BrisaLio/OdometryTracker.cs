/*
 * Runs a native visual odometry and marker tracker on Unity webcam frames and maps its results
 * into the scene. OnEnable resets the native side, registers a debug callback and installs
 * onFrameAvailable as the frame listener. Each frame waits for the AR background texture, which
 * also sends the camera intrinsics, then calls NativeTracker.trackFrame, moves the user head from
 * the returned 7-float pose and dispatches the event codes written into outListOfEvents. Those
 * events drive keyframe point clouds, reconstructed meshes, scanner progress callbacks and marker
 * placement. Marker placement recomputes the static scaleFactor, which every conversion from
 * odometry units to Unity units reads. Markers are registered on a Future through set2dMarker or
 * setCloudMarker, and results reach callers through markerListener and scannerListener.
 */
using System;
using UcCamera;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using System.Collections.Generic;
using System.Linq;

using UcInput;


using UcModelLoader;
using BrisaLio.MarkerListeners;
using RenraVo.SimpleUi.Util;
using BrisaLio.Util;

namespace BrisaLio
{
    public class OdometryTracker : MonoBehaviour
    {
        /// <summary>
        /// When true, each keyframe point color is replaced by its complementary color before the
        /// cloud is built.
        /// </summary>
        public bool showPointcloudWithInvertedColor = true;
        public bool doSlam = true;
        /// <summary>
        /// Read in OnEnable to build settings and to switch the webcam between gray and color;
        /// changing it later takes effect only after the component is enabled again.
        /// </summary>
        public bool useGrayImg;

        /// <summary>
        /// Collects named timing events. onFrameAvailable stops, prints and restarts it at the end
        /// of each handled frame, so one measurement runs from the end of one processed frame to
        /// the end of the next.
        /// </summary>
        private PerformanceEvaluator performanceEvaluator = new PerformanceEvaluator();
        /// <summary>
        /// Filled by trackFrame: elements 0 to 2 are the position and elements 3 to 6 a quaternion
        /// in x, y, z, w order, as read by updateCameraPose.
        /// </summary>
        private float[] outOdometryPose = new float[7];

        /// <summary>
        /// Multiplies the y component of native positions, keyframe points and mesh scales when
        /// they are brought into Unity space.
        /// </summary>
        private const float yFlip = -1;


        public const string MARKER_TYPE_2D = "markerType2d";
        public const string MARKER_TYPE_3D = "markerType3d";
        const string GENERATED_MESHES_CONTAINER = "GeneratedMeshes";
        const string KEYFRAME_CONTAINER = "KeyframeContainer";
        const string CONTAINER_FOR_CLOUDCENTERS = "ContainerForCloudCenters";

        public bool showEventLog;
        public bool showPerformance;
        public bool showDebugUi;
        public bool showLastKeyframePos;
        public bool showKFPointcloud;
        public bool pauseOnMarkerFound;
		private byte[] markerData;
        /// <summary>
        /// trackFrame writes event codes into these 42 slots each frame. handleTrackerEvents,
        /// isMarkerFound and isTriangulated scan every slot, and the event log only shows positive
        /// codes.
        /// </summary>
        private int[] outListOfEvents = new int[42];
        /// <summary>
        /// Static, so every instance shares it. placeOnMarkerFallbackRay overwrites it, and all
        /// later head poses, point clouds, spheres and meshes use the new value.
        /// </summary>
        private static float scaleFactor = 10.0f;   // default scale factor is 10 unit = 1 meter

        private const bool useAffineTransformation = false;

        /// <summary>
        /// Receives marker world position, rotation and scale. set2dMarker and setCloudMarker
        /// replace it, and it is called from placeOnMarkerFallbackRay and
        /// applyNewValuesToTargetMarker.
        /// </summary>
        public Action<Vector3, Quaternion, float> markerListener;
        /// <summary>
        /// Set to null in OnEnable, so frames are skipped until the AR background texture exists
        /// again, and the intrinsics are then sent again through initBgTexture.
        /// </summary>
        private Texture bgTexture;
        /// <summary>
        /// Incremented for each rendered keyframe cloud and used only to name it: "keyframe 1",
        /// "keyframe 2", and so on.
        /// </summary>
        private int keyframeIndex;
        /// <summary>
        /// The most recently shown keyframe cloud. Older clouds are deactivated when a new one
        /// arrives, and they are destroyed only by removeGOContainers.
        /// </summary>
        private GameObject pointCloud;
        private CameraRay camRay;
        /// <summary>
        /// Bound lazily in updateCameraPose to UserHead's transform; every pose is written there.
        /// </summary>
        private Transform targetTransform;
        private Vector3 markerCenterWorldPos;
        private Quaternion markerWorldRot;
        /// <summary>
        /// Stays zero until placeOnMarkerFallbackRay has run; set2dMarker treats a non-zero value
        /// as a marker pose that can be replayed to a new listener.
        /// </summary>
        private float markerWorldScale;
        public bool showOpencvImagesInSeparateWindow;
        public bool useGyroSensorValues;

        public bool verticalFlipped;


        /// <summary>
        /// Created in OnEnable; set2dMarker reads channelCount, encoded, flip and useGrayImg from
        /// it, so markers can only be added after the component has been enabled.
        /// </summary>
        public FrameSettings settings;




        /// <summary>
        /// Starts at 1 and changes only when a TRIANGULATED event supplies a native scale. The
        /// fallback path reuses whichever value was stored last.
        /// </summary>
        float odometrySpaceScale = 1.0f;
        /// <summary>
        /// Passed unchanged as the last argument of the native odometry intrinsics call in
        /// setCameraIntrinsics.
        /// </summary>
        int odometryTrackingScaleFactor = 2;

        /// <summary>
        /// if `odometryMappingScaleFactor > 1` then the `getMapping()` results in a resized image (smaller than original)
        /// then this trackers intrinsics (focal length and center positions) must also be resized.
        /// </summary>
        public float odometryMappingScaleFactor = 2;

        /// <summary>
        /// Uses additional triangulation logic with stereo vision to determine scale.
        /// Only works if the camera transformation is known (e.g. the user is walking)
        /// </summary>
        public bool useTriangulationLogic = true;
        /// <summary>
        /// Uses additional fallback logic to ray logic to determine scale.
        /// Determines scale factor by knowing the distance of projected image plane from the camera.
        /// </summary>
        public bool useFallbackLogic = true;

        private ModelLoader loader = new ModelLoader();
        /// <summary>
        /// Kept in a field so the delegate object stays referenced while native code holds the
        /// function pointer made from it; a local delegate could be collected by the garbage
        /// collector and leave that pointer dangling.
        /// </summary>
        private NativeTracker.MyDelegate callback_delegate;
        public OdometryTracker()
        {

        }




        /// <summary>
        /// Applied on the right of each gyro rotation in the OnRotation handler before the rotation
        /// is sent to trackFrame.
        /// </summary>
        public Quaternion unityToOdometrySpaceConversionQuat { get; set; }


        /// <summary>
        /// With createIfNull false this returns whatever OdometryTracker component UserHead already
        /// has; otherwise one is added if missing.
        /// </summary>
        public static OdometryTracker instance(bool createIfNull)
        {
            if (!createIfNull) {
                return UserHead.gameObject.GetComponent<OdometryTracker>();
            }
            return UserHead.gameObject.aEx_GetOrAddComponent<OdometryTracker>();
        }

        int markerNum;
        /// <summary>
        /// Args:
        /// Bool: isFinished
        /// Int: Percentage
        /// </summary>
        private Action<bool, BitTrackerEvents, int> scannerListener;
        /// <summary>
        /// Holds the default Quaternion with all four components zero unless useGyroSensorValues
        /// subscribed the gyro in OnEnable; those four values go to trackFrame each frame.
        /// </summary>
        private Quaternion currentSensorRotation;
        /// <summary>
        /// With currentMarkerFile, this lets a repeated set2dMarker call for the same file skip the
        /// native upload. The file is stored only when the native id is zero or greater.
        /// </summary>
        private int currentMarkerId;
        private FileX currentMarkerFile;



        /// <summary>
        /// pass a folder to store the 3d marker to; anything that is not a directory is ignored
        /// </summary>
        public void setPathToStore3dMarkerTo(FileX folderToSave3dMarkerTo, bool showPreviewMeshesForKeyframes = true)
        {
            if (folderToSave3dMarkerTo != null && folderToSave3dMarkerTo.isDirectory())
            {
                var path = folderToSave3dMarkerTo.path;
                if (!path.EndsWith("/"))
                {
                    path = path + "/";
                }
                NativeTracker.native_initAndResetScanner(showPreviewMeshesForKeyframes, path);
            }
        }



        void OnEnable()
        {
            // The native wrapper is reset before the debug flag, marker pose type and debug
            // callback are set, so these calls reach the state that follows the reset.
            NativeTracker.native_resetNativeWrapper();

            settings = FrameSettings.newInstance(useGrayImg);

            this.bgTexture = null;
            this.setNativeDebugMode();

            // The native side is asked not to calculate a marker pose; marker placement here comes
            // from placeOnMarkerFallbackRay.
            NativeTracker.native_setMarkerPoseType(odometry3dtracking.MarkerPoseType.DONT_CALC_MARKER_POSE);


            callback_delegate = new NativeTracker.MyDelegate(NativeTracker.CallBackFunction);

            //Convert callback_delegate into a function pointer that can be used in unmanaged code.
            System.IntPtr intptr_delegate = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(callback_delegate);
            //Call the API passing along the function pointer.
            NativeTracker.SetDebugFunction(intptr_delegate);

            if (useGyroSensorValues)
            {
                GyroControllerV3 gyroController = GyroControllerV3.instance(true);
                // Each enable adds another handler to OnRotation; the handler stores the converted
                // rotation that the next frame sends to trackFrame.
                gyroController.OnRotation += newRotation =>
                {
                    currentSensorRotation = newRotation;
                    currentSensorRotation = currentSensorRotation * unityToOdometrySpaceConversionQuat;
                };
            }

            //register frame update callback
            WebCamSource source = WebCamSource.instance( /*tryToCreate*/ false);
            // From here on onFrameAvailable is called for each webcam frame; it returns true only
            // for frames it actually tracked.
            source.setFrameListener(onFrameAvailable);

            // The webcam mode follows useGrayImg, which also chose settings.channelCount, so
            // camera frames and uploaded marker images use the same channel layout.
            if (useGrayImg)
            {
                source.useGray();
            }
            else
            {
                source.useColor();
            }
        }


        /// <summary>
        /// Native debug output is enabled only when showDebugUi is set and SystemHelper reports
        /// debug mode; otherwise it is explicitly switched off.
        /// </summary>
        private void setNativeDebugMode()
        {
            if (this.showDebugUi && SystemHelper.isDebugModeEnabled())
            {
                NativeTracker.native_setDebug(true);
            }
            else
            {
                NativeTracker.native_setDebug(false);
            }
        }



        /// <summary>
        /// Destroys the "GyroHelper" child and detaches the frame listener if a webcam source still
        /// exists.
        /// </summary>
        public void OnDisable()
        {
            CoreUnityExtensions.aEx_destroy(CoreUnityExtensions.aEx_GetChild(gameObject, "GyroHelper"));
            var source = WebCamSource.instance(false);
            if (source != null)
            {
                source.removeFrameListener();
            }
        }


        void Start()
        {
            // Timing output requires both showPerformance and showDebugUi.
            if (showPerformance && showDebugUi)
            {
                performanceEvaluator.Enable();
            }
            else
            {
                performanceEvaluator.Disable();
            }
            // camRay is created here and is used later by drawRays.
            camRay = new CameraRay();
            performanceEvaluator.Start();


        }
        /// Removies all GameObject containers that may exist, especially needed on reconstruction reset
		public void reset()
        {
            removeGOContainers();
            NativeTracker.native_resetNativeWrapper();
            setCameraIntrinsics();
            setNativeDebugMode();
        }

        public void removeGOContainers()
        {
            // Destroying the generated meshes container's children also removes any model added by
            // loadMarker3dModel.
            GameObjectExtensions.aEx_destroyAllChildren(GENERATED_MESHES_CONTAINER.aEx_GetOrAddGOSingleton());
            GameObjectExtensions.aEx_destroyAllChildren(GetKeyframeContainer());
            clearShownPointcloudIfExists();
            GameObjectExtensions.aEx_destroyAllChildren(getContainerForCloudCenters());
        }

        /// <summary>
        /// Returns false when disabled, while the AR background has no texture yet, and on the
        /// frame that first picks up the texture. That frame only stores the texture and sends the
        /// intrinsics, so tracking starts with the following frame.
        /// </summary>
        private bool onFrameAvailable(IWebCamSource frameSource, WebCamSettings webcamSettings)
        {
            if (!enabled)
            {
                Debug.LogError("OdometryTracker was not enabled but still got frame updates");
                return false;
            }
            //background texture was not ready yet
            if (bgTexture == null)
            {
                if (ARBackground.instance(true).getBackgroundTexture() == null)
                {
                    return false;
                }
                this.initBgTexture();
                return false;
            }
            performanceEvaluator.AddEvent("onNewFrameAvailable - begin");

            performanceEvaluator.AddEvent("getByteArray - begin");
            var textureBytes = frameSource.getByteArray();

            performanceEvaluator.AddEvent("getByteArray - end");
            performanceEvaluator.AddEvent("trackFrame - begin");

            // The gyro rotation is passed as x, y, z, w; without the gyro all four values are
            // zero.
            float[] sensorRot = { currentSensorRotation.x, currentSensorRotation.y, currentSensorRotation.z, currentSensorRotation.w };
            // The channel count comes from the webcam's current settings, not from
            // settings.channelCount.
            var pixelColorChannelCount = webcamSettings.colorImg ? 3 : 1;
            // Height is passed before width. The separate OpenCV window is requested only when the
            // flag is set and the webcam reports native rendering support.
            var success = NativeTracker.trackFrame(textureBytes, /*height*/ webcamSettings.frameHeight, /*width*/ webcamSettings.frameWidth, this.outOdometryPose, this.outListOfEvents, pixelColorChannelCount, sensorRot, false, webcamSettings.flipImage, showOpencvImagesInSeparateWindow && webcamSettings.nativeRenderingSupported);
            performanceEvaluator.AddEvent("trackFrame - end");

            // The head pose is updated only after successful tracking, but the events are handled
            // on every processed frame.
            if (success)
            {
                performanceEvaluator.AddEvent("updateCameraPose - begin");
                this.updateCameraPose(this.transform, this.outOdometryPose);
                performanceEvaluator.AddEvent("updateCameraPose - end");
            }


            performanceEvaluator.AddEvent("handleTrackerEvents - begin");
            handleTrackerEvents();
            performanceEvaluator.AddEvent("handleTrackerEvents - end");


            performanceEvaluator.AddEvent("onNewFrameAvailable - end");
            // Stop, Print and Start in this order close the current measurement and immediately
            // open the next one.
            performanceEvaluator.Stop();
            performanceEvaluator.Print();
            performanceEvaluator.Start();
            return true;
        }

        /// <summary>
        /// Each slot is dispatched on its own, so a code that appears in two slots is handled
        /// twice. A triangulated scale takes precedence over the fallback, and the fallback runs
        /// only on a frame with a MARKERFOUND event.
        /// </summary>
        private void handleTrackerEvents()
        {
            for (var i = 0; i < this.outListOfEvents.Length; i++)
            {
                BitTrackerEvents anEvent = (BitTrackerEvents)this.outListOfEvents[i];
                switch (anEvent)
                {
                    case BitTrackerEvents.NEWKEYFRAME:
                        newKeyframeWasAddedThisFrame();
                        break;
                    case BitTrackerEvents.ODOMETRY_TRACKING_LOST:
                        // Losing tracking hides the shown cloud and removes all center spheres;
                        // the listener receives isFinished false with 100.
                        clearShownPointcloudIfExists();
                        GameObjectExtensions.aEx_destroyAllChildren(getContainerForCloudCenters());
                        if (scannerListener != null)
                        {
                            scannerListener(false, anEvent, 100);
                        }
                        break;
                    // -1 tells the listener that saving is still in progress with no percentage.
                    case BitTrackerEvents.SAVING_CLOUD_ON_PROGRESS:
                        if (scannerListener != null)
                        {
                            scannerListener(true, anEvent, -1);
                        }
                        break;
                    case BitTrackerEvents.SAVING_CLOUD_FAILED:
                        if (scannerListener != null)
                        {
                            scannerListener(false, anEvent, 100);
                        }
                        break;
                    case BitTrackerEvents.CLOUD_SAVED:
                        if (scannerListener != null)
                        {
                            scannerListener(true, anEvent, 100);
                        }
                        break;
                    // A failed reconstruction is reported with isFinished true, the same as a
                    // saved cloud.
                    case BitTrackerEvents.RECONSTUCTION_FAILED:
                        if (scannerListener != null)
                        {
                            scannerListener(true, anEvent, 100);
                        }
                        break;
                    case BitTrackerEvents.MESH_READY:
                        receiveAndRenderReconstructedGeometry();
                        break;
                }
            }
            if (useTriangulationLogic && isTriangulated())
            {
                Quaternion rotationQuaternion;
                Vector3 translation;
                Quaternion inMapRotationQuaternion;
                Vector3 inMapTranslation;
                float scale;
                // Only the scale output is used; the two rotations and translations are discarded.
                NativeTracker.getFixedMarkerTrackerPose(out rotationQuaternion, out translation, out inMapRotationQuaternion, out inMapTranslation, out scale);
                // Stored so that later frames with only MARKERFOUND reuse this scale in the
                // fallback path.
                odometrySpaceScale = scale;
                placeOnMarkerFallbackRay(odometrySpaceScale);
            }
            else if (isMarkerFound() && useFallbackLogic)
            {
                placeOnMarkerFallbackRay(odometrySpaceScale);
            }
            // The event list is logged only when the first slot holds a positive code.
            if (outListOfEvents[0] > 0 && showEventLog)
            {
                debugOutputCurrentEventList(outListOfEvents);
            }
        }

        [Obsolete("Pass your own markerListener, e.g. DefaultMarkerListener.onMarkerFound")]
        public bool set2dMarker(FileX markerPath, float markerAspWidthFactor, float markerAspHeightFactor)
        {
            // Uses the listener of a scene object named "Marker"; if no such object exists the
            // listener is null and the call returns false.
            return this.set2dMarker(markerPath, markerAspWidthFactor, markerAspHeightFactor, getDebugMarker(), null);
        }

        private static Action<Vector3, Quaternion, float> getDebugMarker()
        {
            var markerGo = GameObject.Find("Marker");
            if (markerGo == null)
            {
                return null;
            }
            // The RawMarkerListenerMono component is added to "Marker" if it is missing, and its
            // onMarkerFound is returned as the listener.
            Action<Vector3, Quaternion, float> markerListener = markerGo.aEx_GetOrAddComponent<RawMarkerListenerMono>().onMarkerFound;
            return markerListener;
        }
        public void OnDestroy()
        {
            NativeTracker.native_onDestroy();
        }

      
        public void setScannerListener(Action<bool, BitTrackerEvents, int> scannerReadyCallback)
        {
            this.scannerListener = scannerReadyCallback;
        }

        /// <summary>
        /// Returns true once the work is started or the file is already registered, not when the
        /// native add finishes. The marker id arrives through markerAddedCallback, with -1 on
        /// error. Requires OnEnable to have run, because settings is read here.
        /// </summary>
        public bool set2dMarker(FileX markerFile, float markerAspWidthFactor, float markerAspHeightFactor, Action<Vector3, Quaternion, float> markerListener, Action<int> markerAddedCallback)
        {
            if (markerListener == null)
            {
                return false;
            }
            this.markerListener = markerListener;

            // A repeat of the current file skips the upload: the stored id is reported at once,
            // and the last marker pose is sent to the new listener if one was placed earlier.
            if (markerFile.Equals(currentMarkerFile))
            {
                if (markerAddedCallback != null)
                {
                    markerAddedCallback(currentMarkerId);
                }
                if (markerWorldScale != 0)
                {
                    markerListener(markerCenterWorldPos, markerWorldRot, markerWorldScale);
                }
                return true;
            }
            //2. load marker
            Texture2D markerTexture = markerFile.loadAsset<Texture2D>();
            // The image is rescaled only when the two factors differ. For example, factors 2 and 1
            // turn a 100x100 texture into 200x100, while factors 2 and 2 leave it at 100x100.
            if (markerAspHeightFactor != markerAspWidthFactor)
            {
                var newWidth = markerAspWidthFactor * markerTexture.width;
                var newHeight = markerAspHeightFactor * markerTexture.height;
                markerTexture = markerTexture.rescaleTexture2D((int)newWidth, (int)newHeight);
            }
            var marker_width = markerTexture.width;
            var marker_height = markerTexture.height;


            // This local hides the markerData field; only the local is sent to the native tracker.
            byte[] markerData;
            if (settings.useGrayImg)
            {
                // The byte layout must match settings.channelCount: gray bytes go with 1 channel,
                // RGB bytes with 3.
                markerData = TextureToByteArray.getByteArrayGrayscale(markerTexture);
            }
            else
            {
                markerData = TextureToByteArray.getByteArrayRGB(markerTexture);
            }



            Future<int> f = new Future<int>();
            f.setTask(() =>
            {
                // Height is passed before width, as in trackFrame.
                currentMarkerId = NativeTracker.add2dMarker(markerData, marker_height, marker_width, settings.channelCount, settings.encoded, settings.flip);
                // The stored file is cleared before the result is known, so a failed add forgets
                // the previously registered file and its id is replaced by the negative result.
                currentMarkerFile = null;
                if (currentMarkerId >= 0)
                {
                    currentMarkerFile = markerFile;
                }
                return currentMarkerId;
            });
            f.OnSuccess(markerId =>
            {
                if (markerAddedCallback != null)
                {
                    markerAddedCallback(markerId);
                }
            });
            f.OnError(future =>
            {
                if (markerAddedCallback != null)
                {
                    markerAddedCallback(-1);
                }
            });

            // The task starts only here, after the success and error handlers are attached.
            f.startTask();
            return true;
        }




        /// <summary>
        /// Loads the marker and adds it to <see cref="GENERATED_MESHES_CONTAINER"/>. Its wrapper is named like the file.
        /// </summary>
        internal void loadMarker3dModel(ModelLoader modelLoader, FileX modelToInsert, Action<bool> onLoadingDone)
        {
            // Each loaded model replaces the container's content: the container is emptied, the
            // wrapper named after the file is added, and the model is scaled by scaleFactor with y
            // mirrored. onLoadingDone is called only with true and only once the progress reaches
            // 100.
            modelLoader.load(modelToInsert, loadedModel =>
                        {
                            GameObject modelWrapper = (modelToInsert.name + "Wrapper").aEx_GetOrAddGOSingleton();
                            GameObject generatedMeshContainer = GENERATED_MESHES_CONTAINER.aEx_GetOrAddGOSingleton();
                            generatedMeshContainer.aEx_destroyAllChildren();
                            generatedMeshContainer.aEx_addChild(modelWrapper);

                            loadedModel.transform.localScale = new Vector3(scaleFactor, scaleFactor * yFlip, scaleFactor);
                            modelWrapper.aEx_addChild(loadedModel);
                        }, percent =>
                        {
                            if (percent >= 100)
                            {
                                onLoadingDone(true);
                            }
                        });
        }

        [Obsolete("Pass your own markerListener, e.g. DefaultMarkerListener.onMarkerFound")]
        public bool setCloudMarker(FileX markerPath)
        {
            return this.setCloudMarker(markerPath, getDebugMarker(), null);
        }
        /// <summary>
        /// Returns true right away when a listener is given; the native addCloudMarker result goes
        /// to markerAddedCallback, or -1 on error. Unlike set2dMarker, this does not update
        /// currentMarkerId or currentMarkerFile.
        /// </summary>
        public bool setCloudMarker(FileX markeFile, Action<Vector3, Quaternion, float> markerListener, Action<int> markerAddedCallback)
        {
            if (markerListener == null)
            {
                return false;
            }
            this.markerListener = markerListener;

            Future<int> future = new Future<int>();
            future.Process(() => NativeTracker.addCloudMarker(markeFile));
            future.OnSuccess(myVariable =>
           {
               if (markerAddedCallback != null)
               {
                   markerAddedCallback(myVariable);
               }
           });
            future.OnError(myVariable =>
            {
                if (markerAddedCallback != null)
                {
                    markerAddedCallback(-1);
                }
            });

            return true;
        }

        public int getKFSize()
        {
            return NativeTracker.native_getKFSize();
        }



        /// <summary>
        /// Linear scan of all 42 event slots for MARKERFOUND.
        /// </summary>
        bool isMarkerFound()
        {
            for (var i = 0; i < this.outListOfEvents.Length; i++)
            {
                if (this.outListOfEvents[i] == (int)BitTrackerEvents.MARKERFOUND)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Linear scan of all 42 event slots for TRIANGULATED.
        /// </summary>
        bool isTriangulated()
        {
            for (var i = 0; i < this.outListOfEvents.Length; i++)
            {
                if (this.outListOfEvents[i] == (int)BitTrackerEvents.TRIANGULATED)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs once for each NEWKEYFRAME slot. It may render the keyframe cloud and move the
        /// last-keyframe sphere, and it always sends the current keyframe count to the scanner
        /// listener.
        /// </summary>
        void newKeyframeWasAddedThisFrame()
        {

            if (showKFPointcloud)
            {
                renderPointCloud();
            }

            if (showLastKeyframePos)
            {
                var lastKfPos = new float[7];
                // The pose uses the same 7-float layout as outOdometryPose; only the position
                // elements 0 to 2 are used here.
                NativeTracker.native_getLasKFPose(lastKfPos);
                var lastKeyframePos = GameObject.Find("LastKeyframePos");
                if (lastKeyframePos == null)
                {
                    // The sphere is created once and found by name on later keyframes.
                    lastKeyframePos = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    lastKeyframePos.name = "LastKeyframePos";
                }
                lastKeyframePos.transform.position = new Vector3(scaleFactor * lastKfPos[0], yFlip * scaleFactor * lastKfPos[1], scaleFactor * lastKfPos[2]);
                // The sphere's size follows scaleFactor: 0.1 units with the default of 10.
                lastKeyframePos.transform.localScale = new Vector3(0.01f * scaleFactor, 0.01f * scaleFactor, 0.01f * scaleFactor);
            }

            var size = this.getKFSize();
            if (scannerListener != null)
            {
                scannerListener(true, BitTrackerEvents.NEWKEYFRAME, size);
            }

        }


        /// <summary>
        /// Places the marker along a ray from its center toward the first plane location, at a
        /// length of odometrySpaceScale times the camera's distance from the odometry origin.
        /// scaleFactor then becomes the AR background distance divided by that length. Example:
        /// scale 2 and camera distance 0.5 give length 1; with a background distance 5, scaleFactor
        /// is 5 and the marker scale is 10.
        /// </summary>
        private void placeOnMarkerFallbackRay(float odometrySpaceScale)
        {
            // A zero, negative or NaN scale would divide by zero or produce NaN positions, so the
            // marker is left where it is.
            if (odometrySpaceScale <= 0 || float.IsNaN(odometrySpaceScale))
            {
                return;
            }
            Vector3 markerCenterOdometrySpace;
            Vector3 firstPlaneLocationInOdometrySpace;
            Vector3 camPositionOdoemtrySpace;
            // markerWorldRot is written directly by this call and becomes the rotation sent to the
            // listener.
            NativeTracker.getMarkerInMarkerSpaceAndCamInOdoemtrySpace(out markerCenterOdometrySpace, out firstPlaneLocationInOdometrySpace, out camPositionOdoemtrySpace, out markerWorldRot);
            var unscaledCenterNormalizedRay = firstPlaneLocationInOdometrySpace - markerCenterOdometrySpace;
            var distUnscaled = camPositionOdoemtrySpace.magnitude;

            unscaledCenterNormalizedRay = unscaledCenterNormalizedRay.normalized;

            var distScaled = odometrySpaceScale * distUnscaled;
            unscaledCenterNormalizedRay *= distScaled;

            var distCamToARBackground = ARBackground.instance(false).getBackgroundToUserHeadDistance();
            scaleFactor = distCamToARBackground / distScaled;
            // The head pose is recomputed with the new scaleFactor so that the head and the marker
            // use the same factor on this frame.
            updateCameraPose(this.transform, this.outOdometryPose);
            this.markerCenterWorldPos = (markerCenterOdometrySpace + unscaledCenterNormalizedRay) * scaleFactor;
            this.markerWorldScale = scaleFactor * odometrySpaceScale;
            markerListener(this.markerCenterWorldPos, markerWorldRot, markerWorldScale);

            if (pauseOnMarkerFound)
            {
                // Pauses the Unity editor as soon as a marker has been placed.
                Debug.Break();
            }

        }





        private void initBgTexture()
        {
            // The texture is stored first so that later frames pass the null check, and then the
            // intrinsics are sent.
            this.bgTexture = ARBackground.instance( /* tryToCreateIfNull */ true).getBackgroundTexture();
            setCameraIntrinsics();
        }



        /// <summary>
        /// The principal point is taken as the frame center. The marker tracker gets the full
        /// values, and odometry gets them divided by odometryMappingScaleFactor. Example: fx=fy=800
        /// on a 640x480 frame with factor 2 gives 800, 800, 320, 240 for the marker tracker and
        /// 400, 400, 160, 120 for odometry.
        /// </summary>
        private void setCameraIntrinsics()
        {
            var arBackground = ARBackground.instance( /* tryToCreateIfNull */ true);
            var fx = arBackground.focalLengthInPixelX;
            var fy = arBackground.focalLengthInPixelY;
            var cx = ARBackground.frameWidth / 2f;
            var cy = ARBackground.frameHeight / 2f;
            // Any zero or negative value skips both native calls and only logs an error.
            if (fx > 0 && fy > 0 && cx > 0 && cy > 0)
            {
                NativeTracker.native_setMarkerTrackerIntrinsic(fx, fy, cx, cy);
                NativeTracker.native_setOdometryIntrinsic(fx / odometryMappingScaleFactor, fy / odometryMappingScaleFactor, cx / odometryMappingScaleFactor, cy / odometryMappingScaleFactor, odometryTrackingScaleFactor);
            }
            else
            {
                Debug.LogError("Invalid intrinsics: fx X fy=" + fx + " X " + fy + ", cx X cy=" + cx + " X " + cy + ", odometryMappingScaleFactor=" + odometryMappingScaleFactor + ", odometryTrackingScaleFactor=" + odometryTrackingScaleFactor);
            }
        }








        /// <summary>
        /// Joins the names of the positive event codes into a form like "Events: [ A , B ]"; each
        /// name is followed by a space before the separator.
        /// </summary>
        void debugOutputCurrentEventList(int[] outListOfEvents)
        {
            var eventsString = "Events: [ ";
            bool isFirst = true;
            for (var i = 0; i < outListOfEvents.Length; i++)
            {
                if (outListOfEvents[i] > 0)
                {
                    var anEvent = (BitTrackerEvents)outListOfEvents[i];
                    if (isFirst)
                    {
                        isFirst = false;
                    }
                    else
                    {
                        eventsString += ", ";
                    }
                    eventsString += anEvent + " ";
                }
            }
            eventsString += "]";
            Debug.Log(eventsString);
        }



        /// <summary>
        /// Every value is followed by ", ", so {1, 2} becomes "{1, 2, }" and an empty array becomes
        /// "{}".
        /// </summary>
        private string arrayToString(float[] array)
        {
            var desc = "{";
            foreach (var f in array)
            {
                desc += f + ", ";
            }
            desc += "}";
            return desc;
        }

        void applyNewValuesToTargetMarker(Vector3 worldTranslation, Quaternion worldRotation, float worldScale)
        {
            markerListener(worldTranslation, worldRotation, worldScale);
        }





        /// <returns>
        /// true if the next call to getKeyFramesPointcloud will return pointcloud data.
        /// otherwise any request will just return an empty array which the user has to cope with.
        /// </returns>
        private bool renderPointCloud()
        {
            int pointCloudSize = NativeTracker.native_getPointCloudSize();
            if (this.scannerListener != null)
            {
                scannerListener(true, BitTrackerEvents.CLOUD_POINTS_ADDED, pointCloudSize);
            }


            if (pointCloudSize == 0)
            {
                return false;
            }

            //3 values per point
            pointCloudSize = pointCloudSize * 3;
            float[] depthMapPoints = new float[pointCloudSize];
            Byte[] depthMapColors = new Byte[pointCloudSize];

            NativeTracker.native_getDepthMapInVectors(depthMapPoints, depthMapColors);

            List<Vector3> currentPointCloudVertices = new List<Vector3>();
            List<Color32> currentPointCloudColors = new List<Color32>();

            List<Vector3> lessPointCloudVertices = new List<Vector3>();
            for (var i = 0; i < pointCloudSize; i += 3)
            {
                float r = scaleFactor * depthMapPoints[i];
                float t = scaleFactor * depthMapPoints[i + 1];
                float a = scaleFactor * depthMapPoints[i + 2];
                // Points are scaled by scaleFactor and mirrored in y, the same conversion used for
                // the head pose.
                var vector = new Vector3(r, yFlip * t, a);

                currentPointCloudVertices.Add(vector);

                Color32 vectorColor = new Color32(depthMapColors[i], depthMapColors[i + 1], depthMapColors[i + 2], 1);
                if (showPointcloudWithInvertedColor)
                {
                    vectorColor = ColorUtil.getComplementaryColor32(vectorColor);
                }
                currentPointCloudColors.Add(vectorColor);

                // About one point in ten, picked at random, goes into the subset used for the
                // center sphere, so the sphere's position can differ between runs on the same
                // data.
                float coinFlip = UnityEngine.Random.value;
                if (coinFlip < 0.1f)
                {
                    lessPointCloudVertices.Add(vector);
                }
            }
            addGeomInCenterFor(lessPointCloudVertices);

            // The previous cloud is only deactivated; the new one is added to the keyframe
            // container next to it.
            this.clearShownPointcloudIfExists();
            keyframeIndex++;
            var pointCloudGo = this.gameObject.aEx_GetOrAddComponent<PointCloudManager>().newPointCloud("keyframe " + keyframeIndex, currentPointCloudVertices, currentPointCloudColors);
            this.pointCloud = GetKeyframeContainer().aEx_addChild(pointCloudGo);
            return true;
        }

        private static GameObject GetKeyframeContainer()
        {
            return KEYFRAME_CONTAINER.aEx_GetOrAddGOSingleton();
        }



        /// <summary>
        /// The native sizes arrive as floats. Vertex and color counts are multiplied by 3 to get
        /// the float lengths, while the face count is already the index count. Returns false and
        /// changes nothing when there are no vertices.
        /// </summary>
        bool receiveAndRenderReconstructedGeometry()
        {
            var vSizes = new float[1];
            var fSizes = new float[1];
            var cSizes = new float[1];

            float[] nativeMeshVertices;
            float[] meshColors;
            float[] meshFaces;

            NativeTracker.native_getMeshVerticesSize(vSizes, fSizes, cSizes);

            var colorPointsNumbs = cSizes[0];
            var vSizesInt = (int)vSizes[0] * 3;
            var cSizesInt = (int)cSizes[0] * 3;
            var fSizesInt = (int)fSizes[0];

            Debug.Assert(colorPointsNumbs == vSizes[0], "colorPoints != nativeMeshVertices");

            if (vSizesInt > 0)
            {
                nativeMeshVertices = new float[vSizesInt];
                meshColors = new float[cSizesInt];
                meshFaces = new float[fSizesInt];

                NativeTracker.native_getMeshVertices(nativeMeshVertices, meshFaces, meshColors);

                Mesh mesh;
                GameObject meshGo;
                MeshRenderer renderer;
                SetupMeshGOandRenderer(out mesh, out meshGo, out renderer);
                var opacity = 0.85f;
                renderer.aEx_setShader("Sprites/Default");
                renderer.material.color = new Color(1.0f, 1.0f, 1.0f, opacity);

                // The mesh keeps native coordinates; scaling and the y mirror are applied on its
                // transform instead of on each vertex.
                meshGo.transform.localScale = new Vector3(scaleFactor, scaleFactor * yFlip, scaleFactor);

                var colorVertices = new Vector3[(int)cSizes[0]];
                var meshColorsColor = new Color[(int)cSizes[0]];
                var nativeMeshVerticesVector = new Vector3[(int)vSizes[0]];

                // Colors arrive as xyz float triples, are unpacked like vertices and then become
                // Color values with alpha 1.
                addVerticesVector(cSizes, meshColors, colorVertices);
                addMeshColor(cSizes, colorVertices, meshColorsColor);
                addVerticesVector(vSizes, nativeMeshVertices, nativeMeshVerticesVector);


                mesh.vertices = nativeMeshVerticesVector;
                // Colors are assigned only when there is one color per vertex.
                if (cSizes[0] == vSizes[0])
                {
                    mesh.colors = meshColorsColor;
                }
                var meshFacesInt = new int[(int)fSizes[0]];
                // Face indices arrive as floats and are rounded to the nearest integer by
                // FloatToInt.
                meshFacesInt = Array.ConvertAll(meshFaces, new Converter<float, int>(FloatToInt));
                mesh.SetIndices(meshFacesInt, MeshTopology.Triangles, 0);

                // A failure in RecalculateBounds is only logged as a warning; the mesh is kept and
                // the method still returns true.
                try
                {
                    mesh.RecalculateBounds();
                }
                catch (Exception e)
                {
                    Debug.LogWarning(e);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The generated meshes container is emptied first, so a new mesh replaces the previous one
        /// and also any model added by loadMarker3dModel.
        /// </summary>
        private static void SetupMeshGOandRenderer(out Mesh mesh, out GameObject meshGO, out MeshRenderer renderer)
        {
            mesh = new Mesh();
            var container = GENERATED_MESHES_CONTAINER.aEx_GetOrAddGOSingleton();
            container.aEx_destroyAllChildren();
            meshGO = container.aEx_addChild(new GameObject("native mesh"));

            var meshFilter = meshGO.AddComponent<MeshFilter>();
            meshFilter.sharedMesh = mesh;

            renderer = meshGO.AddComponent<MeshRenderer>();
        }

        /// <summary>
        /// Unpacks packed triples: element k takes floats 3k, 3k+1 and 3k+2, for k from 0 up to the
        /// count in mSizes[0].
        /// </summary>
        private static void addVerticesVector(float[] mSizes, float[] meshVertices, Vector3[] verticesVector)
        {
            var vector = 0;
            var normalVector = 0;
            while (vector < (int)mSizes[0])
            {
                verticesVector[vector].x = meshVertices[normalVector];
                verticesVector[vector].y = meshVertices[normalVector + 1];
                verticesVector[vector].z = meshVertices[normalVector + 2];

                vector += 1;
                normalVector = normalVector + 3;
            }
        }
        /// <summary>
        /// Any exception ends the loop silently, and the remaining entries keep their default
        /// Color.
        /// </summary>
        private static void addMeshColor(float[] cSizes, Vector3[] verticesColorVector, Color[] meshColors)
        {

            try
            {
                for (int i = 0; i < cSizes[0]; i++)
                {
                    meshColors[i] = new Color(verticesColorVector[i].x, verticesColorVector[i].y,
                        verticesColorVector[i].z);
                }
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Rounds half up: 2.5 becomes 3, 2.4 becomes 2, and -0.5 becomes 0.
        /// </summary>
        int FloatToInt(float input)
        {
            return (int)Math.Floor(input + 0.5);
        }

        /// <summary>
        /// Adds a green sphere at the mean of the points, sized 0.05 times scaleFactor (0.5 at the
        /// default). The spheres accumulate until tracking is lost or removeGOContainers runs. An
        /// empty list only logs a warning.
        /// </summary>
        static bool addGeomInCenterFor(System.Collections.Generic.List<Vector3> listOfPoints)
        {
            if (listOfPoints.Count == 0)
            {
                Debug.LogWarning("The keyframe did not contain any points!");
                return false;
            }

            Vector3 sumPoints;
            {
                sumPoints = new Vector3();
                foreach (var point in listOfPoints)
                {
                    sumPoints += point;
                }
            }
            var centerGo = getContainerForCloudCenters();
            var centerPrimitiveGo = centerGo.aEx_addChild(GameObject.CreatePrimitive(PrimitiveType.Sphere));
            var size = scaleFactor * 0.05f;
            centerPrimitiveGo.aEx_setColor(Color.green);
            centerPrimitiveGo.transform.localScale = new Vector3(size, size, size);
            centerPrimitiveGo.transform.position = sumPoints / listOfPoints.Count;
            return true;
        }

        private static GameObject getContainerForCloudCenters()
        {
            return CONTAINER_FOR_CLOUDCENTERS.aEx_GetOrAddGOSingleton();
        }

        /// <summary>
        /// Only deactivates the object; it stays in the keyframe container.
        /// </summary>
        private void clearShownPointcloudIfExists()
        {
            if (this.pointCloud != null)
            {
                this.pointCloud.SetActive(false);
            }
        }


        /// <summary>
        /// Draws only the last two rays. For example, with 5 rays endIndex starts at 3 and
        /// startIndex at 9, so rays 3 and 4 (floats 9 to 14) are used. With fewer than two rays
        /// nothing is drawn.
        /// </summary>
        void drawRays()
        {
            var rayVectorSize = NativeTracker.native_getRaySize();
            if (rayVectorSize < 2)
            {
                return;
            }
            var rayVector = new double[rayVectorSize * 3];
            var rayColorVector = new double[rayVectorSize * 3];
            NativeTracker.native_getRaysTriangulation(rayVector, rayColorVector);

            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> rayColorVectorVector3 = new List<Vector3>();
            int endIndex = rayVectorSize - 2;
            int startIndex = (rayVectorSize - 2) * 3;
            while (endIndex < rayVectorSize)
            {
                vertices.Add(new Vector3(scaleFactor * (float)rayVector[startIndex],
                        scaleFactor * (float)rayVector[startIndex + 1],
                        scaleFactor * (float)rayVector[startIndex + 2]));
                rayColorVectorVector3.Add(new Vector3((float)rayColorVector[startIndex],
                        (float)rayColorVector[startIndex + 1],
                        (float)rayColorVector[startIndex + 2]));
                endIndex += 1;
                startIndex = startIndex + 3;
            }

            camRay.drawRays(vertices, rayColorVectorVector3);
        }




        /// <summary>
        /// only values that not null are updated
        /// </summary>
        void updateCameraPose(Transform transform, float[] m_currentPose)
        {
            if (targetTransform == null)
            {
                targetTransform = UserHead.transform;
                // Only warns; the pose is still written to UserHead's transform even when this
                // component sits on another object.
                if (targetTransform != this.gameObject.transform)
                {
                    Debug.LogWarning("The odometry tracker was not placed in the user head, this might cause problems!");
                }
            }
            targetTransform.position = new Vector3(scaleFactor * m_currentPose[0], yFlip * scaleFactor * m_currentPose[1],
                   scaleFactor * m_currentPose[2]);
            var rotationQuaternion = new Quaternion(m_currentPose[3], m_currentPose[4], m_currentPose[5], m_currentPose[6]);
            rotationQuaternion = MathCvHelper.fixOdometryCamRot(rotationQuaternion);
            targetTransform.rotation = rotationQuaternion;
        }

        public void getMarkerIDCallback(int markerID)
        {
        }




        internal void setReconstructionParameter(ReconstructionSettings m_settings)
        {
            // Point reconstruction settings and voxel settings are sent in two separate native
            // calls.
            NativeTracker.native_setReconstructionSettings(m_settings.nn_points, m_settings.samplePerNode, m_settings.depth, m_settings.scale, m_settings.radius);
            NativeTracker.native_setReconstructionVoxelSettings(m_settings.voxelSetting.maxNrOfVoxel, m_settings.voxelSetting.samplePerVoxel, m_settings.voxelSetting.voxelSize);
        }

        /// <summary>
        /// Disabling only logs a warning before the flag is passed to the native side.
        /// </summary>
        public void enableSlam(bool enableSlam)
        {
            if (!enableSlam)
            {
                Debug.LogWarning("Slam disabled. Visual Odometry supports tracking, but not reconstruction");
            }
            NativeTracker.native_doSlam(enableSlam);
        }

        public bool isSlamEnabled()
        {
            return NativeTracker.native_isSlamEnabled();
        }

        public void saveCloudMarker()
        {
            // Saving progress comes back as SAVING_CLOUD_ON_PROGRESS, SAVING_CLOUD_FAILED or
            // CLOUD_SAVED events, which handleTrackerEvents forwards to the scanner listener.
            NativeTracker.native_saveCloudMarker();
        }
    }
}
