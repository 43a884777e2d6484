using BrisaLio.MarkerListeners;
using UnityEngine;
using BrisaLio.Util;

#if UNITY_ANDROID && !UNITY_EDITOR
using BrisaLio.Androids;
#elif UNITY_IOS && !UNITY_EDITOR
using BrisaLio.IOS;
#else
#endif

namespace BrisaLio
{
    public enum BitTrackerEvents
    {

        /// <summary>
        /// when lost from odometry tracking
        /// </summary>
        ODOMETRY_TRACKING_LOST = 1,
        ODOMETRY_TRACKING_STARTED = 2,
        NEWKEYFRAME = 3,
        /// <summary>
        /// when tracker begins
        /// </summary>
        MT_STARTED = 4,
        MT_ENDED = 5,
        MARKERFOUND = 6,
        NOMARKERFOUND = 7,
        ABORTED_MT = 8,
        GET_MARKER_TRACKER_POSE = 9,
        MARKER_ADDED = 10,
        RESET_MT = 11,
        RESET_TRACKERS = 12,
        RESET_INTRINSIC = 13,
        TRIANGULATED = 14,
        SAVING_CLOUD_ON_PROGRESS = 15,
        CLOUD_SAVED = 16,
        SAVING_CLOUD_FAILED = 17,
        /// <summary>
        /// New point cloud available
        /// </summary>
        CLOUD_POINTS_ADDED = 20,
        /// <summary>
        /// It happens when the 3D reconstruction fails due inconsistency in successive frames
        /// when triangulating 3D poimts.
        /// </summary>
        RECONSTUCTION_FAILED = 21,
        MESH_READY = 22
    }

}
