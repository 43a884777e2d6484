/*
 * A base for components that start a LeanTween animation each time they are enabled. Subclasses
 * build the tween in createAnimation and restore the animated property in resetAnimatedProperty.
 * The tween is tracked until it completes, so disabling mid-animation cancels it and resets the
 * property, while disabling after completion leaves the property as it is.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.Controls
{
    public abstract class FadeInAnimation : MonoBehaviour
    {
        public float animDurationInSec = 0.6f;
        public LeanTweenType easeType = LeanTweenType.easeSpring;
        LTDescr currentActiveAnim;

        protected FadeInAnimation() { }

        void OnEnable() {
            currentActiveAnim = createAnimation();
            if (currentActiveAnim == null)
                throw new Exception("createAnimation returned null, a valid animation has to be created!");
            // When the tween completes it clears the reference, so a later OnDisable does nothing.
            currentActiveAnim.setOnComplete(clearAnimation);
        }

        void clearAnimation() {
            currentActiveAnim = null;
        }

        void OnDisable() {
            if (currentActiveAnim != null) {
                LeanTween.cancel(currentActiveAnim.id);
                clearAnimation();
                resetAnimatedProperty();
            }
        }

        internal abstract LTDescr createAnimation();
        internal abstract void resetAnimatedProperty();
    }
}
