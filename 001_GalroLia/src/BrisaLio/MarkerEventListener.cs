/*
 * Registers a slide's 2D or 3D marker with OdometryTracker and builds the chain that receives
 * detections. The chain runs from an optional smoothing filter to
 * WaitingForMarkerFoundListenerMono, which fires the first-found callback, and then to
 * SmoothMarkerListenerMono. setup must run first, because OnEnable only re-registers once a slide
 * is known. The tracker reports the marker id through onMarkerAdded. OnDisable clears that id so
 * the next enable registers the marker again.
 */
using System;
using BrisaLio.MarkerListeners;
using UnityEngine;

namespace BrisaLio {
    /// <summary>
    /// Passes the markerListener instances to the OdometryTraker
    /// </summary>
    public class MarkerEventListener : MonoBehaviour {
        private Slide slide;
        /// <summary>
        /// -1 means no marker is registered; loadMarker refuses to register while any other value
        /// is held.
        /// </summary>
        private int markerId = -1;

        private Action markerFoundFirstTimeCallback;

        /// <summary>
        /// 0 forwards raw poses, 1 smooths rotation with AvgMarkerListener, 2 uses
        /// MedianMarkerListener; any other value logs an error and yields a null callback.
        /// </summary>
        public int bufferingMode = 2;


        public MarkerEventListener setup(Slide slide, Action markerFoundFirstTimeCallback) {
            this.slide = slide;
            this.markerFoundFirstTimeCallback = markerFoundFirstTimeCallback;
            loadMarker(slide);
            return this;
        }

        public Action<Vector3, Quaternion, float> getMarkerFoundCallback() { //These listeners implement MarkerListener and their onMarkerFound methods are called 
            SmoothMarkerListenerMono smoothMarkerListener = gameObject.aEx_GetOrAddComponent<SmoothMarkerListenerMono>();
            var waitingMarkerListener = gameObject.aEx_GetOrAddComponent<WaitingForMarkerFoundListenerMono>();
            waitingMarkerListener.redirectChild = smoothMarkerListener;
            waitingMarkerListener.markerFoundFirstTimeCallback = markerFoundFirstTimeCallback;

            switch(bufferingMode) {
                case 0:
                    return waitingMarkerListener.onMarkerFound;
                case 1:
                    // A new filter object is created per call, but its buffers are static and
                    // shared with every other filter of the same class.
                    var avgMarkerListener = new AvgMarkerListener(waitingMarkerListener);
                    return avgMarkerListener.onMarkerFound;
                case 2:
                    var medMarkerListener = new MedianMarkerListener(waitingMarkerListener);
                    return medMarkerListener.onMarkerFound;

            }

            Debug.LogError("bufferingMode was not set correclty, bufferingMode=" + bufferingMode);
            return null;


        }


        public void onMarkerAdded(int markerId) {
            this.markerId = markerId;
        }

        /// <summary>
        /// On the first enable before setup, slide is null and nothing is registered; setup
        /// performs that first load.
        /// </summary>
        public void OnEnable() { //Activates marker if present
            if (slide != null) {

                loadMarker(slide);
            }
        }


        private bool loadMarker(Slide slide) { //loads the marker 
            // Guards against registering a second marker for this component while an id from an
            // earlier registration is still stored.
            if (markerId != -1) {
                Debug.LogError("Marker for slide " + slide + " already set:");
                Debug.LogError("this.slide: " + this.slide);
                Debug.LogError("markerId: " + markerId);
                return false;
            }
            else {
                this.slide = slide;
                OdometryTracker svt = OdometryTracker.instance(true); //creates instance
                switch(slide.markerType) {
                    case "TYPE_2D":
                        // onMarkerAdded is passed as the callback that stores the tracker's id
                        // into markerId.
                        return svt.set2dMarker(slide.markerPathAbsolute, slide.markerWidth, slide.markerHeight, getMarkerFoundCallback(), onMarkerAdded);
                    case "TYPE_3D":
                        return svt.setCloudMarker(slide.markerPathAbsolute, getMarkerFoundCallback(), onMarkerAdded);
                    default:
                        Debug.LogError("unknown slide.markerType: " + slide.markerType);
                        return false;
                }
            }
        }

        public void OnDisable() //Resets the marker so it is loaded again on enable
        {
            // Resetting to -1 lets the OnEnable check in loadMarker pass on the next enable.
            markerId = -1;
        }
    }
}
