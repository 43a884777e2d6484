/*
 * Five ordered directions valued 0 to 4, with Center at 2, and a swipe callback that takes a
 * right-swipe flag.
 */
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace RenraVo.SimpleUi.UI
{
    enum Direction { MaxLeft = 0, Left = 1, Center = 2, Right = 3, MaxRight = 4 }

    public delegate void Swiped(bool rightSwipe);
}
