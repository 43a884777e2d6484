/*
 * Screen transition: the new screen (inside its animation wrapper) fades in via a CanvasGroup's
 * alpha; then it is moved out of the wrapper, the wrapper is destroyed and the old screen hidden.
 */
using System;
using System.Collections;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace RenraVo.SimpleUi.UI.Transitions {
    public class DefaultFadeInTransition : MonoBehaviour, IFadeInTransition {
        public float durationInSec = 0.2f;

        public void setupFadeInTransition(GameObject tempAnimParent, Pair<UiScreen, GameObject> newScreen,
            Pair<UiScreen, GameObject> oldScreen, Action hideOldScreenCmd) {
            var canvasGroup = tempAnimParent.aEx_GetOrAddComponent<CanvasGroup>();
            StartCoroutine(fadeAlpha(canvasGroup, 0, 1, durationInSec, () => {
                if (newScreen.second != null && tempAnimParent != null) {
                    newScreen.second.transform.SetParent(tempAnimParent.transform.parent, false);
                }
                tempAnimParent.aEx_destroy();
                hideOldScreenCmd.InvokeIfNotNull();
            }));
        }

        internal static IEnumerator fadeAlpha(CanvasGroup canvasGroup, float from, float to, float duration, Action onDone) {
            for (float t = 0; t < duration && canvasGroup != null; t += Time.deltaTime) {
                canvasGroup.alpha = Mathf.Lerp(from, to, t / duration);
                yield return null;
            }
            if (canvasGroup != null) canvasGroup.alpha = to;
            onDone();
        }
    }
}
