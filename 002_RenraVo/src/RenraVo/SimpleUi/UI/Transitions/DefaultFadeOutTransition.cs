/*
 * Screen transition: the closed screen fades out via a CanvasGroup's alpha, then onFadeOutFinished runs.
 */
using System;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace RenraVo.SimpleUi.UI.Transitions {
    public class DefaultFadeOutTransition : MonoBehaviour, IFadeOutTransition {
        public float durationInSec = 0.2f;

        public void setupFadeOutTransition(Pair<UiScreen, GameObject> uiToFadeOut, Action onFadeOutFinished) {
            if (uiToFadeOut.second == null) {
                onFadeOutFinished();
                return;
            }
            var canvasGroup = uiToFadeOut.second.aEx_GetOrAddComponent<CanvasGroup>();
            StartCoroutine(DefaultFadeInTransition.fadeAlpha(canvasGroup, 1, 0, durationInSec, onFadeOutFinished));
        }
    }
}
