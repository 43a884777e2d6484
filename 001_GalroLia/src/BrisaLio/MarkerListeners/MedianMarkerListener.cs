/*
 * Sits between the tracker and a target MarkerListener and smooths detected poses before
 * forwarding them. When medianArraySize is above 1, position and scale become medians over recent
 * frames; at 1 they pass through untouched. Rotation is always averaged over the last rotArraySize
 * samples via QuaternionAvg, starting from the previous average. All buffers and running values
 * are static, so every instance and every marker using this class shares them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrisaLio.MarkerListeners {
    /// <summary>
    /// Calculates the median of the last MARKER_BUFFER_SIZE frames.
    /// Implements an simple form of low-pass filter.
    /// </summary>
    public class MedianMarkerListener : MarkerListener {

        /// <summary>
        /// 1 means no buffer. bigger arraysize makes it more smooth but also has more lag.
        /// </summary>
        public static int medianArraySize = 1;
        /// <summary>
        /// Upper bound on buffered rotations; once full, each new sample pushes out the oldest.
        /// </summary>
        public static int rotArraySize = 5;

        /// <summary>
        /// Static lists shared by all instances; they persist between markers and scenes.
        /// </summary>
        private static List<Vector3> markerPosList = new List<Vector3>();
        private static List<Quaternion> markerRotList = new List<Quaternion>();
        private static List<float> markerScaleList = new List<float>();

        private static Vector3 currentPosMedian;
        private static Quaternion currentRotAvg;
        private static float currentScaleMedian;
        private static float avgScaleDeviation;


        private MarkerListener target;

        public MedianMarkerListener(MarkerListener target) {
	        this.target = target;
        }

        public void onMarkerFound(Vector3 markerWorldPos, Quaternion markerWorldRot, float markerWorldScale) {
	        onMarkerFound(markerWorldPos,markerWorldRot,markerWorldScale,target);
        }

        /// <summary>
        /// Does all the work on the static state; the instance overload only supplies its stored
        /// target.
        /// </summary>
        [Obsolete("Should only be used for unit tests, will be removed in the future!")]
        public static void onMarkerFound(Vector3 markerWorldPos, Quaternion markerWorldRot, float markerWorldScale, MarkerListener target) {
	        // With a size of 1 the position and scale lists are never touched, so they stay empty.
	        if (medianArraySize == 1) {
		        currentScaleMedian = markerWorldScale;
		        currentPosMedian = markerWorldPos;
	        }
	        else {
		        // The new scale is added before calcMedian trims the list, so the trimming always
		        // drops from the oldest end.
		        markerScaleList.Add(markerWorldScale);
		        currentScaleMedian = calcMedian(markerScaleList, medianArraySize);
		        // Spread of the buffered scales around their median, stored in avgScaleDeviation.
		        avgScaleDeviation = calcStandardDeviation(currentScaleMedian, markerScaleList);
		        currentPosMedian = calcMedianPos(markerWorldPos, markerPosList, medianArraySize);
	        }
	        // The previous average is passed in as a starting point for the next one.
	        currentRotAvg = calcAvgRot(currentRotAvg,markerWorldRot, markerRotList, rotArraySize);

	        target.onMarkerFound(currentPosMedian, currentRotAvg, currentScaleMedian);
        }

        /// <summary>
        /// Divides the squared distances from the center by Count - 1; a single value gives 0/0,
        /// which is NaN.
        /// </summary>
        public static float calcStandardDeviation(float median, List<float> values) {
	        float sum = 0;
	        for (int i = 0; i < values.Count; i++) {
		        sum += (values[i] - median) * (values[i] - median);
	        }
	        return Mathf.Sqrt(sum / (values.Count - 1));
        }

        //https://stackoverflow.com/questions/12374087/average-of-multiple-quaternions
        public static Quaternion calcAvgRot(Quaternion currentRotAvg, Quaternion markerWorldRot, List<Quaternion> markerRotList, int maxListSize) {
	        // Trim to one below the limit and then add, so with rotArraySize 5 the list holds at
	        // most 5 rotations.
	        cleanupListIfNeeded(markerRotList, maxListSize - 1);
	        markerRotList.Add(markerWorldRot);
	        // A single sample needs no averaging and is returned as is.
	        if (markerRotList.Count == 1) {
		        return markerWorldRot;
	        }
	        return QuaternionAvg.calc(markerRotList,currentRotAvg,false);
        }

        /// <summary>
        /// Each axis gets its own median, so the resulting point can mix coordinates from different
        /// frames.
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
        /// Trims the caller's list in place, then uses the two middle candidates from getMedian: if
        /// they are equal that value is returned, otherwise their midpoint, for example 3 and 4
        /// give 3.5.
        /// </summary>
        public static float calcMedian(List<float> markerScaleList, int maxListSize) {
	        cleanupListIfNeeded(markerScaleList, maxListSize); // the caller has added the newest value already
	        float val1, val2;
	        MathExtensions.getMedian(markerScaleList, out val1, out val2);
	        if (val1 == val2) {
		        return val1;
	        }
	        return (val1 + val2) / 2;
        }

        /// <summary>
        /// Removes from the front, oldest first, recursing until Count is at most maxListSize.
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
