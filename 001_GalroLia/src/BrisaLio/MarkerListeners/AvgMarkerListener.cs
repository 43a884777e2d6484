/*
 * Sits between the tracker and a target MarkerListener and smooths only rotation. Each detection
 * passes position and scale through unchanged, blends the rotation with recent ones, and forwards
 * the result to the target. All buffers and current values are static, so every instance shares
 * one rotation history. Detections from different markers routed through this class therefore mix
 * into the same average. The median and deviation helpers are public statics that work on whatever
 * list the caller passes in.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrisaLio.MarkerListeners {
    /// <summary>
    /// Averages the marker rotation over the last frames, position and scale are passed through.
    /// Implements an simple form of low-pass filter.
    /// </summary>
    public class AvgMarkerListener : MarkerListener {
        public static int medianArraySize = 3;
        /// <summary>
        /// Number of rotations kept for blending; after each add the rotation list holds at most
        /// this many, newest last.
        /// </summary>
        public static int rotArraySize = 8;

        /// <summary>
        /// Static, so these lists are shared by all instances and keep their contents for the life
        /// of the app domain.
        /// </summary>
        private static List<Vector3> markerPosList = new List<Vector3>();
        private static List<Quaternion> markerRotList = new List<Quaternion>();
        private static List<float> markerScaleList = new List<float>();

        private static Vector3 currentPosMedian;
        private static Quaternion currentRotAvg;
        private static float currentScaleMedian;
        private static float avgScaleDeviation;


        private MarkerListener target;

        public AvgMarkerListener(MarkerListener target) {
            this.target = target;
        }

        public void onMarkerFound(Vector3 markerWorldPos, Quaternion markerWorldRot, float markerWorldScale) {
            onMarkerFound(markerWorldPos, markerWorldRot, markerWorldScale, target);
        }

        private static void onMarkerFound(Vector3 markerWorldPos, Quaternion markerWorldRot, float markerWorldScale,
            MarkerListener target) {
            currentScaleMedian = markerWorldScale;
            currentPosMedian = markerWorldPos;

            // Rotation is the only value that depends on past frames here; position and scale are
            // the current frame's values.
            currentRotAvg = calcAvgRot(markerWorldRot, markerRotList, rotArraySize);

            target.onMarkerFound(currentPosMedian, currentRotAvg, currentScaleMedian);
        }

        /// <summary>
        /// Computes the square root of the squared distances from the given center divided by Count
        /// - 1. A single value gives 0/0, which is NaN.
        /// </summary>
        public static float calcStandardDeviation(float median, List<float> values) {
            float sum = 0;
            for (int i = 0; i < values.Count; i++) {
                sum += (values[i] - median) * (values[i] - median);
            }
            return Mathf.Sqrt(sum / (values.Count - 1));
        }

        //https://stackoverflow.com/questions/12374087/average-of-multiple-quaternions
        public static Quaternion calcAvgRot(Quaternion markerWorldRot, List<Quaternion> markerRotList, int maxListSize) {
            // Trims to one less than the limit before adding, so the list ends at exactly
            // maxListSize entries once full.
            cleanupListIfNeeded(markerRotList, maxListSize - 1);
            markerRotList.Add(markerWorldRot);
            Quaternion avgQ = markerRotList[0];

            // Chained half-way slerps weight newer samples more: with q0, q1, q2 the result is
            // roughly 1/4 q0, 1/4 q1 and 1/2 q2. With 8 entries the newest gets 1/2 and the two
            // oldest 1/128 each.
            for (int i = 1; i < markerRotList.Count; i++)
                avgQ = Quaternion.Slerp(avgQ, markerRotList[i], .5f);

            return avgQ;
        }

        /// <summary>
        /// Takes each axis's median separately, so the returned point can combine coordinates from
        /// different frames.
        /// </summary>
        public static Vector3 calcMedianPos(Vector3 markerWorldPos, List<Vector3> markerPosList, int maxListSize) {
            cleanupListIfNeeded(markerPosList, maxListSize - 1);
            markerPosList.Add(markerWorldPos);
            Vector3 currentPos = new Vector3();
            for (int dim = 0; dim < 3; dim++) { //calc median for every dim
                var markerPosMagniList = getDimAsList(markerPosList, dim);
                float currentPosMedian = calcMedian(markerPosMagniList, maxListSize);
                currentPos[dim] = currentPosMedian;
            }
            return currentPos;
        }

        private static List<float> getDimAsList(List<Vector3> markerPosList, int dim) {
            List<float> markerPosMagniList = new List<float>();
            for (int i = 0; i < markerPosList.Count; i++) {
                float dimVal = markerPosList[i][dim];
                markerPosMagniList.Add(dimVal);
            }
            return markerPosMagniList;
        }

        /// <summary>
        /// Trims the caller's list in place before taking the median, so the list passed in is
        /// modified.
        /// </summary>
        public static float calcMedian(List<float> markerScaleList, int maxListSize) {
            cleanupListIfNeeded(markerScaleList, maxListSize); // the caller has added the newest value already
            return MathExtensions.getMedian(markerScaleList);
        }

        /// <summary>
        /// Drops entries from the front, oldest first, until Count is at most maxListSize; for
        /// example, 10 entries with a limit of 7 lose the first three.
        /// </summary>
        public static void cleanupListIfNeeded<T>(List<T> l, int maxListSize) {
            if (l.Count > maxListSize) {
                l.RemoveAt(0);
                cleanupListIfNeeded(l, maxListSize);
            }
        }

        private static void sysout<T>(List<T> l) {
            string log = "<";
            foreach (var elem in l) {
                log += "" + elem + ",";
            }
            log += ">";
        }
    }
}
