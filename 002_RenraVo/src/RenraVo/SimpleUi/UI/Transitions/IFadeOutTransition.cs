/*
 * Sets up a fade-out of one screen pair and reports completion through the supplied callback.
 */
using System;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace RenraVo.SimpleUi.UI.Transitions
{
    public interface IFadeOutTransition
    {
        void setupFadeOutTransition(Pair<UiScreen, GameObject> uiToFadeOut, Action onFadeOutFinished);
    }
}
