/*
 * Holds a bool-returning cancel callback on a GameObject for other code to set and call.
 */
using System;
using UnityEngine;

namespace RenraVo.SimpleUi
{
    public class OnCancelListener : MonoBehaviour
    {
        public Func<bool> onCancel;
    }
}
