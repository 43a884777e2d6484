/*
 * Drives the CanvasGroup's alpha from an AnimationCurve in a coroutine started by Start, setting
 * one value per frame and then pinning alpha to the curve's last key.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;

namespace RenraVo.SimpleUi.UI.Animations
{
    [RequireComponent(typeof(CanvasGroup))]
    [Obsolete("Use FadeInViaAlphaAnimationV2 instead")]
    public class FadeInViaAlphaCanvasGroup : MonoBehaviour
    {
        /// <summary>
        /// Seconds elapsed since Start, compared against the last key's time to end the loop.
        /// </summary>
        private float time = 0;
        public AnimationCurve animCurve = AnimationCurve.EaseInOut(0f, 0, 1, 1);

        private IEnumerator Start()
        {
            var cg = GetComponent<CanvasGroup>();
            var endOfFrame = new WaitForEndOfFrame();
            // An empty curve skips the loop and the final assignment, leaving alpha untouched. The
            // default curve runs for about one second and goes from 0 to 1.
            while (animCurve.length > 0 && time < animCurve[animCurve.length - 1].time)
            {
                float nextValue = animCurve.Evaluate(time);
                cg.alpha = nextValue;
                time += Time.deltaTime;
                yield return endOfFrame;
            }
            if (animCurve.length > 0) cg.alpha = animCurve[animCurve.length - 1].value; //end exactly on the curve's last value
            yield return null;
        }

    }

}
