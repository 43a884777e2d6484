/* Stand-in for the native plug-ins of the marker tracking and video source (libOdometryTrackerNativePlugin,
 * libVideoSourceNativePlugin), devices' software that cannot be had here. The build compiles this file into both
 * libraries. It keeps what it is given (intrinsics, settings, markers, paths, flags) and answers from that: it tracks
 * no motion (the camera stays at the origin, unrotated), finds no marker, collects no keyframes, points or mesh, so a
 * cloud cannot be saved; there is no camera, and a video is never decoded. bool arrives as a 4-byte int. */
#include <string.h>

enum { ODOMETRY_TRACKING_STARTED = 2, NOMARKERFOUND = 7, MARKER_ADDED = 10, SAVING_CLOUD_FAILED = 17 };

static int debug, slam, markerPoseType, markers, started, pendingEvent;
static float markerIntrinsic[4], odometryIntrinsic[4];
static int odometryScaleFactor;
static float reconstruction[5], voxel[3];
static char tempDir[1024], scannerPath[1024];
static int scannerMode, buildMesh, multiTexturing, hideUnseenFace, meshColored;
static void (*debugFunction)(const char *);

static void keep(char *to, const char *from) { strncpy(to, from ? from : "", 1023); to[1023] = 0; }

int native_test(void) { return 1; }

void native_trackFrame(unsigned char *frame, int height, int width, float *pose, int *events, int markerId, int channels,
                       int encoded, int flip, int showImage, float *sensorRotation) {
    int n = 0;
    memset(pose, 0, 7 * sizeof(float));
    pose[6] = 1; /* no motion: at the origin, identity rotation (x, y, z, qx, qy, qz, qw) */
    if (!started) { events[n++] = ODOMETRY_TRACKING_STARTED; started = 1; }
    if (pendingEvent) { events[n++] = pendingEvent; pendingEvent = 0; }
    if (markers > 0) events[n++] = NOMARKERFOUND;
}

int native_getKFSize(void) { return 0; }
void native_doSlam(int doSlam) { slam = doSlam; }
int native_isSlamEnabled(void) { return slam; }
void native_setDebug(int enabled) { debug = enabled; }
void native_addCloudMarker(const char *yamlPath, unsigned char *data, int height, int width, int channels, int encoded, int flip, int showImage) { markers++; pendingEvent = MARKER_ADDED; }
void native_addCloudMarkerYaml(const char *yamlPath) { markers++; pendingEvent = MARKER_ADDED; }
void native_addMarker(unsigned char *data, int height, int width, int channels, int encoded, int flip, int showImage) { markers++; pendingEvent = MARKER_ADDED; }
void native_needResetMarkerTracker(int reset) { if (reset) markers = 0; }

int native_getMarkerTrackerPose(float *camRot, float *camTranslation, float *markerRot, float *markerTranslation, float *markerScale) {
    memset(camRot, 0, 4 * sizeof(float)); camRot[3] = 1;
    memset(camTranslation, 0, 3 * sizeof(float));
    memset(markerRot, 0, 4 * sizeof(float)); markerRot[3] = 1;
    memset(markerTranslation, 0, 3 * sizeof(float));
    markerScale[0] = 1;
    return 0; /* no marker */
}

void native_resetNativeWrapper(void) { started = 0; pendingEvent = 0; }
void native_getDepthMapInVectors(float *depthMap, unsigned char *colors) { }
void native_getLasKFPose(float *pose) { memset(pose, 0, 7 * sizeof(float)); pose[6] = 1; }
int native_getPointCloudSize(void) { return 0; }
void native_setMarkerPoseType(int type) { markerPoseType = type; }
int native_getRaySize(void) { return 0; }
void native_getRaysTriangulation(double *start, double *direction) { }
void native_getMarkerCenterAndTranslationAndRotationInMarkerSpace(double *center, double *translation, double *rotation) {
    memset(center, 0, 3 * sizeof(double)); memset(translation, 0, 3 * sizeof(double)); memset(rotation, 0, 3 * sizeof(double));
}

int native_MarkerInmarkerSpaceAndCamInOdoemtrySpace(float *camPos, float *dirRay, float *markerPos, float *camRot, float *markerRot) {
    memset(camPos, 0, 3 * sizeof(float)); memset(dirRay, 0, 3 * sizeof(float)); memset(markerPos, 0, 3 * sizeof(float));
    if (camRot) { memset(camRot, 0, 4 * sizeof(float)); camRot[3] = 1; }
    if (markerRot) { memset(markerRot, 0, 4 * sizeof(float)); markerRot[3] = 1; }
    return 0;
}

void native_initAndResetScanner(int mode, const char *path) { scannerMode = mode; keep(scannerPath, path); started = 0; }
void native_setOdometryIntrinsic(float fx, float fy, float cx, float cy, int scaleFactor) {
    odometryIntrinsic[0] = fx; odometryIntrinsic[1] = fy; odometryIntrinsic[2] = cx; odometryIntrinsic[3] = cy; odometryScaleFactor = scaleFactor;
}
void native_setMarkerTrackerIntrinsic(float fx, float fy, float cx, float cy) {
    markerIntrinsic[0] = fx; markerIntrinsic[1] = fy; markerIntrinsic[2] = cx; markerIntrinsic[3] = cy;
}
void SetDebugFunction(void (*f)(const char *)) { debugFunction = f; }
void native_savePointCloudToYaml(int mesh, int multi, int hide) { pendingEvent = SAVING_CLOUD_FAILED; }
void native_setReconstructionSettings(int nnPoints, int samplesPerNode, int depth, float scale, float radius) {
    reconstruction[0] = nnPoints; reconstruction[1] = samplesPerNode; reconstruction[2] = depth; reconstruction[3] = scale; reconstruction[4] = radius;
}
void native_getReconstructionSettings(float *p) { memcpy(p, reconstruction, sizeof reconstruction); }
void native_getReconstructionVoxelSettings(float *p) { memcpy(p, voxel, sizeof voxel); }
void native_setReconstructionVoxelSettings(int maxVoxels, int samplesPerVoxel, float voxelSize) {
    voxel[0] = maxVoxels; voxel[1] = samplesPerVoxel; voxel[2] = voxelSize;
}
void native_setTempDir(const char *path) { keep(tempDir, path); }
void native_getMeshVertices(float *vertices, float *indices, float *colors) { }
void native_getMeshVerticesSize(float *vertices, float *indices, float *colors) { vertices[0] = indices[0] = colors[0] = 0; }
void native_setBuildMeshSettings(int mesh, int multi, int hide, int colored) { buildMesh = mesh; multiTexturing = multi; hideUnseenFace = hide; meshColored = colored; }
void native_onDestroy(void) { markers = 0; started = 0; pendingEvent = 0; }
void native_saveCloudMarker(void) { pendingEvent = SAVING_CLOUD_FAILED; /* no keyframes collected */ }
int native_getVoxelTreeStatus(void) { return 0; }

/* libVideoSourceNativePlugin: no camera device and no video decoder */
static int videoWidth, videoHeight, cameraIndex;
static char videoPath[1024];
int native_startWebCam(int index, int width, int height) { cameraIndex = index; videoWidth = width; videoHeight = height; return 0; }
int native_startVideo(const char *path, int width, int height) { keep(videoPath, path); videoWidth = width; videoHeight = height; return 0; }
void native_stopVideo(void) { videoPath[0] = 0; }
void native_stopWebCam(void) { cameraIndex = -1; }
int native_getFrameByteArray(unsigned char *frame, int width, int height) { return 0; }
