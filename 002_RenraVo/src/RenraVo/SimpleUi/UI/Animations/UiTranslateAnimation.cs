/*
 * Slides a UI element out with LeanTween and back again. fadeOut stores the resting position the
 * first time it can, then tweens toward calcFadeDirection's result and calls the listener set
 * through setOnFadedOutListener. fadeIn refuses to run until a position is stored. The fadingIn
 * and fadingOut flags are cleared in the completion callbacks, so a position read while the
 * element is moving is never taken as the resting one.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;

namespace RenraVo.SimpleUi.UI.Animations
{
    [Obsolete("Use FadeInViaTranslation instead!")]
    public class UiTranslateAnimation : MonoBehaviour
    {
        [ReadOnly]
        public Vector3 fadeInPos;
        private bool fadeInPosSaved;
        public float fadeDuration = 0.5f;

        private bool fadingIn;
        private bool fadingOut;

        private Action onFadedOutListener;

        public bool fadeOut()
        {
            try
            {
                // Unity's overloaded == treats a destroyed component as null, so calls after
                // destruction return false instead of throwing.
                if (this == null || gameObject == null)
                {
                    return false;
                }

                savePosForFadeIn();

                fadingOut = true;
                var rect = GetComponent<RectTransform>();
                // The returned vector is used directly as the tween's destination.
                var direction = rect.calcFadeDirection();
                var descr = LeanTween.move(rect, direction, fadeDuration);
                if (descr == null)
                {
                    return false;
                }
                Action finished = () =>
                {
                    fadingOut = false;
                    onFadedOutListener.InvokeIfNotNull();
                };
                descr.setOnComplete(finished);
                return true;
            }
            catch (Exception ex)
            {
                Log.e(ex);
            }

            return false;
        }
        private bool savePosForFadeIn()
        {
            // Only the first stored position counts; later calls keep it, so fadeIn returns to
            // where the element sat before its first slide.
            if (fadeInPosSaved)
            {
                return false;
            }

            // While a tween is running, the element is in motion, so nothing is stored and
            // fadeInPosSaved stays false; the next fadeOut tries again.
            if (fadingIn || fadingOut)
            {
                //not yet saved, skip it this time
            }
            else
            {
                fadeInPos = GetComponent<RectTransform>().position;
                fadeInPosSaved = true;
            }
            return true;
        }

        public bool fadeIn()
        {
            try
            {
                if (this == null || gameObject == null)
                {
                    return false;
                }

                // Without a stored position there is no target to move back to.
                if (!fadeInPosSaved)
                {
                    return false;
                }

                fadingIn = true;
                // fadeInPos was read from RectTransform.position, which is a world-space position.
                var descr = LeanTween.move(gameObject, fadeInPos, fadeDuration);
                if (descr == null)
                {
                    return false;
                }
                Action finished = () =>
                {
                    fadingIn = false;
                };
                descr.setOnComplete(finished);
                return true;
            }
            catch (Exception ex)
            {
                Log.e(ex);
            }
            return false;
        }

        internal void setOnFadedOutListener(Action onFadedOutListener)
        {
            this.onFadedOutListener = onFadedOutListener;
        }
    }
}
