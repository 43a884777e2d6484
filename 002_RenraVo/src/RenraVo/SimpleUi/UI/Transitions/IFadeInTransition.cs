/*
 * Sets up a fade-in between screens, given a temporary animation parent, the new and old screen
 * pairs, and a command that hides the old screen.
 */
using System;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace RenraVo.SimpleUi.UI.Transitions
{
    public interface IFadeInTransition
    {
        void setupFadeInTransition(GameObject tempAnimParent,
            Pair<UiScreen, GameObject> newScreen,
            Pair<UiScreen, GameObject> oldScreen,
            Action hideOldScreenCmd);
    }
}
