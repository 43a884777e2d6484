/*
 * Coroutine helpers.
 */
using System;
using System.Collections;
using UnityEngine;

namespace RenraVo.SimpleUi.Util {
    public static class YieldHelper {
        /// <summary> Yields each frame until condition() is true, or until timeoutInSec passed (logged as error; negative = no timeout). </summary>
        public static IEnumerator WaitFor(Func<bool> condition, float timeoutInSec = -1) {
            float start = Time.time;
            while (!condition()) {
                if (timeoutInSec >= 0 && Time.time - start > timeoutInSec) {
                    Log.e("YieldHelper.WaitFor timed out after " + timeoutInSec + "s");
                    yield break;
                }
                yield return null;
            }
        }
    }
}
