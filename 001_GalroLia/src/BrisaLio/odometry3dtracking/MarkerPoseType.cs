// Stands in for the marker pose modes of the native odometry tracker plug-in (NativeTracker.native_setMarkerPoseType).
namespace odometry3dtracking
{
    public static class MarkerPoseType
    {
        public const int DONT_CALC_MARKER_POSE = 0;
    }
}
