/*
 * Builds LeanTween animations for UI and mesh objects and returns the LTDescr so callers can chain
 * more settings. The fade helpers write the start alpha at once, so the object stays hidden while
 * the tween's delay runs. When no target is given, they fade to the object's current alpha.
 * fadeOutToBottom slides the object downward instead of fading it.
 */
using UnityEngine;
using System;
using RenraVo.SimpleUi.UI.Animations;
using UnityEngine.UI;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;

public static class AnimationHelper
{
    [Obsolete("Use FadeInViaTranslation instead")]
    public static LTDescr fadeOutToBottom(GameObject uiObject, float duration = 1)
    {
        // The target Y is minus the RectTransform's height; for example, a height of 200 moves the
        // object to y = -200 over duration seconds.
        return LeanTween.moveY(uiObject, -uiObject.GetComponent<RectTransform>().GetHeight(), duration)
            .setEase(LeanTweenType.easeOutQuad);
    }

    [Obsolete("Use .fadeAlpha() instead")]
    public static LTDescr fadeInFromTransparent(this GameObject uiObject, float durationInSec = 0.5f, float delayInSec = 0.1f)
    {
        var cg = uiObject.GetComponent<CanvasGroup>();
        // The end value is the current alpha, read before alpha is reset to 0 below, so the fade
        // ends at the alpha the object already had.
        var result = LeanTween.value(uiObject, (current) =>
        {
            cg.alpha = current;
        }, 0, cg.alpha, durationInSec)
             .setDelay(delayInSec)
             .setEase(LeanTweenType.easeInOutQuad);
        cg.alpha = 0;
        return result;
    }

    [Obsolete("Use FadeInViaAlphaAnimation instead")]
    public static LTDescr animateFadeViaAlpha(this GameObject gameObject, float durationInSec = 0.5f, float delayInSec = 0.05f, Action onComplete = null, float endAlphaValue = -1, float startAlphaValue = 0)
    {
        LTDescr result = null;
        var canvasGroup = gameObject.GetComponent<CanvasGroup>();
        if (canvasGroup != null)
        {
            // The default of -1 makes the CanvasGroup's current alpha the target.
            if (endAlphaValue < 0)
            {
                endAlphaValue = canvasGroup.alpha;
            }
             result = LeanTween.value(gameObject, (current) =>
            {
                canvasGroup.alpha = current;
            }, startAlphaValue, endAlphaValue, durationInSec);
            canvasGroup.alpha = startAlphaValue;
        }
        else
        {
            var image = gameObject.GetComponent<Image>();
            if (image != null)
            {
                var c = image.color;
                if (endAlphaValue < 0)
                {
                    endAlphaValue = c.a;
                    // An image stored at alpha 0 would otherwise fade to nothing, so a target of 0
                    // is raised to 1.
                    if (endAlphaValue == 0)
                    {
                        endAlphaValue = 1f;
                    }
                }
                result = LeanTween.alpha(gameObject.GetComponent<RectTransform>(), endAlphaValue, durationInSec);
                c.a = startAlphaValue;
                image.color = c;
            }
            else
            {
                var mr = gameObject.GetComponent<MeshRenderer>();
                if (mr != null && mr.material != null)
                {
                    var c = mr.material.color;
                    if (c.a == 0)
                    {
                        c.a = 1;
                    }
                    // A transparent material counts as alpha 1, so endAlphaValue -1 with a
                    // material alpha of 0 fades from startAlphaValue to 1.
                    result = LeanTween.alpha(gameObject, endAlphaValue < 0 ? c.a : endAlphaValue, durationInSec);
                    c.a = startAlphaValue;
                    mr.material.color = c;
                }
            }
        }
        // No CanvasGroup, Image or material with a MeshRenderer was found, so nothing is animated
        // and onComplete is never attached.
        if (result == null)
        {
            return null;
        }
        result.setEase(LeanTweenType.easeInOutQuad)
              .setDelay(delayInSec);
        if (onComplete != null)
        {
            result.setOnComplete(onComplete);
        }
        return result;
    }
}
