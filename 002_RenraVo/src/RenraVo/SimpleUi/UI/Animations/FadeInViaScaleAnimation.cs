/*
 * On enable scales its object from 0 to its normal scale within duration seconds, after the delay
 * that getDelayInMs returns (despite the name the callers give it in seconds).
 */
using System;
using RenraVo.SimpleUi.Controls;
using UnityEngine;

namespace RenraVo.SimpleUi.UI.Animations {
    public class FadeInViaScaleAnimation : FadeInAnimation {
        public float duration = 0.5f;
        public Func<float> getDelayInMs;
        Vector3 targetScale = Vector3.one;

        internal override LTDescr createAnimation() {
            targetScale = transform.localScale == Vector3.zero ? Vector3.one : transform.localScale;
            transform.localScale = Vector3.zero;
            float delay = getDelayInMs != null ? getDelayInMs() : 0;
            return LeanTween.scale(gameObject, targetScale, duration).setDelay(delay).setEase(easeType);
        }

        internal override void resetAnimatedProperty() {
            transform.localScale = targetScale;
        }
    }
}
