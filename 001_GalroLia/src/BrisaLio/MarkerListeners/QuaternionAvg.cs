using System.Collections.Generic;
using UnityEngine;

namespace BrisaLio.MarkerListeners {
    /// <summary>
    /// Average of several rotations: the normalized sum of the quaternions, each one first turned into the
    /// hemisphere of the previous average (q and -q are the same rotation).
    /// See https://stackoverflow.com/questions/12374087/average-of-multiple-quaternions
    /// </summary>
    public static class QuaternionAvg {
        public static Quaternion calc(List<Quaternion> rotations, Quaternion previousAvg, bool logResult) {
            Quaternion reference = Quaternion.Dot(previousAvg, previousAvg) > 0 ? previousAvg : rotations[0];
            Vector4 sum = Vector4.zero;
            foreach (Quaternion q in rotations) {
                float sign = Quaternion.Dot(q, reference) < 0 ? -1f : 1f;
                sum += new Vector4(q.x, q.y, q.z, q.w) * sign;
            }
            sum = sum.normalized;
            Quaternion avg = new Quaternion(sum.x, sum.y, sum.z, sum.w);
            if (logResult) {
                Debug.Log("QuaternionAvg of " + rotations.Count + " rotations: " + avg.eulerAngles);
            }
            return avg;
        }
    }
}
