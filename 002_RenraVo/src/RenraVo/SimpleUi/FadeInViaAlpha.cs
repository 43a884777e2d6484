/*
 * Fades its GameObject in when Start runs, using the inspector's duration, delay and target alpha
 * (-1 keeps the current alpha), and calls aEx_RemoveFromParent once the tween completes.
 */
using System;
using UnityEngine;
using RenraVo.SimpleUi.Controls;

namespace RenraVo.SimpleUi
{
    [Obsolete("Use FadeInViaAlphaAnimationV2 instead")]
    public class FadeInViaAlpha : MonoBehaviour
    {
        public float duration = 2;
        public float targetAlpha = -1;
        public float delayInSec = 0;

        public void Start()
        {
            AnimationHelper.animateFadeViaAlpha(gameObject, duration, delayInSec, () =>
            {
                this.aEx_RemoveFromParent();
            }, targetAlpha);
        }
    }
}
