/*
 * Callback contract that receives a found marker's world position, rotation and uniform scale.
 */
using UnityEngine;

namespace BrisaLio.MarkerListeners
{
    public interface MarkerListener
    {
        void onMarkerFound(Vector3 markerWorldPos, Quaternion markerWorldRot, float markerWorldScale);
    }
}
