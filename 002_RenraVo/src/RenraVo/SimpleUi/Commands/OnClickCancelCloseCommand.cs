/*
 * A component that, when OnCancelClose is called, finds a SimpleUiScreen among the parents of its
 * object and cancels and closes that screen.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RenraVo.SimpleUi.Commands
{
    [Obsolete("Use CancelAndCloseScreenOnClick instead!")]
    [RequireComponent(typeof(Button))]
    public class OnClickCancelCloseCommand : MonoBehaviour
    {
        public void OnCancelClose()
        {
            SimpleUiScreen s = gameObject.aEx_getComponentInParents<SimpleUiScreen>();
            s.cancelAndCloseScreen();
        }
    }
}
