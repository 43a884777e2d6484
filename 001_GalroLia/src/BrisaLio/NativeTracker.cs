/*
 * Wraps a native odometry and marker-tracking library for Unity: extern declarations bind entry
 * points of libOdometryTrackerNativePlugin, and a few static helpers turn the raw arrays those
 * calls fill into Unity vectors and quaternions. Camera frames go in through trackFrame, which
 * returns false for a pose whose x, y or z lies beyond a fixed distance. Marker poses come out
 * through getFixedMarkerTrackerPose and getMarkerInMarkerSpaceAndCamInOdoemtrySpace, both of which
 * negate y on positions read back. Cloud markers are registered by YAML path, and an archive is
 * unzipped first when the file is not YAML. Shared static state is an error flag and a short queue
 * of recent marker scales.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ImageConversion = UnityEngine.ImageConversion;
using Object = System.Object;

// ReSharper disable InconsistentNaming

namespace BrisaLio
{
    using RenraVo.SimpleUi.Util;
    using UnityEngine;

    internal class NativeTracker
    {
        private const string nativeLibName = "libOdometryTrackerNativePlugin";
        /// <summary>
        /// trackFrame checks each of the first three pose values against this bound separately; one
        /// value beyond ±100 makes the whole frame count as failed.
        /// </summary>
        private const float maxCamDist = 100f;
        /// <summary>
        /// Multiplier for the y component of every position and ray read from native code;
        /// rotations are never multiplied by it.
        /// </summary>
        private const float yFlip = -1f;

        /// <summary>
        /// Gates CallBackFunction: native messages are logged only while this is false, so with its
        /// initial true value the callback logs nothing.
        /// </summary>
        private static bool noCrash = true;
        /// <summary>
        /// Recent marker scales shared by every call to getFixedMarkerTrackerPose, created with
        /// size 5; the reported scale is the median over whatever it holds.
        /// </summary>
        private static FixedSizedQueue<float> listOfLastMarkerWorldScales = new FixedSizedQueue<float>(5);

        /// <summary>
        /// Default P/Invoke marshalling passes bool as a four-byte value, and blittable arrays such
        /// as float[], int[] and byte[] are pinned and passed as pointers. Native code therefore
        /// writes results straight into caller-allocated arrays, which must already be large
        /// enough.
        /// </summary>
        [DllImport(nativeLibName, EntryPoint = "native_test")]
        internal static extern bool native_test();

        /// <summary>
        /// trackFrame always passes markerId 0 here; outOdometryPose needs at least three values
        /// because trackFrame reads indices 0 to 2 afterwards.
        /// </summary>
        [DllImport(nativeLibName, EntryPoint = "native_trackFrame")]
        internal static extern void native_trackFrame(byte[] frameData, int height, int width, float[] outOdometryPose, int[] outListOfEvents,
            int markerId, int channels, bool encoded, bool flip, bool showImage, float[] sensorRotation);

        /// <summary>
        /// Obsolete with error set to true, so any call to it fails to compile; the same holds for
        /// the other declarations marked this way below.
        /// </summary>
        [DllImport(nativeLibName, EntryPoint = "native_resetTrackers")]
        [Obsolete("use native_setOdometryIntrinsic instead", true)]
        internal static extern void native_resetTrackers();

        [DllImport(nativeLibName, EntryPoint = "native_getKFSize")]
        internal static extern int native_getKFSize();

        [DllImport(nativeLibName, EntryPoint = "native_doSlam")]
        internal static extern void native_doSlam(bool doSlam);

        [DllImport(nativeLibName, EntryPoint = "native_isSlamEnabled")]
        internal static extern bool native_isSlamEnabled();

        [DllImport(nativeLibName, EntryPoint = "native_setDebug")]
        internal static extern void native_setDebug(bool enabled);

        [DllImport(nativeLibName, EntryPoint = "native_addCloudMarker")]
        internal static extern void native_addCloudMarker(string yamlPath, byte[] markerData, int height, int width, int channels, bool encoded, bool flip, bool showImage);

        [DllImport(nativeLibName, EntryPoint = "native_addCloudMarkerYaml")]
        internal static extern void native_addCloudMarkerYaml(string yamlPath);

        [DllImport(nativeLibName, EntryPoint = "native_addMarker")]
        internal static extern void native_addMarker(byte[] markerData, int height, int width, int channels, bool encoded, bool flip, bool showImage);

        [DllImport(nativeLibName, EntryPoint = "native_resetIntrinsicMatrix")]
        [Obsolete("Use native_setMarkerTrackerIntrinsic and native_setOdometryIntrinsic instead", true)]
        internal static extern void native_resetIntrinsicMatrix(float fx, float fy, float cx, float cy);

        [DllImport(nativeLibName, EntryPoint = "native_resetMarkerTracker")]
        [Obsolete("use native_needResetMarkerTracker instead", true)]
        internal static extern void native_resetMarkerTracker();

        [DllImport(nativeLibName, EntryPoint = "native_needResetMarkerTracker")]
        internal static extern void native_needResetMarkerTracker(bool reset);

        [DllImport(nativeLibName, EntryPoint = "native_getMarkerTrackerPose")]
        internal static extern bool native_getMarkerTrackerPose(float[] camRot, float[] camWorldTranslation, float[] markerRotInMarkerSpace,
            float[] markerWorldTranslation, float[] markerWorldScale);

        [DllImport(nativeLibName, EntryPoint = "native_resetNativeWrapper")]
        internal static extern void native_resetNativeWrapper();

        [DllImport(nativeLibName, EntryPoint = "native_getDepthMapInVectors")]
        internal static extern void native_getDepthMapInVectors(float[] depthMap, byte[] colors);

        [DllImport(nativeLibName, EntryPoint = "native_getLasKFPose")]
        internal static extern void native_getLasKFPose(float[] kfPose);

        [DllImport(nativeLibName, EntryPoint = "native_getPointCloudSize")]
        internal static extern int native_getPointCloudSize();

        [DllImport(nativeLibName, EntryPoint = "native_setMarkerPoseType")]
        internal static extern void native_setMarkerPoseType(int markerPoseType);

        [DllImport(nativeLibName, EntryPoint = "native_getRaySize")]
        internal static extern int native_getRaySize();

        [DllImport(nativeLibName, EntryPoint = "native_getRaysTriangulation")]
        internal static extern void native_getRaysTriangulation(double[] start, double[] direction);

        [DllImport(nativeLibName, EntryPoint = "native_getMarkerCenterAndTranslationAndRotationInMarkerSpace")]
        internal static extern void native_getMarkerCenterAndTranslationAndRotationInMarkerSpace(double[] markerCenter, double[] translation, double[] rotation);

        [DllImport(nativeLibName, EntryPoint = "native_resizeOdometry")]
        [Obsolete("use native_setOdometryIntrinsic instead", true)]
        internal static extern void native_resizeOdometry(bool reset);

        /// <summary>
        /// This entry point is declared twice with different parameter lists;
        /// getMarkerInMarkerSpaceAndCamInOdoemtrySpace uses the five-array form, and both forms
        /// reach the same native symbol.
        /// </summary>
        [DllImport(nativeLibName, EntryPoint = "native_MarkerInmarkerSpaceAndCamInOdoemtrySpace")]
        internal static extern void native_MarkerInmarkerSpaceAndCamInOdoemtrySpace(float[] camOdometryPos, float[] markerOdometryPos, float[] markerSpacePos);

        [DllImport(nativeLibName, EntryPoint = "native_initAndResetScanner")]
        internal static extern void native_initAndResetScanner(bool scannerMode, string scannerPath);

        [DllImport(nativeLibName, EntryPoint = "native_MarkerInmarkerSpaceAndCamInOdoemtrySpace")]
        internal static extern bool native_MarkerInmarkerSpaceAndCamInOdoemtrySpace(float[] camOdometryPos, float[] markerOdometryDirRay, float[] markerSpacePos, float[] odometryCamRot, float[] markerSpaceRot);

        [DllImport(nativeLibName, EntryPoint = "native_setOdometryIntrinsic")]
        internal static extern void native_setOdometryIntrinsic(float fx, float fy, float cx, float cy, int odometryTrackingScaleFactor);

        [DllImport(nativeLibName, EntryPoint = "native_setMarkerTrackerIntrinsic")]
        internal static extern void native_setMarkerTrackerIntrinsic(float fx, float fy, float cx, float cy);

        /// <summary>
        /// Cdecl signature matching CallBackFunction, so a function pointer made from an instance
        /// can be handed to SetDebugFunction. That delegate instance must stay reachable for as
        /// long as native code may call it, or the pointer is left dangling after garbage
        /// collection.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void MyDelegate(string str);

        [DllImport(nativeLibName, EntryPoint = "SetDebugFunction")]
        internal static extern void SetDebugFunction(IntPtr ptr);

        /// <summary>
        /// Receives native log text and prefixes it with a bold black tag so native messages stand
        /// out in the Unity console.
        /// </summary>
        public static void CallBackFunction(string str)
        {
            if (!noCrash)
            {
                Debug.LogError("<b><color=black>Native ERR: </color></b>" + str);
            }
        }

        /// <summary>
        /// Default argument values on an extern are filled in by the C# compiler at each call site,
        /// not by native code.
        /// </summary>
        [DllImport(nativeLibName, EntryPoint = "native_savePointCloudToYaml")]
        [Obsolete]
        internal static extern void native_savePointCloudToYaml(bool buildMesh = true, bool multiTexturing = false, bool hideUnseenFace = false);

        [DllImport(nativeLibName, EntryPoint = "native_setReconstructionSettings")]
        internal static extern void native_setReconstructionSettings(int nn_points, int samplesPerNode, int depth, float scale, float radius);

        [DllImport(nativeLibName, EntryPoint = "native_getReconstructionSettings")]
        internal static extern void native_getReconstructionSettings(float[] parameters);

        [DllImport(nativeLibName, EntryPoint = "native_getReconstructionVoxelSettings")]
        internal static extern void native_getReconstructionVoxelSettings(float[] parameters);

        [DllImport(nativeLibName, EntryPoint = "native_setReconstructionVoxelSettings")]
        internal static extern void native_setReconstructionVoxelSettings(int maxNrOfVoxel, int samplePerVoxel, float voxelSize);

        [DllImport(nativeLibName, EntryPoint = "native_setTempDir")]
        internal static extern void native_setTempDir(string path);

        [DllImport(nativeLibName, EntryPoint = "native_getMeshVertices")]
        internal static extern void native_getMeshVertices(float[] meshVertices, float[] verticeIndices, float[] verticesColor);

        [DllImport(nativeLibName, EntryPoint = "native_getMeshVerticesSize")]
        internal static extern void native_getMeshVerticesSize(float[] meshSize, float[] indicesSize, float[] verticesSize);

        [DllImport(nativeLibName, EntryPoint = "native_setBuildMeshSettings")]
        internal static extern void native_setBuildMeshSettings(bool buildMesh = true, bool multiTexturing = false, bool hideUnseenFace = false, bool haveMeshColored = true);

        [DllImport(nativeLibName, EntryPoint = "native_onDestroy")]
        internal static extern void native_onDestroy();

        [DllImport(nativeLibName, EntryPoint = "native_saveCloudMarker")]
        internal static extern void native_saveCloudMarker();

        [DllImport(nativeLibName, EntryPoint = "native_getVoxelTreeStatus")]
        internal static extern bool native_getVoxelTreeStatus();

		/// <summary>
		/// Clears the event array before tracking so entries from an earlier frame cannot be read
		/// as new events, then tracks one frame and validates the resulting position.
		/// </summary>
		internal static bool trackFrame(byte[] buf, int height, int width, float[] outOdometryPose, int[] outListOfEvents, int channels, float[] sensorRotation,
            bool encoded = false, bool flip = false, bool showImage = false) {
			Array.Clear(outListOfEvents, 0, outListOfEvents.Length);
            native_trackFrame(buf, height, width, outOdometryPose, outListOfEvents, 0, channels, encoded, flip, showImage, sensorRotation);
            // Each coordinate is checked on its own: a pose of (3, -150, 2) fails on y and returns
            // false, though the array still holds the values native code wrote.
            if (Mathf.Abs(outOdometryPose[0]) > maxCamDist) {
                return false;
            }

            if (Mathf.Abs(outOdometryPose[1]) > maxCamDist) {
                return false;
            }

            if (Mathf.Abs(outOdometryPose[2]) > maxCamDist) {
                return false;
            }

			return true;
		}

		/// <summary>
		/// Pose of the marker tracker with y flipped and the camera rotation fixed like the odometry pose; the scale is the median of the last ones
		/// </summary>
		internal static void getFixedMarkerTrackerPose(out Quaternion camRot, out Vector3 camTranslation, out Quaternion inMapRot, out Vector3 inMapTranslation, out float scale) {
			// Sizes follow the native layout: four floats per quaternion, three per position, one
			// for the scale.
			float[] r = new float[4], t = new float[3], mr = new float[4], mt = new float[3], s = new float[1];
			native_getMarkerTrackerPose(r, t, mr, mt, s);
			// The camera rotation is corrected with fixOdometryCamRot so it matches the odometry
			// pose; the marker rotation is returned as read.
			camRot = Util.MathCvHelper.fixOdometryCamRot(new Quaternion(r[0], r[1], r[2], r[3]));
			camTranslation = new Vector3(t[0], yFlip * t[1], t[2]);
			inMapRot = new Quaternion(mr[0], mr[1], mr[2], mr[3]);
			inMapTranslation = new Vector3(mt[0], yFlip * mt[1], mt[2]);
			// Enqueuing before taking the median smooths spikes: with queued scales 1.0, 1.1, 4.0,
			// 1.05 and 1.2, the median is 1.1, so the single 4.0 does not reach the caller.
			listOfLastMarkerWorldScales.Enqueue(s[0]);
			scale = listOfLastMarkerWorldScales.ToArray().getMedian();
		}

		internal static void getMarkerInMarkerSpaceAndCamInOdoemtrySpace(out Vector3 markerCenterOdometrySpace, out Vector3 firstPlaneLocationInOdometrySpace,
			out Vector3 camPositionOdometrySpace, out Quaternion markerWorldRot) {
			// camRot and markerRot hold quaternions of four floats; the other three arrays hold
			// positions or a direction of three floats.
			float[] camPos = new float[3], dirRay = new float[3], markerPos = new float[3], camRot = new float[4], markerRot = new float[4];
			native_MarkerInmarkerSpaceAndCamInOdoemtrySpace(camPos, dirRay, markerPos, camRot, markerRot);
			camPositionOdometrySpace = new Vector3(camPos[0], yFlip * camPos[1], camPos[2]);
			// The ray is flipped in y like the positions because it is read back in the same
			// odometry space.
			firstPlaneLocationInOdometrySpace = new Vector3(dirRay[0], yFlip * dirRay[1], dirRay[2]);
			markerCenterOdometrySpace = new Vector3(markerPos[0], yFlip * markerPos[1], markerPos[2]);
			Quaternion markerRotInMarkerSpace = new Quaternion(markerRot[0], markerRot[1], markerRot[2], markerRot[3]);
			// The world rotation combines the corrected camera rotation with the raw marker-space
			// rotation; markerRotInMarkerSpace is passed by ref, so calcMarkerWorldRot may modify
			// this local copy.
			markerWorldRot = Util.MathCvHelper.calcMarkerWorldRot(Util.MathCvHelper.fixOdometryCamRot(new Quaternion(camRot[0], camRot[1], camRot[2], camRot[3])), ref markerRotInMarkerSpace);
		}

		/// <summary>
		/// showImage is always false here, and 0 is returned whatever the native call does.
		/// </summary>
		internal static int add2dMarker(byte[] markerData, int height, int width, int channels, bool encoded = false, bool flip = false) {
			native_addMarker(markerData, height, width, channels, encoded, flip, false);
			return 0;
		}

		/// <summary>
		/// Dispatches on the exact, case-sensitive extension string "yaml". Any other file is
		/// treated as a zip archive, unpacked into a FileX built from its parent directory and
		/// "_extr", and the first YAML file found inside is loaded.
		/// </summary>
		internal static int addCloudMarker(FileX markerFile) {
			if (markerFile.extension == "yaml") {
				return addCloudMarkerFromYamlFile(markerFile);
			}

			FileX unzipFolder = new FileX(markerFile.parentDir, "_extr", false);
			ZipHelper.unzip(markerFile, unzipFolder);
			FileX yamlFile = getYamlFileIn(unzipFolder);
			return addCloudMarkerFromYamlFile(yamlFile);
		}

		/// <summary>
		/// Returns the first direct child whose extension equals "yaml", in the order getChildren
		/// lists them, or null when none matches.
		/// </summary>
		private static FileX getYamlFileIn(FileX cloudUnzipFolder) {
			List<FileX> children = cloudUnzipFolder.getChildren();
			foreach (FileX child in children) {
				if (child.extension == "yaml") {
					return child;
				}
			}

			return null;
		}

		private static int addCloudMarkerFromYamlFile(FileX yamlFile) {
			// Only the path string crosses to native code, which reads the YAML file itself; 0 is
			// returned regardless of the outcome.
			native_addCloudMarkerYaml(yamlFile.path);
			return 0;
		}

        private static string arrayToString(float[] array) {
			string returnStr = "{";
			foreach (float f in array) {
				returnStr += f + ", ";
			}
			returnStr += "}";
			return returnStr;
		}

		private static void checkForCppErrors(bool noCrash) {
			if (!noCrash) {
				string nativeErr = "TODO uncomment call to native_getErrorCatch again";
				Debug.LogError("<b><color=black>Native ERR: </color></b>" + nativeErr);
			}
		}
    }
}
